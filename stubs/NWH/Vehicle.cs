// Stand-in for NWH Vehicle Physics 2's vehicle (NWH.Vehicle, NWH.VehiclePhysics2.VehicleController and its
// input, powertrain, lights and steering parts). No tyre or suspension physics: the vehicle holds its input,
// engine and lights, and each FixedUpdate moves its Transform by a simple speed model from throttle and brakes.
// Its automatic gearbox reverses as NWH's does: brakes held at a standstill drive it backwards.
using System;
using System.Collections.Generic;
using System.Linq;
using NWH.NPhysics;
using NWH.VehiclePhysics2.Effects;
using NWH.VehiclePhysics2.Modules;
using NWH.VehiclePhysics2.Modules.Trailer;
using NWH.WheelController3D;
using UnityEngine;

namespace NWH
{
    public class Vehicle : MonoBehaviour
    {
        public enum MultiplayerInstanceType { Local, Remote }

        public MultiplayerInstanceType multiplayerInstanceType = MultiplayerInstanceType.Local;
        private bool canSetMultiplayerInstanceType = true;

        /// <summary>A remote instance is moved by its owner over the network and does not simulate here.</summary>
        public void SetMultiplayerInstanceType(MultiplayerInstanceType instanceType, bool force)
        {
            if (canSetMultiplayerInstanceType || force)
                multiplayerInstanceType = instanceType;
        }

        public void SetCanSetMultiplayerInstanceType(bool value) => canSetMultiplayerInstanceType = value;
    }
}

namespace NWH.VehiclePhysics2
{
    public class VehicleController : Vehicle
    {
        public enum VehicleFreezingType { Position, ByCode, FullyFrozen, Towbar, TiresAndTowAndTrailer, FreezeHydraulicRopeActive, PlayerNearGPUPlug }

        public float maxAcceleration = 3f;
        public float maxBrakeDeceleration = 8f;
        public float maxSpeed = 15f;
        public float wheelbase = 3f;

        public VehicleInputHandler input = new VehicleInputHandler();
        public Powertrain powertrain = new Powertrain();
        public EffectManager effectsManager = new EffectManager();
        public Steering steering = new Steering();
        public ModuleManager moduleManager = new ModuleManager();
        public ObservedBool skidmarksAudio = new ObservedBool();

        public float Sync_Speed;
        public event Action<bool> OnVehicleFreezingStateChanged;
        public event Action<VehicleController> OnVehicleAttachedAddition;
        public event Action<VehicleController> OnVehicleAttachedRemoval;

        private readonly HashSet<VehicleFreezingType> freezing = new HashSet<VehicleFreezingType>();
        private bool hasDriver;
        private bool reverseMode;
        private bool autoReverse;

        /// <summary>Forward speed in m/s, negative when reversing.</summary>
        public float SpeedSigned { get; private set; }
        public float Speed => Mathf.Abs(SpeedSigned);
        public Vector3 Velocity => transform.forward * SpeedSigned;
        /// <summary>Set on a trailer pushed nose first (a plane on a tug); the hitch holds a trailer at its attach-time angle either way.</summary>
        public bool revertedTrailerConnectionWay;
        private Action<VehicleController> attachAction;
        private Action<VehicleController> detachAction;
        public NRigidbody vehicleNRigidbody => GetComponent<NRigidbody>();
        public Rigidbody vehicleRigidbody { get; private set; }
        private readonly List<Action<Collider>> onDamagingCollision = new List<Action<Collider>>();

        private void Awake()
        {
            moduleManager.vehicle = this;
            vehicleRigidbody = GetComponent<Rigidbody>();
            powertrain.wheels = GetComponentsInChildren<WheelController>(true).Select(w => new WheelComponent { wheelController = w }).ToList();
        }

        private void FixedUpdate()
        {
            if (multiplayerInstanceType == MultiplayerInstanceType.Remote || (vehicleRigidbody != null && vehicleRigidbody.isKinematic))
                return;
            float dt = Time.fixedDeltaTime;
            EngineComponent engine = powertrain.engine;
            if (input.EngineStartStop)
            {
                input.EngineStartStop = false;
                if (engine.IsRunning) engine.Stop(); else engine.Start();
            }

            if (hasDriver)
                foreach (Input.InputSystemVehicleInputProvider provider in Input.InputSystemVehicleInputProvider.Instances)
                    provider.SetInput(input);
            if (input.TrailerAttachDetach) // the hitch unhitches its trailer, or hitches the one in reach
            {
                input.TrailerAttachDetach = false;
                foreach (TrailerHitchModuleWrapper hitch in GetComponents<TrailerHitchModuleWrapper>())
                    if (hitch.GetAttachedTrailer() != null) hitch.DetachTrailer(); else hitch.AttachTrailer();
            }
            bool active = input.Active && hasDriver;
            // at a standstill, the brakes alone put it in reverse and the throttle alone back in drive; in reverse the pedals swap
            if (active && SpeedSigned == 0f && input.Brakes > 0f != input.Throttle > 0f)
                autoReverse = input.Brakes > 0f;
            float throttle = active && engine.IsRunning && !IsFrozen() ? Mathf.Clamp01(Mathf.Abs(autoReverse ? input.Brakes : input.Throttle)) : 0f;
            float brakes = active ? Mathf.Clamp01(autoReverse ? input.Throttle : input.Brakes) : 0f;
            float handbrake = active ? Mathf.Clamp01(input.Handbrake) : 1f;
            float direction = reverseMode != autoReverse ? -1f : 1f;

            // Speed is stepped directly instead of coming from engine torque and tyre grip as in
            // NWH Vehicle Physics 2. For example, with full throttle, no brakes and a 0.02 s step,
            // 0 m/s rises to 0.06, then loses (0 × 8 + 0.2) × 0.02 = 0.004 to the constant drag,
            // which gives 0.056 m/s.
            float speed = SpeedSigned + direction * throttle * maxAcceleration * dt;
            float braking = (Mathf.Max(brakes, handbrake) * maxBrakeDeceleration + 0.2f) * dt;
            speed = Mathf.Abs(speed) <= braking ? 0f : speed - Mathf.Sign(speed) * braking;
            float limit = moduleManager.GetModule<Modules.SpeedLimiter.SpeedLimiterModule>()?.speedLimit / 3.6f ?? maxSpeed;
            SpeedSigned = IsFrozen() ? 0f : Mathf.Clamp(speed, -Mathf.Min(limit, maxSpeed), Mathf.Min(limit, maxSpeed));

            float steerAngle = steering.Update(active ? input.Steering : 0f);
            // The body is turned and moved through its Transform with a bicycle-model yaw rate,
            // rather than being pushed by wheel forces on its Rigidbody as NWH does.
            transform.Rotate(0f, SpeedSigned * Mathf.Tan(steerAngle * Mathf.Deg2Rad) / wheelbase * Mathf.Rad2Deg * dt, 0f);
            transform.position += Velocity * dt;

            powertrain.transmission.CurrentGearIndex = direction < 0f ? -1 : throttle > 0f || SpeedSigned > 0.1f ? 1 : 0;
            engine.angularVelocity = engine.IsRunning ? (800f + throttle * 2200f) * Mathf.PI / 30f : 0f;
            foreach (WheelComponent wheel in powertrain.wheels)
                wheel.angularVelocity = SpeedSigned / wheel.wheelController.radius;
            LightSource brakeLights = effectsManager.lightsManager.brakeLights;
            if (!brakeLights.forcedState)
                brakeLights.On = brakes > 0f;
            if (vehicleNRigidbody != null)
                vehicleNRigidbody.velocity = Velocity;
            if (vehicleRigidbody != null)
                vehicleRigidbody.velocity = Velocity;
            foreach (TrailerHitchModuleWrapper hitch in GetComponents<TrailerHitchModuleWrapper>())
                hitch.module.Follow();
        }

        public void FreezeVehicle(VehicleFreezingType type)
        {
            bool wasFrozen = IsFrozen();
            freezing.Add(type);
            SpeedSigned = 0f;
            if (!wasFrozen)
                OnVehicleFreezingStateChanged?.Invoke(true);
        }

        public void UnfreezeVehicle(VehicleFreezingType type)
        {
            if (freezing.Remove(type) && !IsFrozen())
                OnVehicleFreezingStateChanged?.Invoke(false);
        }

        public bool IsFrozen() => freezing.Count > 0;

        public void SetHasDriver(bool value) => hasDriver = value;

        public void SetReverseMode(bool value) => reverseMode = value;

        public void ToggleActiveLightsManager(bool value) => effectsManager.lightsManager.active = value;

        public void ResetVelocity()
        {
            SpeedSigned = 0f;
            if (vehicleRigidbody != null)
                vehicleRigidbody.velocity = Vector3.zero;
        }

        public void AddOnDamagingCollision(Action<Collider> action) => onDamagingCollision.Add(action);

        private void OnCollisionEnter(Collision collision)
        {
            foreach (Action<Collider> action in onDamagingCollision)
                action(collision.collider);
        }

        public bool IsMoving() => Speed > 0.1f;

        /// <summary>Called with the towing vehicle when this vehicle is hitched to one as its trailer.</summary>
        public void SetAttachAction(Action<VehicleController> action) => attachAction = action;
        public void SetDetachAction(Action<VehicleController> action) => detachAction = action;

        /// <summary>Takes the trailer's present angle to its hitch as the one it is held at.</summary>
        public void RefreshConfigurableJoint()
        {
            foreach (TrailerHitchModuleWrapper hitch in FindObjectsOfType<TrailerHitchModuleWrapper>())
                if (hitch.GetAttachedTrailer()?.VehicleController == this)
                    hitch.module.Hold();
        }

        public VehicleController GetAttachedVehicle() => GetAttachedVehicle(GetComponent<TrailerHitchModuleWrapper>());

        public VehicleController GetAttachedVehicle(TrailerHitchModuleWrapper hitch) => hitch?.GetAttachedTrailer()?.VehicleController;

        internal void RaiseAttached(VehicleController trailer, bool attached)
        {
            if (attached) { OnVehicleAttachedAddition?.Invoke(trailer); trailer.attachAction?.Invoke(this); }
            else { OnVehicleAttachedRemoval?.Invoke(trailer); trailer.detachAction?.Invoke(this); }
        }
    }

    public class VehicleInputHandler
    {
        public float Throttle, Brakes, Steering, Clutch, Handbrake;
        public int ShiftInto = -999;
        public bool EngineStartStop, Boost, CruiseControl, FlipOver, Horn, TrailerAttachDetach, ShiftUp, ShiftDown;
        private bool blocking;
        private bool inputActive = true;

        public float Vertical => Throttle - Brakes;
        internal bool Active => inputActive && !blocking;

        public void SetBlocking(bool value) => blocking = value;
        public void SetInputActive(bool value) => inputActive = value;

        /// <summary>Sets the input of that name (Throttle, Brakes, ... ShiftInto, Horn, ...).</summary>
        public void SetValue(Enum inputName, float value) => Set(inputName, value);
        public void SetValue(Enum inputName, int value) => Set(inputName, value);
        public void SetValue(Enum inputName, bool value) => Set(inputName, value);

        private void Set(Enum inputName, object value) => GetType().GetField(inputName.ToString())?.SetValue(this, value);
    }

    public class Powertrain
    {
        public EngineComponent engine = new EngineComponent();
        public TransmissionComponent transmission = new TransmissionComponent();
        public List<WheelComponent> wheels = new List<WheelComponent>();

        /// <summary>
        /// This is always false here because no wheel ever slips in this model; NWH reports wheel
        /// spin from its wheels' slip.
        /// </summary>
        public bool HasWheelSpin => false;
    }

    public class EngineComponent
    {
        /// <summary>rad/s</summary>
        public float angularVelocity;
        public bool ignition;

        public bool IsRunning => ignition;
        public float RPM => angularVelocity * 30f / Mathf.PI;

        public void Start() => ignition = true;
        public void Stop() { ignition = false; angularVelocity = 0f; }
    }

    public class TransmissionComponent
    {
        public int CurrentGearIndex;
    }

    public class WheelComponent
    {
        public WheelController wheelController;
        public float angularVelocity;

        public bool IsGrounded => wheelController.IsGrounded;
        /// <summary>
        /// Both slips are fixed at zero, unlike NWH, where they come from the wheel controller's
        /// tyre friction.
        /// </summary>
        public float NormalizedLongitudinalSlip => 0f;
        public float NormalizedLateralSlip => 0f;
    }

    public class Steering
    {
        public float maxSteeringAngle = 35f;
        public float steeringWheelTurnRatio = 15f;
        public Transform steeringWheel;
        public event Action<float> OnSteeringWheelRotate;
        private float angle;

        internal float Update(float input)
        {
            // The angle jumps to its target within one call, while NWH's steering eases towards it
            // at a limited rate.
            float target = Mathf.Clamp(input, -1f, 1f) * maxSteeringAngle;
            float delta = (target - angle) * steeringWheelTurnRatio;
            angle = target;
            if (delta != 0f)
            {
                if (steeringWheel != null)
                    steeringWheel.Rotate(0f, 0f, -delta);
                OnSteeringWheelRotate?.Invoke(delta);
            }
            return angle;
        }
    }

    public class ObservedBool
    {
        private readonly List<Action<bool>> observers = new List<Action<bool>>();
        private bool value;

        public bool Value
        {
            get => value;
            set { if (this.value == value) return; this.value = value; foreach (Action<bool> o in observers) o(value); }
        }

        public void AddObserver(Action<bool> observer) => observers.Add(observer);
    }
}

namespace NWH.VehiclePhysics2.Effects
{
    public class EffectManager
    {
        public LightsMananger lightsManager = new LightsMananger();
    }

    public class LightsMananger
    {
        public bool active = true;
        public LightSource brakeLights = new LightSource();

        public int GetIntState() => brakeLights.On ? 1 : 0;

        public void SetStateFromInt(int state) => brakeLights.On = (state & 1) != 0;
    }

    public class LightSource
    {
        public bool On;
        public bool forcedState;
        public bool SourcesOn { get; private set; }

        public void ForceToggleSources() => SourcesOn = On;
        public void ForceToggleSources(bool state) => SourcesOn = state;
    }
}
