/*
 * On start, sets the Animator on this object to the serialized speed multiplier, and does nothing
 * when there is no Animator.
 */
using UnityEngine;

public class AnimatorSpeedMultiplier : MonoBehaviour {

    Animator anim;
    [SerializeField] float Speed_Multiplier = 1;

    // Use this for initialization
    void Start() {
        anim = gameObject.GetComponent<Animator>();
        if (null == anim) {
            return;
        }
        anim.speed = Speed_Multiplier;
        
    }
}
