/*
 * Every frame, copies the target's world position and rotation onto this object so that it moves
 * rigidly with the target.
 */
using UnityEngine;

namespace JalroRen.Luggage
{

    public class FollowPosition : MonoBehaviour
    {
        public Transform target
        {
            get;
            set;
        }

        void Update()
        {
            transform.position = target.position;
            transform.rotation = target.rotation;
        }
    }
}
