// Stand-in for the SRP core's dynamic resolution (UnityEngine.Rendering): DynamicResolutionHandler holds the scaler
// the game gives it and the way its answer is read; nothing is rendered, so nothing calls it each frame.
namespace UnityEngine.Rendering
{
    public delegate float PerformDynamicRes();

    public enum DynamicResScalePolicyType { ReturnsPercentage, ReturnsMinMaxLerpFactor }

    public class DynamicResolutionHandler
    {
        public static PerformDynamicRes scaler { get; private set; }
        public static DynamicResScalePolicyType scalerType { get; private set; }

        public static void SetDynamicResScaler(PerformDynamicRes scaler, DynamicResScalePolicyType scalerType = DynamicResScalePolicyType.ReturnsMinMaxLerpFactor)
        {
            DynamicResolutionHandler.scaler = scaler;
            DynamicResolutionHandler.scalerType = scalerType;
        }
    }
}
