using UnityEngine;

namespace JalroRen.Ropes
{
    /// <summary>
    /// The head of a rope hanging from a vehicle (fuel pistol, grounding clamp, GPU plug): it rests on the vehicle,
    /// the player picks it up, drops it, attaches it to a point of a plane, or puts it back.
    /// </summary>
    public class RopeBase : MonoBehaviour
    {
        [SerializeField] private Transform headStartPoint;
        [SerializeField] private float maxRopeLength = 15f;

        private Transform restParent;
        private Vector3 restLocalPosition;
        private Quaternion restLocalRotation;

        private bool pickAble = true;
        private bool atRest = true;
        private bool connected;

        protected virtual void Awake()
        {
            restParent = transform.parent;
            restLocalPosition = transform.localPosition;
            restLocalRotation = transform.localRotation;
        }

        public bool GetPickAble() => pickAble;
        public bool IsAtRest() => atRest;
        public bool GetConnected() => connected;
        public void SetConnected(bool value) => connected = value;
        public float GetMaxRopeLength() => maxRopeLength;
        public Transform GetHeadStartPoint() => headStartPoint != null ? headStartPoint : restParent;

        /// <summary>Held at the snap point (the hand); with reset it sits exactly on it, else it keeps where it is.</summary>
        public void PickUp(Transform snapPoint, bool reset)
        {
            pickAble = false;
            atRest = false;
            connected = false;
            transform.SetParent(snapPoint, !reset);
            if (reset)
            {
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>Left lying where it is.</summary>
        public void Drop()
        {
            transform.SetParent(null, true);
            pickAble = true;
        }

        /// <summary>Back in its place on the vehicle.</summary>
        public void PutBack()
        {
            transform.SetParent(restParent, false);
            transform.localPosition = restLocalPosition;
            transform.localRotation = restLocalRotation;
            pickAble = true;
            atRest = true;
            connected = false;
        }

        /// <summary>Hung on a point (a plane's fuel inlet, grounding point, GPU socket) until picked up again.</summary>
        public void AttachRopeToSpacePoint(Transform point, bool generateCollision = false)
        {
            transform.SetParent(point, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            pickAble = true;
        }
    }
}
