/*
 * An empty component that adds no data or behaviour of its own.
 */
using JalroRen.PathsTool;
using UnityEngine;


public class PointTangent : MonoBehaviour
{
}
