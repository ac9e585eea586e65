using JalroRen.Scenarios;
using UnityEngine;

namespace JalroRen.Vehicles
{
    /// <summary>
    /// Part of a jetway that follows its start, wake, movement and the docked plane's status.
    /// </summary>
    public interface IJetWayModule
    {
        void OnBeginModules();
        void OnWakeModules(bool awake);
        void OnMoveModules(JetWayMovementModule movement, Vector4 moveValues);
        void OnPlaneChangeStatus(Operation operation, Enums.JetwayStage stage);
    }
}
