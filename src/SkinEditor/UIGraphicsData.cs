/*
 * An asset of lookup tables that pairs sprites with ring icon types and inventory items, and
 * cursor textures with cursor image types. The properties can only be set through serialization.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UIGraphicsData", menuName = "ScriptableObjects/UIGraphicsData")]
public class UIGraphicsData : ScriptableObject
{
    /// <summary>
    /// These are plain arrays, and nothing here enforces exactly one entry per type.
    /// </summary>
    [field: SerializeField] public RingIcon[] RingIcons { get; private set; }
    [field: SerializeField] public InventoryIcon[] InventoryIcons { get; private set; }
    [field: SerializeField] public CursorIcon[] CursorIcons { get; private set; }

    [System.Serializable]
    public struct RingIcon
    {
        public Sprite sprite;
        public Enums.RingIconType type;
    }

    [System.Serializable]
    public struct InventoryIcon
    {
        public Sprite sprite;
        public Enums.InventoryItem type;
    }

    [System.Serializable]
    public struct CursorIcon
    {
        public Texture2D icon;
        public Enums.CursorImage type;
    }
}
