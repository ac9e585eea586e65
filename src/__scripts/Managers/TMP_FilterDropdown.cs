/*
 * Holds a dropdown's option labels and one on/off flag per option. AddOptions resizes the flags to
 * the option count, keeping earlier flags and setting new ones false; SetValue replaces them with
 * a copy and, if asked, passes that copy to onValueChanged listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>A dropdown whose options are switched on and off one by one (the map view's filters).</summary>
public class TMP_FilterDropdown : MonoBehaviour
{
    public class OptionData
    {
        public string text;

        public OptionData(string text)
        {
            this.text = text;
        }
    }

    public UnityEvent<bool[]> onValueChanged = new UnityEvent<bool[]>();

    private readonly List<OptionData> options = new List<OptionData>();

    private bool[] values = new bool[0];

    public void ClearOptions()
    {
        options.Clear();
        values = new bool[0];
    }

    public void AddOptions(List<OptionData> optionDatas)
    {
        options.AddRange(optionDatas);
        System.Array.Resize(ref values, options.Count);
    }

    public void SetValue(bool[] newValues, bool sendCallback)
    {
        values = (bool[])newValues.Clone();
        if (sendCallback)
            onValueChanged.Invoke(values);
    }

}
