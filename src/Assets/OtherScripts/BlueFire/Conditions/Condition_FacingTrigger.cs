/*
 * True when this object's forward, or the override's, points within 90 degrees against the main
 * camera's view direction; invert compares with the camera's forward instead.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_FacingTrigger : Condition
    {
        public bool invert;

        [Header("Optional: ")]
        public Transform overrideTransform;

        public override bool Check()
        {
            return (Mathf.Abs(Vector3.Angle((overrideTransform != null) ? overrideTransform.forward : transform.forward, invert ? Camera.main.transform.forward : -Camera.main.transform.forward)) < 90);
        }
    }
}
