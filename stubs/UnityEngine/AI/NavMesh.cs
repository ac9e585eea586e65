// Stand-in for Unity's navigation (UnityEngine.AI, Unity.AI.Navigation). No navigation mesh is baked here, so
// every point counts as walkable: a NavMeshAgent goes straight toward its destination each frame at its speed,
// turning toward where it goes at its angular speed.
using System.Linq;

namespace UnityEngine.AI
{
    public partial class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public partial struct OffMeshLinkData
    {
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }

    public partial struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public static partial class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Every point is on the (absent) mesh, so the nearest point is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }
    }

    public partial class NavMeshAgent : Behaviour
    {
        static NavMeshAgent() { Engine.FixedStep += () => { foreach (var a in FindObjectsOfType<NavMeshAgent>()) a.Step(Time.deltaTime); }; }

        Vector3? simulated;
        bool hasPathValue;
        Vector3 destinationValue;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float baseOffset { get; set; }
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; set; }
        /// <summary>
        /// Always false here because SetDestination completes the path at once; Unity's agent can
        /// report true for frames while a path is being computed.
        /// </summary>
        public bool pathPending => false;
        public bool hasPath => hasPathValue;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public Vector3 nextPosition { get => simulated ?? transform.position; set => simulated = value; }
        public NavMeshPath path => new NavMeshPath { corners = hasPathValue ? new[] { nextPosition, destinationValue } : new Vector3[0] };
        public Vector3 destination { get => hasPathValue ? destinationValue : nextPosition; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            destinationValue = target;
            hasPathValue = true;
            return true;
        }
        public void ResetPath() { hasPathValue = false; velocity = Vector3.zero; }
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            simulated = null;
            velocity = Vector3.zero;
            return true;
        }
        public void CompleteOffMeshLink() { }

        void Step(float dt)
        {
            if (!isActiveAndEnabled) return;
            if (updatePosition) simulated = null;
            var from = nextPosition;
            if (!hasPathValue || isStopped || dt <= 0f) { velocity = Vector3.zero; return; }
            // Moves at full speed from the first step, with no acceleration and no slowing near
            // the destination, unlike Unity's agent, which accelerates and, with autoBraking,
            // brakes before arriving.
            var to = Vector3.MoveTowards(from, destinationValue, speed * dt);
            velocity = (to - from) / dt;
            if (updatePosition) transform.position = to; else simulated = to;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}

namespace Unity.AI.Navigation
{
    public partial class NavMeshLink : UnityEngine.Behaviour
    {
        public UnityEngine.Vector3 startPoint { get; set; }
        public UnityEngine.Vector3 endPoint { get; set; } = new UnityEngine.Vector3(0f, 0f, 2.5f);
    }
}
