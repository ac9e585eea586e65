/*
 * On Awake, replaces the TMP_Dropdown's options with the text TextManager returns for each key in
 * options, keeping their order so option indices match.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace JalroRen.UI
{
  public class CustomDropdown : MonoBehaviour
  {
    [SerializeField]
    string[] options;

    void Awake()
    {
      List<string> list = new List<string>();
      TMP_Dropdown dropdown = GetComponent<TMP_Dropdown>();
      dropdown.options.Clear();

      for (int i = 0; i < options.Length; i++)
      {
        list.Add(TextManager.GetStaticText(options[i]));
      }

      dropdown.AddOptions(list);
    }
  }
}
