/*
 * Animator state behaviour that disables the whole Animator when its state is entered or exited,
 * as chosen in the inspector; for any other value neither callback does anything.
 */
using JalroRen.Graphics.Optimization;
using UnityEngine;

public class DisableStateBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private AnimatorBehaviourState state;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (state == AnimatorBehaviourState.Enter)
        {
            // The animator stays frozen until other code enables it again, as AnimationOnEnter
            // does before setting Open.
            animator.enabled = false;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (state == AnimatorBehaviourState.Exit)
        {
            animator.enabled = false;
        }
    }
}
