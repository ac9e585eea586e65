/*
 * Compares a distance with a fixed value: from the player, or from the main camera when
 * checkForCamera is set, to the target or, if it is unassigned, to this object.
 */
using UnityEngine;
using JalroRen.Player;
using JalroRen.MathSpace;

namespace JalroRen.Conditions
{
	public class Condition_PlayerDistanceTo : Condition
	{
		[SerializeField]
		[Tooltip("If not provided, will use self transform.")]
		private Transform target;

		[SerializeField]
		private float value;

		[SerializeField]
		private CompareOperation operation;

		[SerializeField]
		private bool checkForCamera = false;

		public override bool Check()
		{
			return Math.CompareFloats(Vector3.Distance(checkForCamera ? PlayerManager.GetInstance().GetMainCam().transform.position : PlayerManager.GetInstance().GetPlayerPosition(), 
														target != null ? target.position : transform.position), value, operation);
		}
	}
}
