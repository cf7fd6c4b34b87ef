using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    /// <summary>
    /// Used when we want to handle a case within the UI, without outside influence.
    /// This is useful for a case where we want to have a condition state between some of the UI that
    /// resides in particular bundles.
    /// </summary>
    internal class ConditionTriggered : IClientConditionLogic, IClientTriggeredLogic
    {
        /// <summary>
        /// We are not going to conditionally check for this.  We are going to trigger-check
        /// for this.
        /// </summary>
        public bool MeetsCondition(string[] parameters)
        {
            // Always false when polled, so it passes only through the triggered overload.
            return false;
        }

        /// <summary>
        /// Check if a given triggered event was steamed
        /// </summary>
        public bool MeetsCondition(string triggeredBy, string triggeredWith, string[] parameters)
        {
            // parameters[0] must match the trigger source and parameters[1] the value. Both are
            // needed and compared exactly, case included.
            return (triggeredBy == parameters[0]) && (triggeredWith == parameters[1]);
        }
    }
}
