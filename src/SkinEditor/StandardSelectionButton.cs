/*
 * A SelectableButton whose selection hook does nothing. SetActive recolours the image with the
 * enabled or disabled colour and stores the flag in isActive.
 */
using JalroRen.SelectableButton;
using UnityEngine;
using UnityEngine.UI;

public class StandardSelectionButton : JalroRen.SelectableButton.SelectableButton
{
	[SerializeField] private Image imageReference;
	[SerializeField] private Color enabledColor;
	[SerializeField] private Color disabledColor;

	public override void OnSelection()
	{

	}

	public void SetActive(bool value)
	{
		imageReference.color = value ? enabledColor : disabledColor;
		isActive = value;
	}
}
