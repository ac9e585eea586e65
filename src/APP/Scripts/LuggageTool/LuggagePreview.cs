/*
 * Holds one editor-set luggage spawn slot, made of a transform, a luggage type and a gizmo color.
 * It draws the slot in the Scene view as a translucent box the size of a given collider. The box
 * uses gizmosColor when setColorManually is set, and a default color for the luggage type
 * otherwise.
 */
using System;
using UnityEngine;
using static Enums;

[Serializable]
public class LuggagePreview
{
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private LuggageType luggageType;
    [SerializeField] private Color gizmosColor = new Color(1f, 1f, 0f, 0.5f);
    [SerializeField] private bool setColorManually;

    
    public LuggagePreview(Transform spawnPoint)
    {
        this.spawnPoint = spawnPoint;
        this.luggageType = LuggageType.Suitcase;
    }

    
    /// <summary>
    /// Suitcase slots default to half-transparent yellow and Bag slots to half-transparent red; any
    /// other type falls back to the suitcase color.
    /// </summary>
    private static Color SuitcaseSlotDefaultColor = new Color(1f, 1f, 0f, 0.5f);
    private static Color BagSlotDefaultColor = new Color(1f, 0f, 0f, 0.5f);

    
    public void OnDrawGizmos(BoxCollider collider)
    {
        if (spawnPoint == null)
        {
            return;
        }

        Gizmos.color = setColorManually ? gizmosColor : GetGizmosColor();
        
        // Drawing in the spawn point's local space makes the cube follow its position, rotation
        // and scale, so the cube is centered at the origin.
        Gizmos.matrix = spawnPoint.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, collider.size);
    }

    public Transform GetSpawnPoint()
    {
        return spawnPoint;
    }

    public LuggageType GetLuggageType()
    {
        return luggageType;
    }

    public Quaternion GetRotation()
    {
        return spawnPoint.rotation;
    }
    
    
    private Color GetGizmosColor()
    {
        switch (luggageType)
        {
            case LuggageType.Bag:
                return BagSlotDefaultColor;
            case LuggageType.Suitcase:
                return SuitcaseSlotDefaultColor;
            default:
                return SuitcaseSlotDefaultColor;
        }
    }
}
