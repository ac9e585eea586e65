/*
 * On Awake, replaces each dropdown option's text with the localized text found by using that text
 * as the key.
 */
using UnityEngine;
using TMPro;

public class DropdownOptions : MonoBehaviour
{
    private void Awake()
    {
        TMP_Dropdown dropdown = GetComponent<TMP_Dropdown>();

        for(int i = 0; i < dropdown.options.Count; i++)
        {
            dropdown.options[i].text = TextManager.GetStaticText(dropdown.options[i].text);
        }
    }
}
