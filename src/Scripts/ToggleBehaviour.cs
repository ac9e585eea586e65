/*
 * On leaving the animator state, disables interaction on the first ToggleInteraction found in the
 * animator's hierarchy.
 */
using UnityEngine;

public class ToggleBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInChildren<ToggleInteraction>().SetCanInteract(false);
    }
}
