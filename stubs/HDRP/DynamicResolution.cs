// Stand-in for the Scriptable Render Pipeline core's dynamic resolution (DynamicResolutionHandler, PerformDynamicRes,
// DynamicResScalePolicyType) and CoreUtils.GetRenderTargetAutoName. The handler holds the scaler it is given.
using UnityEngine.Experimental.Rendering;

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

    public static partial class CoreUtils
    {
        public static string GetRenderTargetAutoName(int width, int height, int depth, GraphicsFormat format, string name)
        {
            return $"{name}_{width}x{height}{(depth > 1 ? "x" + depth : "")}_{format}";
        }
    }
}
