/*
 * Casts the assigned MonoBehaviour itself to IBoolable once in Awake, then returns its Value,
 * negated when invert is set.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_MBool : Condition
	{
		[SerializeField]
		private MonoBehaviour boolObject;

		[SerializeField]
		private bool invert;

		private IBoolable boolable;

		private void Awake()
		{
			boolable = boolObject as IBoolable;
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
