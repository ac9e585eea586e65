// Stand-in for the Unity engine's physics: Rigidbody, colliders, CharacterController, RaycastHit, Collision, articulation
// joints (a driven joint takes its drives' targets at once) and Physics queries. No solver: bodies keep the velocity set
// on them; a body woken by a force (or by its gravity turned on) moves by its velocity, under gravity and its drag, each
// fixed step until its bounds rest on a collider below, and sleeps there; queries and OnTriggerEnter/Stay/Exit are worked
// out from the colliders' world bounds (each fixed step, through Engine.FixedStep), box casts from their boxes as turned.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        bool gravity = true;
        public bool useGravity { get => gravity; set { awake |= value && !gravity; gravity = value; } }
        /// <summary>Moved by the physics step (from a force or gravity turned on) until it comes to rest.</summary>
        internal bool awake;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool freezeRotation { get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// Sets the transform's position at once; Unity moves the body there during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            awake = true;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
            }
        }
    }

    public partial class Collider : Component
    {
        static Collider() { Engine.FixedStep += Physics.Step; }
        bool enabledValue = true;
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>The collider's shape in its own space, before the transform.</summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        /// <summary>
        /// Gives the nearest point on the collider's world bounds box, not on the collider's own
        /// shape as Unity does.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        internal bool Live => enabledValue && !destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class PhysicMaterial : Object { }

    public partial class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        /// <summary>No solver runs, so no force acts through a joint.</summary>
        public Vector3 currentForce => Vector3.zero;
    }

    public partial class ConfigurableJoint : Joint { }

    public partial class Cloth : Component
    {
        public CapsuleCollider[] capsuleColliders { get; set; }
    }

    public partial struct ArticulationDrive
    {
        public float lowerLimit;
        public float upperLimit;
        public float target;
    }

    public enum ArticulationJointType { FixedJoint = 0, PrismaticJoint = 1, RevoluteJoint = 2, SphericalJoint = 3 }

    /// <summary>Holds its drives and joint state. A driven joint reaches its drives' targets at once: a revolute joint turns
    /// about its anchor's X axis by the xDrive's target (degrees), a prismatic one slides along its anchor's axes by the
    /// drives' targets (metres), from the pose it had when first driven (its joint's zero).</summary>
    public partial class ArticulationBody : Behaviour
    {
        /// <summary>
        /// GetJointPositions and GetJointVelocities give back only what the setters last stored,
        /// and driving a joint never changes these lists; Unity reads the values from the simulated
        /// joints.
        /// </summary>
        readonly List<float> positions = new List<float>(), velocities = new List<float>();
        ArticulationDrive x, y, z;
        public ArticulationDrive xDrive { get => x; set { x = value; Drive(); } }
        public ArticulationDrive yDrive { get => y; set { y = value; Drive(); } }
        public ArticulationDrive zDrive { get => z; set { z = value; Drive(); } }
        public ArticulationJointType jointType { get; set; }
        public Quaternion anchorRotation { get; set; } = Quaternion.identity;
        Vector3 restPosition;
        Quaternion restRotation;
        bool rested;

        void Drive()
        {
            if (jointType == ArticulationJointType.FixedJoint || (!rested && x.target == 0 && y.target == 0 && z.target == 0)) return;
            if (!rested) { rested = true; restPosition = transform.localPosition; restRotation = transform.localRotation; }
            if (jointType == ArticulationJointType.RevoluteJoint)
                transform.localRotation = restRotation * anchorRotation * Quaternion.AngleAxis(x.target, Vector3.right) * Quaternion.Inverse(anchorRotation);
            else if (jointType == ArticulationJointType.PrismaticJoint)
                transform.localPosition = restPosition + restRotation * (anchorRotation * new Vector3(x.target, y.target, z.target));
        }
        public void GetJointPositions(List<float> list) { list.Clear(); list.AddRange(positions); }
        public void GetJointVelocities(List<float> list) { list.Clear(); list.AddRange(velocities); }
        public void SetJointPositions(List<float> list) { positions.Clear(); positions.AddRange(list); }
        public void SetJointVelocities(List<float> list) { velocities.Clear(); velocities.AddRange(list); }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// The transform scales this box per axis, so a sphere under non-uniform scale gets
        /// stretched bounds; Unity scales the radius by the largest axis of the scale.
        /// </summary>
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule runs along: 0 x, 1 y, 2 z.</summary>
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                var size = Vector3.one * radius * 2f;
                size[direction] = Mathf.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }

    public partial class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// This is always the hit collider's transform; Unity gives the attached Rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public partial class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static bool queriesHitTriggers { get; set; } = true;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider trigger, Collider other)> touching = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> All() => Object.FindObjectsOfType<Collider>().Where(c => c.Live);
        internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            return All().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && (triggers || !c.isTrigger));
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore) ignored.Add((collider1, collider2));
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        // ---- ray queries: a ray (or a ray swept by a sphere) against each collider's world bounds ----
        static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 grow, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var dir = direction.normalized;
            var ray = new Ray(origin, dir);
            foreach (var c in Candidates(layerMask, q))
            {
                var b = c.bounds;
                b.Expand(grow * 2f);
                // as in Unity, a cast does not see a collider it starts inside
                if (b.Contains(origin) || !b.IntersectRay(ray, out float d)) continue;
                if (d > maxDistance) continue;
                var p = origin + dir * d;
                yield return new RaycastHit { collider = c, point = p, distance = d, normal = Normal(b, p, dir) };
            }
        }

        static Vector3 Normal(Bounds b, Vector3 p, Vector3 dir)
        {
            var local = p - b.center;
            var n = Vector3.zero;
            float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float e = b.extents[i] == 0f ? 1f : Mathf.Abs(local[i]) / b.extents[i];
                if (e > best) { best = e; n = Vector3.zero; n[i] = local[i] != 0f ? Mathf.Sign(local[i]) : -Mathf.Sign(dir[i]); }
            }
            return n;
        }

        static bool First(IEnumerable<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var h in Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance))
            {
                if (n == results.Length) break;
                results[n++] = h;
            }
            return n;
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(BoxSweep(center, halfExtents, orientation, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(BoxSweep(center, halfExtents, orientation, direction, maxDistance, layerMask, queryTriggerInteraction), out _);

        // ---- box casts: the box, turned by its orientation, swept against each collider's box turned with its transform ----
        static IEnumerable<RaycastHit> BoxSweep(Vector3 center, Vector3 halfExtents, Quaternion orientation, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var dir = direction.normalized;
            var a = new[] { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            foreach (var c in Candidates(layerMask, q))
            {
                var local = c.LocalBounds;
                var t = c.transform;
                var b = new[] { t.rotation * Vector3.right, t.rotation * Vector3.up, t.rotation * Vector3.forward };
                var e = new[] { t.TransformVector(new Vector3(local.extents.x, 0, 0)), t.TransformVector(new Vector3(0, local.extents.y, 0)), t.TransformVector(new Vector3(0, 0, local.extents.z)) };
                var offset = center - t.TransformPoint(local.center);
                // on each separating axis (the boxes' faces, their edges crossed) the box overlaps the collider over [lo, hi] of the way
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                var normal = -dir;
                foreach (var axis in a.Concat(b).Concat(a.SelectMany(x => b.Select(y => Vector3.Cross(x, y)))))
                {
                    if (axis.sqrMagnitude < 1e-6f) continue;
                    var n = axis.normalized;
                    float r = 0, s = Vector3.Dot(offset, n), v = Vector3.Dot(dir, n);
                    for (int i = 0; i < 3; i++) r += Mathf.Abs(halfExtents[i] * Vector3.Dot(a[i], n)) + Mathf.Abs(Vector3.Dot(e[i], n));
                    if (Mathf.Abs(v) < 1e-6f) { if (Mathf.Abs(s) > r) exit = float.NegativeInfinity; continue; }
                    float lo = Mathf.Min((-r - s) / v, (r - s) / v), hi = Mathf.Max((-r - s) / v, (r - s) / v);
                    if (lo > enter) { enter = lo; normal = v > 0 ? -n : n; }
                    exit = Mathf.Min(exit, hi);
                }
                // as in Unity, a cast does not see a collider its box overlaps at the start
                if (enter > exit || enter <= 0f || enter > maxDistance) continue;
                yield return new RaycastHit { collider = c, point = center + dir * enter, distance = enter, normal = normal };
            }
        }

        // ---- overlap queries ----
        static Bounds BoxBounds(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            var b = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(center + orientation * Vector3.Scale(halfExtents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
            return b;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = BoxBounds(center, halfExtents, orientation.Equals(default(Quaternion)) ? Quaternion.identity : orientation);
            return Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        // ---- triggers: each fixed step, a trigger overlapping another collider (one of them with a body) ----
        static bool HasBody(Collider c) => c is CharacterController || c.attachedRigidbody != null;

        internal static void Step()
        {
            Move();
            var all = All().ToArray();
            var bounds = all.ToDictionary(c => c, c => c.bounds); // each collider's bounds and body once a step
            var bodies = new HashSet<Collider>(all.Where(HasBody));
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in all.Where(c => c.isTrigger))
                foreach (var o in all)
                    if (o != t && (bodies.Contains(t) || bodies.Contains(o)) && !Ignored(t, o) && !(o.isTrigger && now.Contains((o, t))) && bounds[t].Intersects(bounds[o]))
                        now.Add((t, o));
            foreach (var pair in touching.ToArray())
                if (!now.Contains(pair))
                {
                    touching.Remove(pair);
                    if (pair.trigger.Live && pair.other.Live) Tell(pair, "OnTriggerExit");
                }
            foreach (var pair in now)
                Tell(pair, touching.Add(pair) ? "OnTriggerEnter" : "OnTriggerStay");
        }

        // ---- bodies: each awake one moves by its velocity until it rests on a solid collider below it ----
        static void Move()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (!body.awake || body.isKinematic) continue;
                var v = body.velocity + (body.useGravity ? gravity * dt : Vector3.zero);
                v *= Mathf.Clamp01(1f - body.drag * dt);
                var own = body.GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger && c.attachedRigidbody == body).ToArray();
                var step = v * dt;
                if (own.Length > 0 && step.y < 0f)
                {
                    var b = own[0].bounds;
                    foreach (var c in own) b.Encapsulate(c.bounds);
                    // the highest solid top under the body's footprint that it reaches this step
                    float? floor = null;
                    foreach (var c in All())
                    {
                        var cb = c.bounds;
                        // a character's capsule (upright, moved by its controller) is no floor to rest on
                        if (c.isTrigger || c is CharacterController || c.transform.IsChildOf(body.transform) || own.Any(o => Ignored(o, c))) continue;
                        if (cb.max.y > b.min.y + 0.01f || cb.max.y < b.min.y + step.y) continue;
                        if (cb.max.x < b.min.x || cb.min.x > b.max.x || cb.max.z < b.min.z || cb.min.z > b.max.z) continue;
                        if (floor == null || cb.max.y > floor) floor = cb.max.y;
                    }
                    if (floor != null)
                    {
                        body.transform.position += new Vector3(step.x, floor.Value - b.min.y, step.z);
                        body.velocity = Vector3.zero;
                        body.awake = false;
                        continue;
                    }
                }
                body.transform.position += step;
                body.velocity = v;
            }
        }

        static void Tell((Collider trigger, Collider other) pair, string message)
        {
            Send(pair.trigger, pair.other, message);
            Send(pair.other, pair.trigger, message);
        }

        static void Send(Collider self, Collider other, string message)
        {
            if (!self.Live || !other.Live) return;
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            // Only active and enabled behaviours get the message; Unity also sends trigger
            // messages to disabled MonoBehaviours.
            foreach (var go in targets)
                foreach (var b in go.GetComponents<MonoBehaviour>())
                    if (b.isActiveAndEnabled) Engine.Deliver(b, message, other);
        }
    }

    public static partial class Engine
    {
        /// <summary>Sends a message with one argument (OnTriggerEnter(other), ...), logging what it throws as the frame loop does.</summary>
        internal static void Deliver(Component target, string message, object arg)
        {
            try { SendMessage(target, message, arg); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
