// Stand-in for NWH Vehicle Physics 2's TrailerHitchModuleWrapper.NearestTrailer: the vehicle of the nearest free
// trailer within the hitch's reach, or null.
namespace NWH.VehiclePhysics2.Modules.Trailer
{
    public static class TrailerHitchNearest
    {
        extension(TrailerHitchModuleWrapper hitch)
        {
            public VehicleController NearestTrailer => hitch.module.TrailerInRange()?.VehicleController;
        }
    }
}
