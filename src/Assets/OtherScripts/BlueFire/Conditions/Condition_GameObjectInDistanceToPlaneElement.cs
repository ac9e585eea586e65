/*
 * Asks the front or rear cargo of the plane tied to a scenario operation whether the from
 * transform is attached to it. The plane is looked up by operationID on each call.
 */
using UnityEngine;
using JalroRen.Scenarios;

namespace JalroRen.Conditions
{
	public class Condition_GameObjectInDistanceToPlaneElement : Condition
	{
		#region Types

		public enum Target
		{
			FrontCargo,
			RearCargo,
		}

		#endregion Types

		[SerializeField]
		private Transform from;

		[SerializeField]
		private Target to = Target.FrontCargo;

		[SerializeField]
		private int operationID = 0;

		public override bool Check()
		{
			Plane plane = Scenarios.ScenarioSystem.operations[operationID]?.Plane;

			switch (to)
			{
				case Target.FrontCargo:
					{
						return plane.GetCargo(Enums.CargoPlace.Front).CheckTransformAttached(from);
					}

				case Target.RearCargo:
					{
						return plane.GetCargo(Enums.CargoPlace.Back).CheckTransformAttached(from);
					}
			}

			// Reached only for enum values outside the two targets.
			return false;
		}
	}
}
