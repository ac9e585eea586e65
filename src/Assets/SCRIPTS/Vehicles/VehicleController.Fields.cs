/*
 * Holds the state of a networked vehicle: driver and passenger client ids synchronized over the
 * network, last input values per input name, saved transforms for attached vehicles and luggage
 * bags, and recent collision colliders. Three coroutines spread work over frames: one waits for
 * the animator to settle before setting up the driver's hand IK and rig, one shows or hides an
 * avatar around a camera blend under a global dither offset, and one turns rigidbody physics back
 * on after a delay.
 */
using System.Collections;
using System.Collections.Generic;

using FishNet.Object;
using FishNet.Object.Synchronizing;

using JalroRen.Graphics;
using JalroRen.Player;

using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        public static readonly LayerMask CollisionLayer = 1;
        private static readonly LayerMask luggageLayer = 262144;

        [field: SerializeField] public bool CabineAudioMute { get; private set; } = true;

        [SerializeField] uint shortDistanceRange = 14;
        [SerializeField] uint longDistanceRange = 32;
        [SerializeField] float engineStartDelay = 2f;
        [SerializeField] int passengerAnimationVariant = -1;

        float rotationZLimit = 20;
        float centerOfMassChangingSpeed = 0.1f;
        public readonly static int ANIM_DRIVERVARIANT = Animator.StringToHash("Variant");
        private static int EmptyClientId = FishNet.Managing.NetworkManager.EmptyConnection.ClientId;

        Dictionary<NWH.VehiclePhysics2.VehicleController, SavedTransform> vehiclesAttachmentsSavedTransform = new Dictionary<NWH.VehiclePhysics2.VehicleController, SavedTransform>();
        Dictionary<LuggageBag, SavedTransform> vehiclesAttachmentsLuggagesSavedTransform = new Dictionary<LuggageBag, SavedTransform>();
        List<Collider> lastCollisionObjects = new List<Collider>();

        Vector3 cachedVelocity = Vector3.zero;

        /// <summary>
        /// Previous input values are split into three lookups by value type (float, int, bool),
        /// each keyed by input name.
        /// </summary>
        readonly Dictionary<Enums.VehicleInputName, float> previousVehicleFloatInputLookup = new Dictionary<Enums.VehicleInputName, float>();
        readonly Dictionary<Enums.VehicleInputName, int> previousVehicleIntInputLookup = new Dictionary<Enums.VehicleInputName, int>();
        readonly Dictionary<Enums.VehicleInputName, bool> previousVehicleBoolInputLookup = new Dictionary<Enums.VehicleInputName, bool>();

        /// <summary>
        /// Starts at the empty connection's client id, so the seat begins with no assigned client
        /// until a value is set and synchronized.
        /// </summary>
        [SyncVar]
        public int driverClientId = EmptyClientId;
        [SyncVar]
        public int passengerClientId = EmptyClientId;
        public bool IsCameraInVehicle { get; private set; } = true;

        private IEnumerator SetDriver(Animator anim)
        {
            // Polls each frame until base layer 0 is no longer in a state named "Transition"; only
            // then is the driver given its IK targets and its rig built.
            yield return new WaitUntil(() => !anim.GetCurrentAnimatorStateInfo(0).IsName("Transition"));
            driverObj.GetComponent<Driver>().Initialize(leftHandIKTarget, rightHandIKTarget);
            driverObj.GetComponent<RigBuilder>().Build();
        }

        private IEnumerator BlendCameraToggleAvatar(GameObject avatarObj, bool activeState, float ditherValue)
        {
            Shader.SetGlobalFloat(SceneGraphicsManager.SHADER_GLOBALDITHEROFFSET, ditherValue);
            // Showing happens before the blend, so the avatar is visible while the blend runs.
            if (activeState) { avatarObj?.SetActive(activeState); }
            // The short wait comes before the check of whether the camera brain is still blending.
            yield return new WaitForSeconds(0.1f);
            yield return new WaitUntil(() => !PlayerManager.GetInstance().GetCinemachineBrain().IsBlending);
            // Hiding waits until the blend has finished.
            if (!activeState) { avatarObj?.SetActive(activeState); }
            Shader.SetGlobalFloat(SceneGraphicsManager.SHADER_GLOBALDITHEROFFSET, 0f);
        }

        internal static IEnumerator EnablePhysicsDelayed(Rigidbody body)
        {
            yield return new WaitForSeconds(0.5f);
            // The body stays kinematic for half a second after the coroutine starts.
            body.isKinematic = false;
        }

    }
}
