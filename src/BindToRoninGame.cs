/*
 * On start, points the Bindings component on the same GameObject at the shared RoninGame
 * instance's Game, so its bindings resolve against that object.
 */
using GameClient;
using GameShared;
using Turbine.Bindings;
using Turbine.Game;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.UI;

public class BindToRoninGame : MonoBehaviour {

    private void Start()
    {
        var bindingComponent = GetComponent<Bindings>();
        bindingComponent.DataContext = GameComponent<RoninGame>.Instance.Game;
    }
}
