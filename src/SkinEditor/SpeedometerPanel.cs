/*
 * Shows a speed converted through MetricsSystem, cut to an integer and followed by the unit
 * suffix. Updates are skipped while the panel is closed.
 */
using JalroRen.UI;
using TMPro;
using UnityEngine;

public class SpeedometerPanel : UIPanel
{
	[SerializeField] private TextMeshProUGUI speedText;

	private float speedValue;

	public void SetSpeedValue(float value)
	{
		if (!IsOpen)
			return;

		speedValue = MetricsSystem.ConvertSpeed(value);
		speedText.text = ((int)(speedValue)).ToString() + " " + MetricsSystem.SpeedShortcut;
	}
}
