/*
 * Sums fuel across the scenario plane's wing tankers and central tanker, either wanted or
 * currently stored, and compares the total with a fixed value. A missing plane gives false.
 */
using JalroRen.MathSpace;
using JalroRen.Scenarios;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_PlaneFuel : Condition
	{
		#region Types

		public enum Type
		{
			WantedFuel,
			StoredFuel,
		}

		#endregion Types

		[SerializeField]
		private Type type = Type.WantedFuel;

		[SerializeField]
		private int operationID = 0;

		[SerializeField]
		private float value = 0;

		[SerializeField]
		private CompareOperation operation;

		public override bool Check()
		{
			Plane plane = JalroRen.Scenarios.ScenarioSystem.operations[operationID]?.Plane;

			if (plane == null)
			{
				return false;
			}

			float refuelFuel = 0f;

			switch (type)
			{
				case Type.WantedFuel:
					{
						foreach (var item in plane.GetWingTankers())
						{
							// Example: wing tankers wanting 1000 and 1200 plus a central tanker
							// wanting 500 give 2700, which is then compared with value.
							refuelFuel += item.WantedInStorage;
						}

						refuelFuel += plane.GetCentralTanker().WantedInStorage;
						break;
					}

				case Type.StoredFuel:
					{
						foreach (var item in plane.GetWingTankers())
						{
							refuelFuel += item.InStorage;
						}

						refuelFuel += plane.GetCentralTanker().InStorage;
						break;
					}

				default:
					// Unknown types give false before any comparison.
					return false;
			}

			return Math.CompareFloats(refuelFuel, value, operation);
		}
	}
}
