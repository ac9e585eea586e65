/*
 * Builds a collapsible card with a header and a list of task rows. InitializeTasks fills the
 * header, spawns one row per task string under tasksParent and hooks the button. ToggleExpand then
 * shows or hides the rows and resizes both this card and its parent. InitializeTasks must run
 * before the first toggle, because it caches the RectTransform and the base height.
 */
using System.Collections.Generic;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalroRen.UI
{
	[RequireComponent(typeof(Button))]
	public class OperationOverview : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI header;
		[SerializeField] private Transform tasksParent;
		[SerializeField] private Button expandButton;
		[SerializeField] private GameObject expandedGraphic;
		[SerializeField] private GameObject collapsedGraphic;

		private RectTransform rect;

		private float baseHeight = 30f;
		private int tasksCount;

		private bool expanded = false;

		public void InitializeTasks(string planeCode, List<string> tasks)
		{
			rect = GetComponent<RectTransform>();
			// The height the card has at setup time becomes its collapsed height.
			baseHeight = rect.sizeDelta.y;
			header.text = planeCode;
			tasksCount = tasks.Count;
			
			foreach (var task in tasks)
			{
				EntityManager.GetInstance().CreateObject(Enums.Prefab.ExpandableTask, tasksParent).GetComponent<TextSetter>().SetText(task);
			}

			expandButton.onClick.AddListener(ToggleExpand);

			// Rows start hidden, which matches expanded being false.
			tasksParent.gameObject.SetActive(false);
		}

		private void ToggleExpand()
		{
			expanded = !expanded;
			tasksParent.gameObject.SetActive(expanded);
			expandedGraphic.SetActive(expanded);
			collapsedGraphic.SetActive(!expanded);

			float expandedHeightOffset = 1f;
			if (tasksParent.childCount > 0)
			{
				expandedHeightOffset = tasksParent.GetChild(0).GetComponent<RectTransform>().sizeDelta.y;
			}
			
			// For example, a base of 30 with three tasks whose first row is 20 high gives 30 + 3 *
			// 20 = 90. With no rows, the step falls back to 1.
			float height = baseHeight + tasksCount * expandedHeightOffset;

			if (expanded)
			{
				rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);

				RectTransform parentRect = transform.parent.GetComponent<RectTransform>();
				// The parent grows by the full expanded height here, and the collapse branch
				// subtracts the same computed value.
				parentRect.sizeDelta =
					new Vector2(parentRect.sizeDelta.x, parentRect.sizeDelta.y + height);
			}
			else
			{
				rect.sizeDelta = new Vector2(rect.sizeDelta.x, baseHeight);

				RectTransform parentRect = transform.parent.GetComponent<RectTransform>();
				parentRect.sizeDelta =
					new Vector2(parentRect.sizeDelta.x, parentRect.sizeDelta.y - height);
			}
		}
	}
}
