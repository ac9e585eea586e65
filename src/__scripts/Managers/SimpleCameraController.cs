using UnityEngine;

/// <summary>The free-flying debug camera of a level; PlayerManager finds it, inactive, in the scene.</summary>
public class SimpleCameraController : MonoBehaviour
{
}
