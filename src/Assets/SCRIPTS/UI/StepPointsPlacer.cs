/*
 * Spreads the child markers evenly along a slider's width when Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
	public class StepPointsPlacer : MonoBehaviour
	{
		[SerializeField] private RectTransform sliderSize;
		[SerializeField] private float boundsOffset;

		private RectTransform[] markers;

		private void Awake()
		{
			markers = GetComponentsInChildren<RectTransform>();
			SetPositions();
		}

		private void SetPositions()
		{
			var markerWidth = markers[0].sizeDelta.x;
			var minX = boundsOffset;
			var maxX = sliderSize.sizeDelta.x - boundsOffset - markerWidth;

			// GetComponentsInChildren puts this object's own RectTransform at index 0, so the loop
			// starts at 1. With four markers, t runs 0, 1/3, 2/3, 1.
			for (var i = 1; i < markers.Length; i++)
			{
				var xPos = Mathf.Lerp(minX, maxX, (i-1) / (float) (markers.Length - 2));
				markers[i].anchoredPosition = new Vector2(xPos, 0);
			}
		}
	}
}
