using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace JalroRen.Player
{
    /// <summary>The avatar sitting in a vehicle: its hands follow the steering wheel's IK targets.</summary>
    public class Driver : MonoBehaviour
    {
        [SerializeField] private ChainIKConstraint leftHandIK;
        [SerializeField] private ChainIKConstraint rightHandIK;
        [SerializeField] private Rig ikRig;

        public void Initialize(Transform leftHandTarget, Transform rightHandTarget)
        {
            if (leftHandIK != null)
                leftHandIK.data.target = leftHandTarget;
            if (rightHandIK != null)
                rightHandIK.data.target = rightHandTarget;
            ToggleIKRig(true);
        }

        /// <summary>A passenger keeps its hands to itself: the rig is weighted out.</summary>
        public void ToggleIKRig(bool state)
        {
            if (ikRig != null)
                ikRig.weight = state ? 1f : 0f;
        }
    }
}
