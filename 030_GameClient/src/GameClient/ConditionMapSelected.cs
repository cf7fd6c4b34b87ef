using GameShared.ClientLogic;

namespace GameClient
{
    /// <summary>
    /// Condition with no members shown.
    /// </summary>
    internal class ConditionMapSelected : IClientConditionLogic
    {


    }
}
