/*
 * Fires one of the configured animator triggers each time a random wait elapses while its state is
 * active. Entering the state picks the wait between the two components of m_WaitTime and picks the
 * trigger index. Exiting sets the interrupt flag, so the timer starts from zero on the next
 * update.
 */
using UnityEngine;

public class AnimationBehaviourFidget : StateMachineBehaviour {
    
    [SerializeField] bool m_InteruptWaitTime;

    [SerializeField] Vector2 m_WaitTime = Vector2.zero;
    
    float time_increment = 0;
    float wait_time;
    int next_trigger_index = 0;

    public string[] m_AnimationTrigger;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        float wait_time = UnityEngine.Random.Range(m_WaitTime.x, m_WaitTime.y);
        this.wait_time = wait_time;
        // Integer Random.Range leaves out the upper bound, so with three triggers the index is 0,
        // 1 or 2. The index stays the same until the state is entered again, so every firing in
        // one visit uses the same trigger.
        next_trigger_index = UnityEngine.Random.Range(0, m_AnimationTrigger.Length);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        time_increment += Time.deltaTime; 
        
        if(m_InteruptWaitTime) {
            time_increment = 0;
            m_InteruptWaitTime = false;
        }

        // The length check keeps an empty trigger array from being indexed.
        if(time_increment >= wait_time && m_AnimationTrigger.Length > 0) { 
            time_increment = 0;
            
            animator.SetTrigger(m_AnimationTrigger[next_trigger_index]);
        }    
    }

    public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo , int layerIndex){
        m_InteruptWaitTime = true;
    }
}
