/*
 * Finds an IBoolable on the assigned object once in Awake, then on each Check returns its Value,
 * negated when invert is set.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_Bool : Condition
	{
		[SerializeField]
		private GameObject boolObject;

		[SerializeField]
		private bool invert;

		private IBoolable boolable;

		private void Awake()
		{
			boolable = boolObject.GetComponent<IBoolable>();
		}

		public override bool Check()
		{
			if (!invert)
			{
				return boolable.Value();
			}
			else
			{
				return !boolable.Value();
			}
		}
	}
}
