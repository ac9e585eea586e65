/*
 * One slice of a Ring. It stores an action, an optional condition and its owning ring, and shows a
 * label and an icon. It switches between a highlighted look (showScale, highlight and text on,
 * full icon alpha) and a dimmed one. The owner calls Init, SetFillAmount and SetLocalRotation
 * during layout, then Show, Hide or SetActive as the pointer moves.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
	public class RingElement : Fade
	{
		[SerializeField] private Image image;
		[SerializeField] private Image highlight;

		[SerializeField] private Transform iconContainerTransform;

		[SerializeField] private Image icon;

		[SerializeField] private TextMeshProUGUI text;

		[SerializeField] private float hideScale = 1f;
		[SerializeField] private float showScale = 1.25f;

		[SerializeField, Range(0f, 1f)] private float iconHideAlpha = 0.5f;
		[SerializeField, Range(0f, 1f)] private float iconShowAlpha = 1f;
		

		private Delegates.RingAction action;
		private Delegates.RingCondition condition;
		private Ring owner;
		
		#region Activity

		public void SetActive(bool active)
		{
			// It only transitions when the requested state differs from GetInteractable, so
			// repeated calls with the same value do nothing.
			if (GetInteractable() != active)
			{
				if (active)
				{
					ShowInstant();
				}
				else
				{
					HideInstant();
				}
			}
		}

		public override void ShowInstant(Action callback = null)
		{
			base.ShowInstant(callback);
			rectTransform.localScale = new Vector3(showScale, showScale, showScale);
			highlight.enabled = true;
			text.enabled = true;
			ToggleIcon(true);
		}

		public override void HideInstant(Action callback = null)
		{
			base.HideInstant(callback);
			rectTransform.localScale = new Vector3(hideScale, hideScale, hideScale);
			highlight.enabled = false;
			text.enabled = false;
			ToggleIcon(false);
		}

		public override void Show(Action callback = null)
		{
			base.Show(callback);
			if (rectTransform.localScale.x != showScale)
			{
				rectTransform.localScale = new Vector3(showScale, showScale, showScale);
			}

			highlight.enabled = true;
			text.enabled = true;
			ToggleIcon(true);
		}

		public override void Hide(Action callback = null)
		{
			base.Hide(callback);
			if (rectTransform.localScale.x != hideScale)
			{
				rectTransform.localScale = new Vector3(hideScale, hideScale, hideScale);
			}

			highlight.enabled = false;
			text.enabled = false;
			ToggleIcon(false);
		}

		private void ToggleIcon(bool state)
		{
			// Only the alpha changes; the icon's colour is kept.
			icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, state ? iconShowAlpha : iconHideAlpha);
		}

		public void SetCondition(Delegates.RingCondition ringCondition)
		{
			condition = ringCondition;
		}

		public bool CheckCondition()
		{
			// No condition means the slice is always selectable.
			return condition == null || condition();
		}

		#endregion

		public void Init(Delegates.RingAction action, string text, Sprite icon, Ring owner)
		{
			base.Init();
			this.action = action;
			this.text.text = text;
			this.icon.sprite = icon;
			this.owner = owner;
		}

		public void SetFillAmount(float fill)
		{
			image.fillAmount = fill;
			highlight.fillAmount = fill;
		}

		public void SetLocalRotation(float rotation, float iconContainerRotation)
		{
			transform.localRotation = Quaternion.Euler(0f, 0f, rotation);
			// Example from Ring.InitElements with four slices and i = 1: the slice turns -90, the
			// icon container -45, the icon +135 and the text +90. The icon and text values
			// therefore cancel the slice's own rotation.
			iconContainerTransform.localRotation =
				Quaternion.Euler(0f, 0f, -iconContainerRotation);
			icon.transform.localRotation =
				Quaternion.Euler(0f, 0f, -rotation + iconContainerRotation);
			text.transform.localRotation = Quaternion.Euler(0f, 0f, -rotation);
		}

		public void Invoke()
		{
			// The owning ring is passed to the action, which is how Ring.Back receives the ring to
			// close.
			action?.Invoke(owner);
		}
	}
}
