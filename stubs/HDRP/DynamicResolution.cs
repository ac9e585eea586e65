// Stand-in for the Scriptable Render Pipeline core's dynamic resolution hook (UnityEngine.Rendering):
// DynamicResolutionHandler holds the scaler the game sets and the kind of number it returns; nothing is rendered.
namespace UnityEngine.Rendering
{
    public delegate float PerformDynamicRes();

    public enum DynamicResScalePolicyType { ReturnsPercentage, ReturnsMinMaxLerpFactor }

    public static class DynamicResolutionHandler
    {
        static PerformDynamicRes scaler;
        static DynamicResScalePolicyType scalerType;

        public static void SetDynamicResScaler(PerformDynamicRes scaler, DynamicResScalePolicyType scalerType)
        {
            DynamicResolutionHandler.scaler = scaler;
            DynamicResolutionHandler.scalerType = scalerType;
        }
    }
}
