/*
 * Each LateUpdate, snaps this object to another transform's world position and rotation.
 */
using UnityEngine;

public class FollowPosition : MonoBehaviour
{
    [SerializeField] private Transform followPoint;

    void LateUpdate()
    {
        transform.position = followPoint.position;
        transform.rotation = followPoint.rotation;
    }
}
