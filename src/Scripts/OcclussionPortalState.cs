/*
 * Two states of an occlusion portal: opened or closed.
 */
namespace JalroRen.Graphics.Optimization
{
    public enum OcclussionPortalState
    {
        Opened,
        Closed
    }
}
