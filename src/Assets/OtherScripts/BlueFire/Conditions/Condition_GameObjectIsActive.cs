/*
 * True when the object's own active flag is set, ignoring its parents' state.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_GameObjectIsActive : Condition
	{
		[SerializeField]
		private GameObject obj;

		public override bool Check()
		{
			return obj.activeSelf;
		}
	}
}
