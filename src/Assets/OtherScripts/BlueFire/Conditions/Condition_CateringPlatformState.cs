/*
 * True when the catering car's cargo position equals the chosen position state; no inversion is
 * offered.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_CateringPlatformState : Condition
	{
		[SerializeField]
		private CateringCar vehicle;

		[SerializeField]
		private Enums.PositionState positionState;

		public override bool Check()
		{
			return vehicle.GetCargoPosition() == positionState;
		}
	}
}
