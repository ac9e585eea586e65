/*
 * Animator state behaviour that opens or closes the OcclusionPortal on the animator's GameObject,
 * on state enter or on state exit depending on behaviourState; open becomes true only when
 * portalState is Opened.
 */
using JalroRen.Graphics.Optimization;
using UnityEngine;

public class PortalBehaviour : StateMachineBehaviour
{

	[SerializeField] private AnimatorBehaviourState behaviourState;
	[SerializeField] private OcclussionPortalState portalState;
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (behaviourState == AnimatorBehaviourState.Enter)
		{
			// GetComponent searches only the animator's own GameObject, not its parents or
			// children.
			animator.gameObject.GetComponent<OcclusionPortal>().open = portalState == OcclussionPortalState.Opened;
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (behaviourState == AnimatorBehaviourState.Exit)
		{
			animator.gameObject.GetComponent<OcclusionPortal>().open = portalState == OcclussionPortalState.Opened;
		}
	}
}
