/*
 * On entering the animator state, re-enables interaction on the first ToggleInteraction found in
 * the animator's hierarchy.
 */
using UnityEngine;

public class ToggleExitBehaviour : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInChildren<ToggleInteraction>().SetCanInteract(true);
    }
}
