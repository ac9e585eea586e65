/*
 * Shows localized text for an on/off value, using keys[1] for true and keys[0] for false.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JalroRen.UI
{
    public class ToggleValueText : MonoBehaviour
    {
        [SerializeField]
        string[] keys = { "OFF_S", "ON_S" };
        TextMeshProUGUI textComponent;

        void Awake()
        {
            textComponent = GetComponent<TextMeshProUGUI>();
            // The Toggle is looked up among the children of this label's parent, which is where
            // its sibling lives.
            Toggle toggle = transform.parent.GetComponentInChildren<Toggle>();
            SetText(toggle.isOn);
        }

        public void SetText(bool value)
        {
            textComponent.text = TextManager.GetStaticText(keys[value ? 1 : 0]);
        }
    }
}
