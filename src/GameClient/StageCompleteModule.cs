using System;
using GameShared;
using GameShared.ClientLogic;
using Turbine;

namespace GameClient
{
    /// <summary>
    /// This object is a CLE component that is simply used to get the Service
    /// that will save the tutorial state progress to the server.
    /// </summary>
    internal class StageCompleteModule : IClientActionLogic
    {
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            var tutorialService = ServiceProvider.Current.GetRequiredService<TutorialService>();
            // Saves synchronously from this step's point of view, and finish is called without
            // waiting for the server.
            tutorialService.ForceSaveCurrentModule();

            finish();
        }

        public void Cleanup(Action finish)
        {
            finish();
        }
    }
}
