using UnityEngine;

namespace JalroRen.Ropes
{
    /// <summary>
    /// The head of a cable (fuel hose, grounding cable, GPU cable) hanging from its container. It rests at its start
    /// point, is carried at a snap point of the player who picked it up, lies where it is dropped, and is connected
    /// when attached to a point on a plane.
    /// </summary>
    public class RopeBase : MonoBehaviour
    {
        [SerializeField] private Transform headStartPoint;
        [SerializeField] private float maxRopeLength = 15f;

        private bool isConnected;
        private bool isCarried;

        private void Awake()
        {
            if (headStartPoint == null)
            {
                headStartPoint = new GameObject(name + "_StartPoint").transform;
                headStartPoint.SetParent(transform.parent, false);
                headStartPoint.SetPositionAndRotation(transform.position, transform.rotation);
            }
        }

        public Transform GetHeadStartPoint() => headStartPoint;

        public float GetMaxRopeLength() => maxRopeLength;

        public bool GetConnected() => isConnected;

        public void SetConnected(bool connected)
        {
            isConnected = connected;
        }

        public bool GetPickAble() => !isCarried;

        public bool IsAtRest() => !isCarried && !isConnected && transform.parent == headStartPoint.parent &&
                                  Vector3.Distance(transform.position, headStartPoint.position) < 0.01f;

        public void PickUp(Transform snapPoint, bool reset)
        {
            isCarried = true;
            transform.SetParent(snapPoint, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        public void Drop()
        {
            isCarried = false;
            transform.SetParent(headStartPoint.parent, true);
        }

        public void PutBack()
        {
            isCarried = false;
            isConnected = false;
            transform.SetParent(headStartPoint.parent, false);
            transform.SetPositionAndRotation(headStartPoint.position, headStartPoint.rotation);
        }

        public void AttachRopeToSpacePoint(Transform point, bool generateCollision = false)
        {
            isCarried = false;
            transform.SetParent(point, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }
}
