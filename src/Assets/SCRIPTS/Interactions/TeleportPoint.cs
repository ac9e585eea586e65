using JalroRen.Conditions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Enums;

/// <summary>
/// Map icon for a vehicle teleport spot, coloured by its state.
/// </summary>
public class TeleportPoint : MonoBehaviour
{
    [SerializeField] private TextMeshPro iconRenderer;
    [SerializeField] private VehicleTeleportState state;
    [SerializeField] private TeleportPointName pointName;
    [SerializeField] private Condition_SphereCast teleportPointCast;

    [Space]
    [SerializeField] private Material billboardMaterial;
    [SerializeField] private Material flatMaterial;

    [Header("Settings: ")]
    [SerializeField] private Color enabledColor = Color.white;
    [SerializeField] private Color selectedColor = Color.yellow;
    [SerializeField] private Color disabledColor = Color.red;
    [SerializeField] private Vector3 billboardRoation = new Vector3(90, 0, 0);

    private string normalIconTag;
    private const string occupiedIconTag = "Icon_map_cursor"; //<sprite name=Icon_map_cursor>



    /// <summary>
    /// The position comes from the sphere-cast object, not from this transform.
    /// </summary>
    public Vector3 GetTeleportPointPosition() => teleportPointCast.transform.position;
    public bool CheckAvailable() => teleportPointCast.Check();
    public string GetName() => TextManager.GetStaticText(pointName.ToString());
    public VehicleTeleportState GetState() => state;

    private void Start()
    {
        TeleportManager.instance.AddMapViewIcon(this);
    }


    /// <summary>
    /// Initialize must run before ToggleOccupiedIcon, because the icon text restored on toggle-off
    /// is saved here. It also applies the serialized state colour, which SetState would skip.
    /// </summary>
    public void Initialize()
    {
        if (iconRenderer == null)
            iconRenderer = transform.GetComponent<TextMeshPro>();

        iconRenderer.tintAllSprites = true; //This makes all sprite's graphics in a TextMeshPro Object to be tinted. This is useful for changing the color of a TMP Sprite asset from a single component.

        //The important part is changing the text sprite saved from the start (SetVariant(state) has to be inside this function) cuz when I'm changing it occupy sprite
        //it replace with new again so I can restore old icon。
        normalIconTag = iconRenderer.text;

        SetVariant(state);
    }
    public void SetState(VehicleTeleportState state)
    {
        // An unchanged state returns early, so the colour is reapplied only on a change.
        if (state == this.state)
            return;

        this.state = state;
        SetVariant(state);
    }


    public void ToggleOccupiedIcon(bool state)
    {
        if (state)
        {
            // Swaps the material and rotation of sub-mesh 1. The off branch restores the billboard
            // material and identity rotation.
            iconRenderer.text = "<sprite name=Icon_map_cursor>";
            iconRenderer.GetSubmeshObject(1).renderer.sharedMaterial = flatMaterial;
            iconRenderer.GetSubmeshObject(1).transform.localRotation = Quaternion.Euler(billboardRoation);
            return;
        }

        iconRenderer.text = normalIconTag;
        iconRenderer.GetSubmeshObject(1).renderer.sharedMaterial = billboardMaterial;
        iconRenderer.GetSubmeshObject(1).transform.localRotation = Quaternion.identity;
    }
    private void SetVariant(VehicleTeleportState state)
    {
        // States not listed here leave the colour unchanged.
        switch (state)
        {
            case VehicleTeleportState.Selected:
                iconRenderer.color = selectedColor;
                break;

            case VehicleTeleportState.Enable:
                iconRenderer.color = enabledColor;
                break;

            case VehicleTeleportState.Disable:
                iconRenderer.color = disabledColor;
                break;
        }
    }
}
