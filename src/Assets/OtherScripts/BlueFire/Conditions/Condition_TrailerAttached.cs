/*
 * True when the vehicle's attached vehicle, through a specific hitch module or the default one, is
 * the given trailer; inverse flips this.
 */
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_TrailerAttached : Condition
	{
		[SerializeField]
		VehicleController vehicle;

		[SerializeField]
		VehicleController trailer;

		[SerializeField]
		bool inverse;

		[SerializeField,Tooltip("Use with provided module. If left empty will use default used by vehicle")]
		TrailerHitchModuleWrapper specificModule;

		public override bool Check()
		{
			try
			{
				VehicleController connectedVehicle = specificModule ? vehicle.GetAttachedVehicle(specificModule) : vehicle.GetAttachedVehicle();
				if (connectedVehicle == null)
				{
					// No attachment counts as not connected, so only the inverse form reports true
					// here.
					return inverse ? true : false;
				}
				else
				{
					bool connected = connectedVehicle.Equals(trailer);
					return inverse ? !connected : connected;
				}
			}
			catch
			{
				// Any exception yields false, even when inverse is set.
				return false;
			}
		}
	}
}
