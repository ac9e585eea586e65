using UnityEngine;

/// <summary>
/// Placed under a path point: the tangent a rounded virtual point connection uses at that point.
/// </summary>
public class VirtualPointPredefiniedTangent : MonoBehaviour
{
}
