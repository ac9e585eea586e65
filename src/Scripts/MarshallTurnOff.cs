/*
 * When the animator leaves this state, calls ExitMarshallMode on the PlayerManager instance.
 */
using JalroRen.Player;
using UnityEngine;

public class MarshallTurnOff : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		PlayerManager.GetInstance().ExitMarshallMode();
	}
}
