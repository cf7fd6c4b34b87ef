/*
 * Met while the message center's unread total is above zero.
 */
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionUnreadMessages : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            return MessageCenter.Current.UnreadTotal > 0;
        }
    }
}
