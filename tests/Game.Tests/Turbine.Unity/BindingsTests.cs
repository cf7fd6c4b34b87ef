using System;
using Turbine.ComponentModel;
using Turbine.Unity.Bindings;
using UnityEngine;
using Xunit;
using NotificationMonoBehaviour = global::Turbine.Unity.NotificationMonoBehaviour;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Turbine.Unity
{
    /// <summary>A view-model component, as the game's panels carry them.</summary>
    public class PlayerBadge : NotificationMonoBehaviour
    {
        private string playerName;

        public string PlayerName
        {
            get { return playerName; }
            set { SetProperty(ref playerName, value); }
        }
    }

    /// <summary>A plain model object, as a panel's data context.</summary>
    public class PlayerModel : NotificationObject
    {
        private int power;

        public int Power
        {
            get { return power; }
            set { SetProperty(ref power, value, "Power"); }
        }
    }

    /// <summary>A component whose property is the binding's target.</summary>
    public class Caption : MonoBehaviour
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Turbine.Unity.Bindings: the Bindings component turns its binding descriptions into live bindings from a
    /// source (a component, or the data context) to a property of a target component.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class BindingsTests : IDisposable
    {
        private readonly GameObject panel = new GameObject("Panel");

        public void Dispose()
        {
            UnityObject.Destroy(panel);
            UnityPlayerLoop.RunFrame();
        }

        [Fact]
        public void ABindingToAComponent_UpdatesTheTargetWhenTheSourceChanges()
        {
            var badge = panel.AddComponent<PlayerBadge>();
            var caption = panel.AddComponent<Caption>();
            var bindings = panel.AddComponent<Bindings>();
            UnityPlayerLoop.RunFrame();
            badge.PlayerName = "Aria";

            bindings.BindingDescriptions.Add(new BindingDescription
            {
                SourceType = BindingSourceType.UnityComponent,
                SourceUnityComponent = badge,
                Path = "PlayerName",
                TargetComponent = caption,
                TargetComponentProperty = "Text",
            });
            Assert.Equal("Aria", caption.Text);

            badge.PlayerName = "Brand";
            Assert.Equal("Brand", caption.Text);

            // Disabling the component clears its bindings: later changes no longer reach the target.
            bindings.IsEnabled = false;
            badge.PlayerName = "Corin";
            Assert.NotEqual("Corin", caption.Text);
        }

        [Fact]
        public void ADataContextBinding_FollowsTheModelAndANewDataContext()
        {
            var caption = panel.AddComponent<Caption>();
            var bindings = panel.AddComponent<Bindings>();
            UnityPlayerLoop.RunFrame();
            var first = new PlayerModel { Power = 10 };
            bindings.DataContext = first;

            bindings.BindingDescriptions.Add(new BindingDescription
            {
                SourceType = BindingSourceType.DataContext,
                Path = "Power",
                StringFormat = "Power {0}",
                TargetComponent = caption,
                TargetComponentProperty = "Text",
            });
            Assert.Equal("Power 10", caption.Text);

            first.Power = 25;
            Assert.Equal("Power 25", caption.Text);

            bindings.DataContext = new PlayerModel { Power = 7 };
            UnityPlayerLoop.RunFrame();
            Assert.Equal("Power 7", caption.Text);
        }
    }
}
