/*
 * True when target's forward and this object's forward differ by less than maxAngle degrees, 45 by
 * default.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_ObjectDirection : Condition
	{
		[SerializeField]
		private Transform target;

		[SerializeField]
		private float maxAngle = 45f;

		public override bool Check()
		{
			return Mathf.Abs(Vector3.Angle(target.forward, transform.forward)) < maxAngle;
		}
	}
}
