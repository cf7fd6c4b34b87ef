/*
 * Stores a training flag. When the flag changes from true to false, it sets spawn on the
 * Follow_WalkerPath component of the same object if spawn is not already set.
 */
using UnityEngine;
using GameClient;

public class TrainingClaimAnimationMonitor : MonoBehaviour {

    private bool isTraining = false;

    public bool IsTraining {
        get {
            return isTraining;
        }
        set {
            if(isTraining && !value) {
                Follow_WalkerPath controller = GetComponent<Follow_WalkerPath>();
                if(!controller.spawn) {
                    controller.spawn = true;
                }
            }
            isTraining = value;
        }
    }
}
