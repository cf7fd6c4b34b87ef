/*
 * Runs tutorial stage commands directly against rows imported into a TutorialStageTable and checks
 * each command's state after Begin and after driven frames. The constructor restarts the Unity
 * host and imports three rows. Each test looks a row up by name, begins the matching command and
 * advances the player loop by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tutorial.Commands;
using Game.Tests.Turbine.Unity;
using GameShared;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Screens
{
    /// <summary>
    /// GameClient: a tutorial stage (a TutorialStageTable row) runs as the command its type
    /// names, as TutorialService_V1 creates and polls it: the stage stays Running until its
    /// condition is met and is then Finished; a stage that cannot start is Failed, which ends the
    /// sequence.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class TutorialStageTests : IDisposable
    {
        private readonly DataIDService previousDataIDs = DataIDService.Current;
        private readonly DataIDService dataIDs = new DataIDService();
        private readonly List<GameObject> objects = new List<GameObject>();
        private readonly TutorialStageTable stages = new TutorialStageTable();

        public TutorialStageTests()
        {
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            MonoBehaviourHost.Initialize();

            var ec = ErrorCollector.CreateRoot("TutorialStages");
            // Only Name, Command Type and, for the delay row, Number are filled; the delay test's
            // frame counts treat that Number, 2, as seconds.
            stages.ImportWorksheets(null, new Dictionary<string, string[,]>
            {
                {
                    "Main", new[,]
                    {
                        { "Name", "Command Type", "Enabled State", "Left Edge", "Right Edge", "Bottom Edge", "Top Edge", "String Key", "Number" },
                        { "PressBuildButton", "ButtonPress", null, null, null, null, null, null, null },
                        { "PressMissingButton", "ButtonPress", null, null, null, null, null, null, null },
                        { "WaitTwoSeconds", "Delay", null, null, null, null, null, null, "2" },
                    }
                },
            }, ec);
            // Throws if the sheet did not import cleanly, so a bad row fails the constructor
            // rather than a test.
            ec.ThrowErrors();
        }

        public void Dispose()
        {
            foreach (var gameObject in objects)
                UnityObject.Destroy(gameObject);
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            dataIDs.Dispose();
            DataIDService.Current = previousDataIDs;
        }

        private TutorialStage_V1 Stage(string name)
        {
            // Single throws when no row, or more than one, has the name, so a mistyped name fails
            // the test at once.
            return stages.Values.Single(stage => stage.Name == name);
        }

        [Fact]
        public void AButtonPressStage_RunsUntilTheButtonTaggedWithItsNameIsClicked()
        {
            var button = new GameObject("BuildButton").AddComponent<Button>();
            // The button's tag equals the stage's name, which is how the command finds it.
            button.gameObject.tag = "PressBuildButton";
            objects.Add(button.gameObject);
            var command = new TutorialCommandButtonPress();

            command.Begin(Stage("PressBuildButton"));
            // After a frame the command is still Running, because it waits for a click rather than
            // for time.
            UnityPlayerLoop.RunFrame();
            Assert.Equal(TutorialCommandBase.State.Running, command.CurrentState);

            // Invoking onClick as a click would finishes the stage at once, with no frame run.
            button.onClick.Invoke();
            Assert.Equal(TutorialCommandBase.State.Finished, command.CurrentState);
        }

        [Fact]
        public void AButtonPressStageWithoutItsButton_Fails()
        {
            var command = new TutorialCommandButtonPress();

            // No object carries the tag PressMissingButton, so Begin fails the stage straight
            // away, before any frame.
            command.Begin(Stage("PressMissingButton"));

            Assert.Equal(TutorialCommandBase.State.Failed, command.CurrentState);
        }

        [Fact]
        public void ADelayStage_FinishesWhenItsSecondsHavePassed()
        {
            var command = new TutorialCommandDelay();

            command.Begin(Stage("WaitTwoSeconds"));
            // Seven frames of 0.25 seconds make 1.75 seconds, short of the row's 2, so the stage
            // is still Running.
            for (int frame = 0; frame < 7; frame++)
                UnityPlayerLoop.RunFrame(0.25f);
            Assert.Equal(TutorialCommandBase.State.Running, command.CurrentState);

            // These two frames reach 2.25 seconds; the first lands exactly on 2.0, and the test
            // does not check that moment alone.
            UnityPlayerLoop.RunFrame(0.25f);
            UnityPlayerLoop.RunFrame(0.25f);
            Assert.Equal(TutorialCommandBase.State.Finished, command.CurrentState);
        }
    }
}
