/*
 * Tests for colliders on layerMask within range of this object's position, trigger colliders
 * included; inverted requires that none are found.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_SphereCast : Condition
	{
		[SerializeField]
		private LayerMask layerMask;

		[SerializeField]
		private float range;

		[SerializeField]
		private bool inverted = false;

		public override bool Check()
		{
			if (!inverted)
			{
				// Example: range 2 with one matching trigger collider 1.5 away gives length 1, so
				// true.
				Collider[] cols = Physics.OverlapSphere(transform.position, range, layerMask, QueryTriggerInteraction.Collide);
				return cols.Length > 0;
			}
			else
			{
				Collider[] cols = Physics.OverlapSphere(transform.position, range, layerMask, QueryTriggerInteraction.Collide);
				return cols.Length == 0;
			}
		}
	}
}
