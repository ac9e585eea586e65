/*
 * Fills a dropdown with every gamepad layout asset found under the Resources folder "GamepadMap",
 * and writes the chosen layout's per-control descriptions into a set of labels. Awake loads the
 * assets and builds the options in list order, so a dropdown index is also an index into
 * gamepadMapDatas. ShowMap turns that index into the layout's enum. UpdateMap then looks the asset
 * up again by that enum and hands each key to SetText, which either translates the key or hides
 * the label.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GamepadMapManager : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown tMP_Dropdown = null;

    [Space()]
    [SerializeField] private List<GamepadMapData> gamepadMapDatas = new List<GamepadMapData>();

    [Space()]
    [SerializeField] private TextMeshProUGUI buttonLBText;
    [SerializeField] private TextMeshProUGUI buttonRBText;
    [SerializeField] private TextMeshProUGUI buttonLTText;
    [SerializeField] private TextMeshProUGUI buttonRTText;
    [SerializeField] private TextMeshProUGUI buttonLSText;
    [SerializeField] private TextMeshProUGUI buttonRSText;
    [SerializeField] private TextMeshProUGUI buttonViewText;
    [SerializeField] private TextMeshProUGUI buttonMenuText;
    [SerializeField] private TextMeshProUGUI buttonDPad_FullText;
    [SerializeField] private TextMeshProUGUI buttonDPad_UpText;
    [SerializeField] private TextMeshProUGUI buttonDPad_DownText;
    [SerializeField] private TextMeshProUGUI buttonDPad_LeftText;
    [SerializeField] private TextMeshProUGUI buttonDPad_RightText;
    [SerializeField] private TextMeshProUGUI buttonXText;
    [SerializeField] private TextMeshProUGUI buttonYText;
    [SerializeField] private TextMeshProUGUI buttonAText;
    [SerializeField] private TextMeshProUGUI buttonBText;

    public TMP_Dropdown GetTMP_Dropdown() { return tMP_Dropdown; }

    private void Awake()
    {
        // Loading comes before the options are built and before the listener is attached, so both
        // see the same list order.
        gamepadMapDatas = Resources.LoadAll<GamepadMapData>("GamepadMap").ToList();
        UpdateDropdown();
        tMP_Dropdown.onValueChanged.AddListener(ShowMap);
    }

    public void ShowMap()
    {
        UpdateMap(gamepadMapDatas[tMP_Dropdown.value].gamepadMap);
    }

    /// <summary>
    /// Receives the dropdown's new index from onValueChanged. The index matches this list because
    /// UpdateDropdown built one option per entry, in the same order.
    /// </summary>
    public void ShowMap(int index)
    {
        UpdateMap(gamepadMapDatas[index].gamepadMap);
    }

    private void UpdateDropdown()
    {
        List<TMP_Dropdown.OptionData> newOptions = new List<TMP_Dropdown.OptionData>();

        foreach (var data in gamepadMapDatas)
        {
            // Each option shows the translated mapName, so mapName is used as a text key rather
            // than as display text.
            newOptions.Add(new TMP_Dropdown.OptionData(TextManager.GetStaticText(data.mapName)));
        }

        tMP_Dropdown.options = newOptions;
    }

    private void UpdateMap(Enums.GamepadMap gamepadMap)
    {
        // The asset is found again by enum, so if two assets share an enum value the first in the
        // list wins. An enum with no asset leaves every label unchanged.
        GamepadMapData gamepadMapData = GetMap(gamepadMap);
        if (gamepadMapData == null) return;
        SetText(buttonLBText, gamepadMapData.buttonLB);
        SetText(buttonRBText, gamepadMapData.buttonRB);
        SetText(buttonLTText, gamepadMapData.buttonLT);
        SetText(buttonRTText, gamepadMapData.buttonRT);
        SetText(buttonLSText, gamepadMapData.buttonLS);
        SetText(buttonRSText, gamepadMapData.buttonRS);
        SetText(buttonViewText, gamepadMapData.buttonView);
        SetText(buttonMenuText, gamepadMapData.buttonMenu);
        SetText(buttonDPad_FullText, gamepadMapData.buttonDPad_Full);
        SetText(buttonDPad_UpText, gamepadMapData.buttonDPad_Up);
        SetText(buttonDPad_DownText, gamepadMapData.buttonDPad_Down);
        SetText(buttonDPad_LeftText, gamepadMapData.buttonDPad_Left);
        SetText(buttonDPad_RightText, gamepadMapData.buttonDPad_Right);
        SetText(buttonXText, gamepadMapData.buttonX);
        SetText(buttonYText, gamepadMapData.buttonY);
        SetText(buttonAText, gamepadMapData.buttonA);
        SetText(buttonBText, gamepadMapData.buttonB);
    }

    private GamepadMapData GetMap(Enums.GamepadMap gamepadMap)
    {
        foreach (var data in gamepadMapDatas)
        {
            if (data.gamepadMap == gamepadMap)
            {
                return data;
            }
        }
        return null;
    }

    private GamepadMapData GetMap(string mapName)
    {
        foreach (var data in gamepadMapDatas)
        {
            if (data.mapName == mapName)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Turns a text key into a visible label or hides it. An empty key, a lookup that throws (which
    /// is logged) or an empty translation all deactivate the label's GameObject; otherwise the
    /// label is activated and shows the text. For example, key "" skips the lookup, text stays ""
    /// and the label is hidden.
    /// </summary>
    private void SetText(TextMeshProUGUI textMesh, string key)
    {
        string text = "";

        if (key != "")
        {
            try
            {
                text = TextManager.GetStaticText(key);
            }
            catch
            {
                Debug.Log("GamepadMapManager: cant find text key - " + key);
            }
        }
        if (text == "")
        {
            textMesh.gameObject.SetActive(false);
            return;
        }

        textMesh.gameObject.SetActive(true);
        textMesh.text = text;
    }
}
