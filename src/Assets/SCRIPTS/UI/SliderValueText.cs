/*
 * Shows a localized label for a slider's current step. The slider value is truncated to int and
 * used as an index into keys.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
	public class SliderValueText : MonoBehaviour
	{
		private TextMeshProUGUI textComponent;
		
		[SerializeField] private string[] keys;

		private void Awake()
		{
			textComponent = GetComponent<TextMeshProUGUI>();
			SetText(transform.parent.GetComponentInChildren<Slider>().value);
		}

		public void SetText(float value)
		{
			textComponent.text = TextManager.GetStaticText(keys[(int) value]);
		}
	}
}
