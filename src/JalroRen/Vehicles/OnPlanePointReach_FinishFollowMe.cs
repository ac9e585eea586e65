/*
 * Ends the plane's follow-me when it reaches its point.
 */
namespace JalroRen.Vehicles
{
    public class OnPlanePointReach_FinishFollowMe : IOnPlanePointReach
    {
        public void OnPointReach(Plane plane)
        {
            plane.FinishFollowMe();
        }
    }
}
