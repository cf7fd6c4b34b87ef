using System;
using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    /// <summary>
    /// This is a custom CLE component that will be responsible forcing the server to say
    /// that a given quest should be forcefully completed.
    /// </summary>
    internal class StageCompleteQuest : IClientActionLogic
    {
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // parameters[0] is the quest name. Progress is set to one above its current value, and
            // the request is not awaited.
            var progressDid = DataID.GetOrCreate(parameters[0]);

            var questEntry = QuestModel.Current.GetOrCreateQuestEntry(progressDid);
            if (questEntry == null)
            {
                // Fails only when the model returns no entry for this ID.
                throw new ArgumentException("Invalid Quest DID given " + progressDid + ".");
            }

            QuestModel.Current.IDidItDeferred(progressDid, questEntry.CurrentValue + 1);

            finish();
        }

        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
