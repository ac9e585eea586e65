/*
 * Returns true when any IBoolable found on the listed objects reports true; the components are
 * looked up once in Awake.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_Bools : Condition
	{
		[SerializeField]
		private GameObject[] boolObjects;

		private IBoolable[] boolable;

		private void Awake()
		{
			boolable = new IBoolable[boolObjects.Length];
			for (int i = 0; i < boolable.Length; i++)
			{
				boolable[i] = boolObjects[i].GetComponent<IBoolable>();
			}
		}

		public override bool Check()
		{
			// Starts false, so an empty list gives false; |= evaluates every entry without
			// short-circuiting.
			bool result = false;

			for (int i = 0; i < boolable.Length; i++)
			{
				result |= boolable[i].Value();
			}

			return result;
		}
	}
}
