/*
 * Fills the attached TMP_Dropdown on Awake with one option per screen resolution at least
 * GraphicsSettings.MinValidResolutionWidth wide, labelled as width, height and refresh rate.
 */
using JalroRen.Graphics.Common;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ResolutionDropdown : MonoBehaviour
{
    private void Awake()
    {
        TMP_Dropdown dropdown = GetComponent<TMP_Dropdown>();
        dropdown.options = new List<TMP_Dropdown.OptionData>();

        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            if(Screen.resolutions[i].width >= GraphicsSettings.MinValidResolutionWidth)
                dropdown.options.Add(new TMP_Dropdown.OptionData(Screen.resolutions[i].width.ToString() + "x" + Screen.resolutions[i].height.ToString() + " " + Screen.resolutions[i].refreshRate.ToString() + "Hz"));
        }

        // The options end up in reverse order to Screen.resolutions, with narrow modes skipped.
        dropdown.options.Reverse();
    }
}
