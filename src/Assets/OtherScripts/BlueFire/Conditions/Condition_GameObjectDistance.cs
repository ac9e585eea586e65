/*
 * Compares the straight-line distance between two transforms' positions with a fixed value, using
 * CompareFloats and the chosen operation.
 */
using JalroRen.MathSpace;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_GameObjectDistance : Condition
	{
		[SerializeField]
		private float value;

		[SerializeField]
		private CompareOperation operation;

		[SerializeField]
		private Transform from;

		[SerializeField]
		private Transform to;

		public override bool Check()
		{
			return Math.CompareFloats(Vector3.Distance(from.position, to.position), value, operation);
		}
	}
}
