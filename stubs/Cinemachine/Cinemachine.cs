// Stand-in for Cinemachine 2 (namespace Cinemachine): virtual cameras, the free-look and orbital rigs, extensions,
// the brain. Priority decides the live camera (the later enabled wins a tie); each frame the brain updates it
// (axes, position, aim, then the extensions' stage callbacks) and moves the main camera to its state and lens. Cuts only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
        CameraState State { get; }
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView, NearClipPlane, FarClipPlane;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition, PositionCorrection;
        public Quaternion RawOrientation, OrientationCorrection;
        public Vector3 FinalPosition => RawPosition + PositionCorrection;
        public Quaternion FinalOrientation => RawOrientation * OrientationCorrection;
    }

    /// <summary>An input axis: Value moves by input * m_MaxSpeed a second, wrapping or clamped to its range.</summary>
    [Serializable]
    public struct AxisState
    {
        public float Value, m_MaxSpeed, m_InputAxisValue, m_MinValue, m_MaxValue;
        public bool m_InvertInput, m_Wrap;

        public AxisState(float minValue, float maxValue, bool wrap, float maxSpeed)
        {
            Value = 0f; m_InputAxisValue = 0f; m_InvertInput = false;
            m_MinValue = minValue; m_MaxValue = maxValue; m_Wrap = wrap; m_MaxSpeed = maxSpeed;
        }

        public bool Update(float deltaTime)
        {
            float input = m_InvertInput ? -m_InputAxisValue : m_InputAxisValue;
            float old = Value;
            // Value moves at the full input * m_MaxSpeed from the first frame in this stub;
            // Cinemachine ramps the speed up and down over the axis's acceleration and
            // deceleration times.
            Value += input * m_MaxSpeed * deltaTime;
            float range = m_MaxValue - m_MinValue;
            if (m_Wrap && range > 0f)
            {
                while (Value > m_MaxValue) Value -= range;
                while (Value < m_MinValue) Value += range;
            }
            else Value = Mathf.Clamp(Value, m_MinValue, m_MaxValue);
            return Value != old;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        static int activations;
        internal int activation;

        public int m_Priority = 10;
        public Transform m_Follow, m_LookAt;
        protected CameraState state = new CameraState { Lens = LensSettings.Default, RawOrientation = Quaternion.identity, OrientationCorrection = Quaternion.identity };

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public GameObject VirtualCameraGameObject => gameObject;
        public CameraState State => state;
        protected virtual LensSettings Lens => LensSettings.Default;

        protected virtual void OnEnable() => activation = ++activations;

        /// <summary>Where the body puts the camera; by default its own transform.</summary>
        protected virtual Vector3 BodyPosition(float deltaTime) => transform.position;

        internal void UpdateCameraState(float deltaTime)
        {
            var s = new CameraState { Lens = Lens, OrientationCorrection = Quaternion.identity };
            s.RawPosition = BodyPosition(deltaTime);
            s.RawOrientation = transform.rotation;
            var extensions = GetComponents<CinemachineExtension>().Where(e => e.enabled).ToArray();
            foreach (var e in extensions) e.Invoke(this, CinemachineCore.Stage.Body, ref s, deltaTime);
            // Any LookAt target turns the camera straight at it in this stub; Cinemachine aims
            // only through an aim component such as a composer, with its damping and dead zones.
            if (LookAt != null && LookAt.position != s.RawPosition) s.RawOrientation = Quaternion.LookRotation(LookAt.position - s.RawPosition, Vector3.up);
            foreach (var stage in new[] { CinemachineCore.Stage.Aim, CinemachineCore.Stage.Noise, CinemachineCore.Stage.Finalize })
                foreach (var e in extensions) e.Invoke(this, stage, ref s, deltaTime);
            state = s;
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
        protected override LensSettings Lens => m_Lens;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>() ?? gameObject.AddComponent<T>();
        public void DestroyCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var c = GetComponent<T>();
            if (c != null) DestroyImmediate(c);
        }

        protected override Vector3 BodyPosition(float deltaTime)
        {
            var body = GetComponent<CinemachineOrbitalTransposer>();
            if (Follow == null || body == null || !body.enabled) return transform.position;
            body.m_XAxis.Update(deltaTime);
            return Follow.position + Quaternion.AngleAxis(body.m_XAxis.Value, Vector3.up) * body.m_FollowOffset;
        }
    }

    /// <summary>A camera orbiting its Follow target on three rigs (top, middle, bottom); m_YAxis runs 0 (bottom) to 1 (top).</summary>
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit { public float m_Height, m_Radius; public Orbit(float h, float r) { m_Height = h; m_Radius = r; } }

        public LensSettings m_Lens = LensSettings.Default;
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f);
        public AxisState m_YAxis = new AxisState(0f, 1f, false, 2f) { Value = 0.5f };
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
        protected override LensSettings Lens => m_Lens;

        protected override Vector3 BodyPosition(float deltaTime)
        {
            m_XAxis.Update(deltaTime);
            m_YAxis.Update(deltaTime);
            if (Follow == null) return transform.position;
            float y = m_YAxis.Value;
            Orbit a = y < 0.5f ? m_Orbits[2] : m_Orbits[1], b = y < 0.5f ? m_Orbits[1] : m_Orbits[0];
            float t = y < 0.5f ? y * 2f : (y - 0.5f) * 2f;
            // Heights and radii blend linearly between neighbouring rigs in this stub; Cinemachine
            // blends them along a spline whose bend is set by m_SplineCurvature.
            var offset = new Vector3(0f, Mathf.Lerp(a.m_Height, b.m_Height, t), -Mathf.Lerp(a.m_Radius, b.m_Radius, t));
            return Follow.position + Quaternion.AngleAxis(m_XAxis.Value, Vector3.up) * offset;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineOrbitalTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f);
    }

    /// <summary>Camera shake settings (held; the stand-in shakes nothing).</summary>
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain = 1f, m_FrequencyGain = 1f;
    }

    public class NoiseSettings : ScriptableObject { }

    /// <summary>Sends impulses (held: the last one sent and the time it was sent).</summary>
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 LastImpulse { get; private set; }
        public float LastImpulseTime { get; private set; } = -1f;
        public void GenerateImpulse(Vector3 velocity) { LastImpulse = velocity; LastImpulseTime = Time.time; }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDestroy() { }
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
        internal void Invoke(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime) => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
    }

    /// <summary>Sits on the main camera: picks the live virtual camera and moves this camera to it, after the other scripts
    /// have moved and turned its targets in the frame.</summary>
    [DefaultExecutionOrder(1000)]
    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }

        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        public bool m_IgnoreTimeScale;

        public ICinemachineCamera ActiveVirtualCamera { get; private set; }
        /// <summary>
        /// Always false in this stub, unlike Cinemachine, which reports true while it blends from
        /// one live camera to the next.
        /// </summary>
        public bool IsBlending => false;

        void FixedUpdate() { if (m_UpdateMethod == UpdateMethod.FixedUpdate) ManualUpdate(); }
        /// <summary>
        /// SmartUpdate runs in LateUpdate in this stub; Cinemachine picks FixedUpdate or LateUpdate
        /// for each camera from how its target is moved.
        /// </summary>
        void LateUpdate() { if (m_UpdateMethod == UpdateMethod.LateUpdate || m_UpdateMethod == UpdateMethod.SmartUpdate) ManualUpdate(); }

        public void ManualUpdate()
        {
            var live = FindObjectsOfType<CinemachineVirtualCameraBase>()
                .OrderByDescending(c => c.Priority).ThenByDescending(c => c.activation).FirstOrDefault();
            ActiveVirtualCamera = live;
            if (live == null) return;
            live.UpdateCameraState(m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
            transform.position = live.State.FinalPosition;
            transform.rotation = live.State.FinalOrientation;
            var camera = GetComponent<Camera>();
            if (camera == null) return;
            camera.fieldOfView = live.State.Lens.FieldOfView;
            camera.nearClipPlane = live.State.Lens.NearClipPlane;
            camera.farClipPlane = live.State.Lens.FarClipPlane;
        }
    }
}
