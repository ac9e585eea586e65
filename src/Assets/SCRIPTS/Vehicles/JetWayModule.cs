using JalroRen.Scenarios;
using UnityEngine;

namespace JalroRen.Vehicles
{
    /// <summary>
    /// Base for jetway modules. Every hook is an empty virtual, so subclasses override only what
    /// they use and call base first.
    /// </summary>
    public abstract class JetWayModule : MonoBehaviour, IJetWayModule
    {
        /// <summary>
        /// Do stuff at the beginning of the jetway module
        /// </summary>
        public virtual void OnBeginModules() { }

        /// <summary>
        /// Wakes up the module
        /// </summary>
        /// <param name="awake">Awake state</param>
        public virtual void OnWakeModules(bool awake) { }

        /// <summary>
        /// Moves the module, info module uses this to show the current state of the jetway, while panel module moves its buttons
        /// </summary>
        /// <param name="movement">Movement module of the jetway</param>
        /// <param name="moveValues">Current input values</param>
        public virtual void OnMoveModules(JetWayMovementModule movement, Vector4 moveValues) { }
        /// <summary>
        /// Called when the plane's status changes. The info module treats stage None as having no
        /// flight to show.
        /// </summary>
        public virtual void OnPlaneChangeStatus(Operation operation, Enums.JetwayStage stage) { }
    }
}
