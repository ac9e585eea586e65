/*
 * Fades a CanvasGroup between hideAlpha and showAlpha, optionally destroying an object once it is
 * hidden. References are fetched by Init, which Start calls only when initializeOnAwake is set, so
 * other users must call Init before Show, Hide or the alpha and raycast setters. Show and Hide
 * switch interactivity and raycast blocking at once and then animate alpha in a coroutine. Each
 * starts by stopping running coroutines, so a newer request always replaces one still in progress.
 * The Instant variants apply the end state in the same frame.
 */
using System.Collections;
using UnityEngine;
using System;

namespace JalroRen.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Fade : MonoBehaviour
    {
        [SerializeField] private float interpolationTime = 1.0f;

        /// <summary>
        /// Stays null until Init or GetReferences runs.
        /// </summary>
        protected CanvasGroup canvasGroup;
        protected RectTransform rectTransform;

        [Header("Fade")]
        [Tooltip("Destroy object after lowering its alpha to 0")]
        [SerializeField] protected bool destroyOnFadeOut;

        [Range(0f, 1f)]
        [SerializeField] private float hideAlpha = 0;

        [Range(0f, 1f)]
        [SerializeField] private float showAlpha = 1;

        [SerializeField] protected GameObject objectToDestroy = null;
        [SerializeField] private bool initializeOnAwake = false;

        /// <summary>
        /// Tracks the last requested state, not the current alpha, so it flips as soon as a fade
        /// starts.
        /// </summary>
        protected bool isHidden = false;

        public CanvasGroup GetCanvasGroup()
        {
            return canvasGroup;
        }

        public void SetInteractable(bool interactable)
        {
            canvasGroup.interactable = interactable;
        }

        public bool GetInteractable()
        {
            return canvasGroup.interactable;
        }

        public void SetBlocksRaycast(bool block)
        {
            canvasGroup.blocksRaycasts = block;
        }

        public bool IsHidden()
        {
            return isHidden;
        }

        public virtual void Init()
        {
            if (canvasGroup == null)
            {
                GetReferences();
            }
        }

        protected virtual void Start()
        {
            // Defaults the destroy target to this object, so destroyOnFadeOut removes the faded
            // object itself unless another is assigned.
            if (!objectToDestroy)
            {
                objectToDestroy = gameObject;
            }

            // Despite its name, this flag is read in Start, not Awake.
            if (initializeOnAwake)
            {
                Init();
            }
        }

        protected void GetReferences()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = GetComponent<RectTransform>();
        }

        public void SetAlpha(float alpha)
        {
            canvasGroup.alpha = alpha;
        }

        public void Toggle()
        {
            if (isHidden == true) Show();
            else Hide();
        }

        public void Toggle(bool value)
        {
            if (value == true)
            {
                // Showing is skipped when the panel is already visible, but hiding is always
                // restarted.
                if (isHidden == true)
                    Show();
            }else
            {
                Hide();
            }
        }

        public virtual void Show(Action callback = null)
        {
            isHidden = false;
            // Stops a fade in progress, and CorutineShow begins from the current alpha, so
            // reversing mid-fade continues smoothly without jumping.
            StopAllCoroutines();

            // Input is enabled at the start of the fade-in, not when it ends.
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            StartCoroutine(CorutineShow(callback));
        }

        public virtual void ShowInstant(Action callback = null)
        {
            isHidden = false;
            StopAllCoroutines();

            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            canvasGroup.alpha = showAlpha;

            callback?.Invoke();
        }

        public virtual void Hide(Action callback = null)
        {
            isHidden = true;
            StopAllCoroutines();

            // Input is cut immediately, so a fading-out panel can no longer be clicked.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            StartCoroutine(CorutineHide(callback));
        }

        public virtual void HideInstant(Action callback = null)
        {
            isHidden = true;
            StopAllCoroutines();

            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            canvasGroup.alpha = hideAlpha;

            callback?.Invoke();

            // The object is destroyed after the callback has run.
            if (destroyOnFadeOut)
                Destroy(objectToDestroy);
        }

        protected IEnumerator CorutineShow(Action callback = null)
        {
            float time = 0;
            float startAlpha = canvasGroup.alpha;
            float targetAlpha = showAlpha;

            // With interpolationTime 1, at time 0.25 SmoothStep gives 3·0.25²−2·0.25³ = 0.15625,
            // so alpha has covered about 16% of the way. At 0.5 it has covered exactly half.
            while (time <= interpolationTime)
            {
                var alpha = Mathf.SmoothStep(0, 1, time / interpolationTime);

                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, alpha);

                time += Time.deltaTime;
                
                yield return null;
            }

            // The last frame's time usually overshoots interpolationTime, so the exact target is
            // set here.
            canvasGroup.alpha = targetAlpha;

            callback?.Invoke();
        }

        /// <summary>
        /// Mirrors CorutineShow but moves toward hideAlpha and may destroy objectToDestroy at the
        /// end.
        /// </summary>
        protected IEnumerator CorutineHide(Action callback = null)
        {
            float time = 0;
            float startAlpha = canvasGroup.alpha;
            float targetAlpha = hideAlpha;

            while (time <= interpolationTime)
            {
                var alpha = Mathf.SmoothStep(0, 1, time / interpolationTime);

                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, alpha);

                time += Time.deltaTime;

                yield return null;
            }

            canvasGroup.alpha = targetAlpha;

            callback?.Invoke();

            if (destroyOnFadeOut)
                Destroy(objectToDestroy);
        }
    }
}
