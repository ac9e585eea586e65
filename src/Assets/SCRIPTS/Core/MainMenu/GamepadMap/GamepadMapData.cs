/*
 * Holds one gamepad layout as an asset. It stores an enum that identifies the layout, a text key
 * for its display name, and one text key per control, which GamepadMapManager translates into
 * labels or hides when the key is empty.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GamepadMapData", menuName = "ScriptableObjects/Gamepad Map Data")]
public class GamepadMapData : ScriptableObject
{
    public Enums.GamepadMap gamepadMap;
    public string mapName;

    [Header("Descriptions: ")]
    public string buttonLB;
    public string buttonRB;
    public string buttonLT;
    public string buttonRT;
    public string buttonLS;
    public string buttonRS;
    public string buttonView;
    public string buttonMenu;
    public string buttonDPad_Full;
    public string buttonDPad_Up;
    public string buttonDPad_Down;
    public string buttonDPad_Left;
    public string buttonDPad_Right;
    public string buttonX;
    public string buttonY;
    public string buttonA;
    public string buttonB;
}
