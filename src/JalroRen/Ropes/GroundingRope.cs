namespace JalroRen.Ropes
{
    /// <summary>The grounding cable that a tanker connects to the plane before fuelling.</summary>
    public class GroundingRope : RopeBase
    {
    }
}
