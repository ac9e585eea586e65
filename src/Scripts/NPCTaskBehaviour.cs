/*
 * Animator state behaviour that reports the configured pushback state as a completed task to the
 * parent NPCCharacter. Without checkOnUpdate it reports once on state exit, first clearing both IK
 * targets with 0.3 when single-player or on the server. With checkOnUpdate it skips the exit
 * report and reports repeatedly while the state runs. OnStateEnter must run first to cache the
 * character and reset the timer.
 */
using UnityEngine;
using FishNet;

public class NPCTaskBehaviour : StateMachineBehaviour
{
	[SerializeField] private Enums.PushbackState state;
	[SerializeField] private bool checkOnUpdate;
	[SerializeField] [Tooltip("Update rate in seconds.")] private float updateRate = 5;
	private NPCCharacter character;
	private float t;
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		character = animator.GetComponentInParent<NPCCharacter>();
		t = 0;
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (checkOnUpdate)
		{
			return;
		}

		Exit();
    }


    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!checkOnUpdate)
        {
            return;
        }
		// With updateRate 5, a report fires once accumulated deltaTime reaches 5; that frame adds
		// no time, so counting restarts from 0.
		if (t >= updateRate)
		{
            character.TaskCompleted(state);
			t = 0;
			return;
		}
		t += Time.deltaTime;
    }

	private void Exit()
	{
		if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
		{
			character.SetIKTarget(Enums.PushbackTargetTransform.None, Enums.PushbackTargetTransform.None, 0.3f);
		}
		character.TaskCompleted(state);
	}
}
