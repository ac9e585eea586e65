using UnityEngine;

/// <summary>The place of a level where a stuck player is taken back to.</summary>
public class PlayerSafeRoom : MonoBehaviour
{
    public Vector3 GetPosition()
    {
        return transform.position;
    }
}
