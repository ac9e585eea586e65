/*
 * Asks PlayerManager whether a fuel rope is in hand: any rope when none is selected, otherwise the
 * selected rope.
 */
using JalroRen.Player;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_PlayerHaveFuelRope : Condition
	{
		[SerializeField] private GameObject selectedFuelRope = null;

		public override bool Check()
		{
			if (selectedFuelRope == null)
			{
				return PlayerManager.GetInstance().PlayerHaveFuelRopeInHand();
			}
			else
			{
				return PlayerManager.GetInstance().PlayerHaveFuelRopeInHand(selectedFuelRope);
			}
		}
	}
}
