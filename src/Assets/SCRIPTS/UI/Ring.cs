/*
 * Radial selection menu. Pieces are added with AddRingPiece, and InitElements appends a Back piece
 * and lays every piece out as an equal slice. Look turns a pivot from a stick direction, and
 * CheckElement highlights the slice under the pivot. Select runs that slice's action when its
 * condition passes. SetPrevRing chains rings so that Back returns to the earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.UI
{
	public class Ring : Fade
	{
		[SerializeField] private Transform pivot;
		[SerializeField] private Transform ringPiecesParent;

		[SerializeField]
		private float rotationSpeed = 500f;

		[SerializeField]
		private int minRotationAngle = 20;

		private List<RingElement> ringElements;

		private Ring prevRing;

		private RingElement activeElement;

		private Delegates.RingCondition condition;

		private System.Action destroyAction;

		public void SetDestroyAction(System.Action action)
		{
			destroyAction = action;
		}

		public void SetPrevRing(Ring ring)
		{
			prevRing = ring;
			// This copies the previous ring's pointer direction. InitElements must already have
			// run, because CheckElement indexes ringElements.
			SetPivotPos(prevRing.GetPivotTrans());
		}

		public void SetPivotPos(Transform trans)
		{
			pivot.rotation = trans.rotation;
			CheckElement();
		}

		public void SetCondition(Delegates.RingCondition ringCondition)
		{
			condition = ringCondition;
		}

		private void OnDestroy()
		{
			destroyAction?.Invoke();
		}

		public bool CheckCondition()
		{
			// A ring with no condition always passes.
			return condition == null || condition();
		}

		public void CheckElementCondition()
		{
			activeElement.SetActive(activeElement.CheckCondition());
		}

		public Transform GetPivotTrans()
		{
			return pivot.transform;
		}

		public override void Init()
		{
			base.Init();
			ringElements = new List<RingElement>();
		}

		public void AddRingPiece(Delegates.RingAction action, string text, Enums.RingIconType ringIcon, Delegates.RingCondition ringCondition = null)
		{
			//Create a ring piece
			RingElement element = Instantiate(EntityManager.GetInstance().GetPrefab(Enums.Prefab.UIRingPiece),
				ringPiecesParent).GetComponent<RingElement>();
			
			Sprite icon = UIManager.Instance.GetRingSprite(ringIcon);

			element.Init(action, text, icon, this);
			element.SetActive(false);
			if (ringCondition != null)
			{
				element.SetCondition(ringCondition);
			}

			ringElements.Add(element);
		}

		public void AddRingPiece(RingPiece ringPiece)
		{
			AddRingPiece(ringPiece.Action, ringPiece.Text, ringPiece.Icon, ringPiece.Condition);
		}

		//Call method after all pieces have been added
		public void InitElements()
		{
			// Back is added here, so it is always the last slice. For example, four pieces plus
			// Back give five 72-degree slices, each with fill 0.2, slice i rotated by -72 * i and
			// an icon offset of 36.
			AddRingPiece(new Delegates.RingAction(Back), TextManager.GetStaticText("INPUT_BACK"), Enums.RingIconType.Back);
			var angle = 360f / ringElements.Count;
			for (int i = 0; i < ringElements.Count; i++)
			{
				ringElements[i].SetFillAmount(1f / ringElements.Count);
				ringElements[i].transform.localPosition = Vector3.zero;
				ringElements[i].SetLocalRotation(-(i * angle), angle / 2);
			}
		}

		public void ShowRing(Action action = null, bool instant = false)
		{
			CheckElement();

			if (instant)
			{
				ShowInstant(action);
			}
			else
			{
				Show(action);
			}
		}

		private void TurnOff(Ring ring)
		{
			UIManager.Instance.DestroyRing(false);
		}

		public void Back(Ring ring)
		{
			if (prevRing != null)
			{
				// This ring hides instantly and is destroyed in the hide callback. The previous
				// ring becomes the spawned ring and takes this pivot's rotation.
				ring.HideInstant(DestroyRing);
				UIManager.Instance.SetSpawnedRing(prevRing);
				prevRing.SetPivotPos(pivot.transform);
				prevRing.ShowRing(null, true);
			}
			else
			{
				TurnOff(ring);
			}
		}

		public void Select()
		{
			if (activeElement.CheckCondition())
			{
				activeElement.Invoke();
				activeElement.Hide();
			}
		}

		private void ActivateElement(RingElement element)
		{
			activeElement?.Hide();

			activeElement = element;
			if (activeElement.CheckCondition())
			{
				activeElement.Show();
			}
		}

		private void DestroyRing()
		{
			Destroy(gameObject);
		}

		public void Look(Vector2 vec)
		{
			// Maps the direction to a pivot angle: up gives 0, left 90, down 180, and right gives
			// -90, normalised to 270.
			var rotationAngle = Vector2.Dot(Vector2.left, vec.normalized) >= 0f
				? NormalizeAngle((Vector2.Dot(Vector2.down, vec.normalized) + 1f) * 90f)
				: NormalizeAngle((Vector2.Dot(Vector2.down, vec.normalized) + 1f) * -90f);
            
			// A difference below minRotationAngle leaves the pivot still. Otherwise it turns by at
			// most deltaTime * rotationSpeed degrees per call.
			if (Mathf.Abs(Mathf.Abs(rotationAngle) - Mathf.Abs(pivot.localEulerAngles.z)) > minRotationAngle)
			{
				pivot.localRotation = Quaternion.RotateTowards(pivot.localRotation,
					Quaternion.Euler(0f, 0f, rotationAngle), Time.deltaTime * rotationSpeed);
			}

			CheckElement();
		}

		private void CheckElement()
		{
			var currentRingElement =
				ringElements[(int)(NormalizeAngle(-pivot.localEulerAngles.z) / (360f / ringElements.Count))];
			if (currentRingElement != activeElement)
			{
				ActivateElement(currentRingElement);
			}
		}

		private float NormalizeAngle(float a)
		{
			return (a + 360) % 360;
		}
	}
}
