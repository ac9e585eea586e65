/*
 * Reads one state chosen by type, with no inversion option. Engine state comes from the separately
 * assigned controller, while operation lights, follow-me lights and a guided plane in range come
 * from the FollowMeVehicle.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class ConditionFollowMe : Condition
	{
		[SerializeField]
		private FollowMeVehicle vehicle = null;

		[SerializeField]
		private VehicleController vehicleController = null;

		#region Types
		public enum Type
		{
			OperationalLightsOn,
			EngineOn,
			FollowMeLightsOn,
			PlaneInRange,
		}
		#endregion

		[SerializeField]
        private Type type = Type.OperationalLightsOn;

		public override bool Check()
		{
			switch (type)
			{
				case Type.OperationalLightsOn:
					return vehicle.OperationLights;

				case Type.EngineOn:
					return vehicleController.EngineState;

				case Type.FollowMeLightsOn:
					return vehicle.FollowMeLights;

				case Type.PlaneInRange:
					return vehicle.HasGuidedPlane;

				// Enum values outside the four types fall through to false.
				default:
					break;
			}

			return false;
		}
	}
}
