/*
 * Compares the distance from the player's position to this object's position with a fixed value
 * using the chosen comparison operation.
 */
using JalroRen.MathSpace;
using JalroRen.Player;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_PlayerDistance : Condition
	{
		[SerializeField]
		private float value;

		[SerializeField]
		private CompareOperation operation;

		public override bool Check()
		{
			return Math.CompareFloats(Vector3.Distance(PlayerManager.GetInstance().GetPlayerPosition(), transform.position), value, operation);
		}
	}
}
