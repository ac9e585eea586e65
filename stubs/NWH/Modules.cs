// Stand-in for NWH Vehicle Physics 2's modules: the module manager, the speed limiter and the trailer
// hitch / trailer pair. A hitch attaches the nearest free active trailer within reach and holds the trailer's attachment point
// at the hitch point, at the angle it had when attached (the attached trailer counts as in reach); detaching lets it go.
// Attaching and detaching raise the hitch's events, which a vehicle's prefab wires to its own methods.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace NWH.VehiclePhysics2.Modules
{
    public abstract class VehicleModule
    {
        public VehicleController VehicleController { get; internal set; }
    }

    public abstract class ModuleWrapper : MonoBehaviour
    {
        public abstract VehicleModule GetModule();

        private void Awake() => GetModule().VehicleController = GetComponentInParent<VehicleController>();
    }

    public class ModuleManager
    {
        internal VehicleController vehicle;

        public T GetModule<T>() where T : VehicleModule =>
            vehicle.GetComponents<ModuleWrapper>().Select(w => w.GetModule()).OfType<T>().FirstOrDefault();
    }
}

namespace NWH.VehiclePhysics2.Modules.SpeedLimiter
{
    public class SpeedLimiterModule : VehicleModule
    {
        /// <summary>km/h</summary>
        public float speedLimit = 50f;
    }

    public class SpeedLimiterModuleWrapper : ModuleWrapper
    {
        public SpeedLimiterModule module = new SpeedLimiterModule();

        public override VehicleModule GetModule() => module;
    }
}

namespace NWH.VehiclePhysics2.Modules.Trailer
{
    public class TrailerModule : VehicleModule
    {
        public Transform attachmentPoint;
        private bool canBeAttached = true;

        public bool Attached { get; internal set; }
        public bool CanBeAttached => canBeAttached && !Attached;

        public void SetCanBeAttached(bool value) => canBeAttached = value;

        internal Vector3 AttachmentPosition => attachmentPoint != null ? attachmentPoint.position : VehicleController.transform.position;
    }

    public class TrailerModuleWrapper : ModuleWrapper
    {
        public TrailerModule module = new TrailerModule();

        public override VehicleModule GetModule() => module;
    }

    public class TrailerHitchModule : VehicleModule
    {
        private static readonly List<TrailerModuleWrapper> sceneTrailers = new List<TrailerModuleWrapper>();

        public Transform attachmentPoint;
        public float attachDistance = 1f;
        public bool IsLocked;
        public UnityEvent onTrailerAttach = new UnityEvent();
        public UnityEvent onTrailerDetach = new UnityEvent();

        private TrailerModule attached;
        private Quaternion heldRotation;

        public static void FindSceneTrailerModules()
        {
            sceneTrailers.Clear();
            sceneTrailers.AddRange(Object.FindObjectsOfType<TrailerModuleWrapper>(true));
        }

        public static void ClearTrailer() => sceneTrailers.Clear();

        public static void AddTrailer(TrailerModuleWrapper trailer)
        {
            if (trailer != null && !sceneTrailers.Contains(trailer))
                sceneTrailers.Add(trailer);
        }

        public static void RemoveTrailer(TrailerModuleWrapper trailer) => sceneTrailers.Remove(trailer);

        public TrailerModule GetAttachedTrailer() => attached;

        internal Vector3 AttachmentPosition => attachmentPoint != null ? attachmentPoint.position : VehicleController.transform.position;

        internal TrailerModule TrailerInRange() => sceneTrailers
            .Where(t => t != null && t.isActiveAndEnabled && (t.module.CanBeAttached || t.module == attached) && t.module.VehicleController != VehicleController)
            .Select(t => t.module)
            .Where(t => Vector3.Distance(t.AttachmentPosition, AttachmentPosition) <= attachDistance)
            .OrderBy(t => Vector3.Distance(t.AttachmentPosition, AttachmentPosition))
            .FirstOrDefault();

        public void AttachTrailer()
        {
            TrailerModule trailer = TrailerInRange();
            if (attached != null || IsLocked || trailer == null)
                return;
            attached = trailer;
            trailer.Attached = true;
            Hold();
            VehicleController.RaiseAttached(trailer.VehicleController, true);
            onTrailerAttach.Invoke();
        }

        public void DetachTrailer()
        {
            if (attached == null || IsLocked)
                return;
            TrailerModule trailer = attached;
            trailer.Attached = false;
            attached = null;
            VehicleController.RaiseAttached(trailer.VehicleController, false);
            onTrailerDetach.Invoke();
        }

        internal void Hold()
        {
            Transform own = VehicleController.transform, trailer = attached.VehicleController.transform;
            heldRotation = Quaternion.Inverse(own.rotation) * trailer.rotation;
        }

        /// <summary>
        /// Each call writes the trailer's transform outright. Its rotation stays fixed relative to
        /// the vehicle, as it was at Hold, and its attachment point is moved onto the hitch point,
        /// so the trailer cannot swing about the hitch. In NWH Vehicle Physics 2 the trailer hangs
        /// on a physics joint and pivots there.
        /// </summary>
        internal void Follow()
        {
            if (attached == null)
                return;
            Transform trailer = attached.VehicleController.transform;
            trailer.rotation = VehicleController.transform.rotation * heldRotation;
            trailer.position += AttachmentPosition - attached.AttachmentPosition;
        }
    }

    public class TrailerHitchModuleWrapper : ModuleWrapper
    {
        public TrailerHitchModule module = new TrailerHitchModule();

        public override VehicleModule GetModule() => module;

        public bool IsLocked { get => module.IsLocked; set => module.IsLocked = value; }
        public bool IsTrailerInRange => module.TrailerInRange() != null;
        /// <summary>The nearest trailer in reach (its vehicle), or null.</summary>
        public VehicleController NearestTrailer => module.TrailerInRange()?.VehicleController;

        public void AttachTrailer() => module.AttachTrailer();
        public void DetachTrailer() => module.DetachTrailer();
        public TrailerModule GetAttachedTrailer() => module.GetAttachedTrailer();
        public TrailerModule GetTrailerModule() => module.GetAttachedTrailer();
    }
}
