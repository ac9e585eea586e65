using UnityEngine;

namespace JalroRen.Scenarios
{
    public static class OperationStageLogging
    {
        /// <summary>A warning naming the stage it comes from.</summary>
        public static void LogWarning(this OperationStage stage, string message)
        {
            Debug.LogWarning($"[{stage.GetType().Name}] {message}");
        }
    }
}
