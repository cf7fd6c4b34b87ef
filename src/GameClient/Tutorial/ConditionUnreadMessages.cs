using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Checks to see if any message category has unreadmessages.
    /// </summary>
    class ConditionUnreadMessages : ITutorialConditionLogic
    {
       
        public bool MeetsCondition(string[] parameters)
        {
            // Parameters are ignored. Any category with at least one unread message meets the
            // condition.
            return MessageCenter.Current.UnreadTotal > 0;
        }
    }
}
