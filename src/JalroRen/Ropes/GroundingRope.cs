namespace JalroRen.Ropes
{
    /// <summary>The grounding clamp of a fuel truck.</summary>
    public class GroundingRope : RopeBase
    {
    }
}
