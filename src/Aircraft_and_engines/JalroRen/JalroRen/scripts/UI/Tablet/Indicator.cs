/*
 * Places a UI marker on screen for a world target on every frame and reports the player's distance
 * to it. When the target projects inside a circle of 45% of the screen height around the center
 * and is in front of the camera, the full sprite sits on it. Otherwise the half sprite is clamped
 * to that circle and rotated toward the target. Markers near the crosshair or within 10 units are
 * faded through LeanTween. Initialize must run first because Update reads target, the camera and
 * the player position unchecked.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using JalroRen.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
    public class Indicator : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI distanceText;
        [SerializeField] private CanvasGroup transparency;

        [SerializeField] private Image spriteRenderer;
        [SerializeField] private Sprite fullSprite;
        [SerializeField] private Sprite halfSprite;

        private Transform target;

        private Camera activeCamera;

        /// <summary>
        /// A no-op default lets Update invoke the callback without a null check when the
        /// two-argument Initialize is used.
        /// </summary>
        private Action<float> onDistanceCalculated = (float f) => { return; };

        /// <summary>
        /// Last alpha state requested, used to skip tweens that are already heading to the same
        /// value.
        /// </summary>
        private bool isTransparent = false;

        public Transform GetTarget()
        {
            return target;
        }

        public void Initialize(Transform target, bool dispalyDistance)
        {
            this.target = target;
            // The camera is captured once, so a later change of Camera.main is not picked up.
            activeCamera = Camera.main;

            gameObject.SetActive(true);

            if (dispalyDistance == false)
                distanceText.gameObject.SetActive(false);
        }

        public void Initialize(Transform target, bool dispalyDistance, Action<float> onDistanceCalculated)
        {
            this.onDistanceCalculated = onDistanceCalculated;
            Initialize(target, dispalyDistance);
        }

        private void Update()
        {
            SetIndicatorPosition();
        }

        public void SetIndicatorPosition()
        {
            Vector3 newPos = target.position;
            newPos = activeCamera.WorldToScreenPoint(newPos);

            float distance = Vector3.Distance(target.position, PlayerManager.GetInstance().GetPlayerPositioner().position);
            // The label shows the converted length truncated to an integer, while the callback and
            // the 10-unit check use the raw world distance.
            distanceText.text = ((int)MetricsSystem.ConvertLength(distance)) + MetricsSystem.LengthShortcut;
            onDistanceCalculated.Invoke(distance);

            Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2.0f);
            Vector2 newPos2d = new Vector2(newPos.x, newPos.y);

            float distanceFromCenter = Vector2.Distance(screenCenter, newPos2d);

            //If target is off screen
            if (distanceFromCenter >= Screen.height * 0.45f || newPos.z <= 0)
            {
                distanceText.text = "";

                Vector2 direction = (newPos2d - screenCenter).normalized;

                // In that example, direction is (1, 0), SignedAngle from up is −90, the angle
                // becomes 270 − 90 = 180, and the marker is placed at (1446, 540).
                float angle = Vector2.SignedAngle(Vector2.up, direction);

                //Behind
                if (newPos.z < 0)
                {
                    // Points behind the camera project mirrored, so the direction is flipped, and
                    // the rotation offset is 90 instead of 270 to compensate.
                    direction = -direction;
                    angle =  90 + angle;
                }
                else 
                {
                    angle = 270 + angle;
                }

                direction *= Screen.height * 0.45f;

                newPos.x = Screen.width * 0.5f + direction.x;
                newPos.y = Screen.height * 0.5f + direction.y;
                // z is zeroed so the marker sits on the screen plane whichever branch runs.
                newPos.z = 0;

                SwitchState(true, angle);

                SetTransparency(false);
            }
            else //If target is on screen
            {
                newPos.z = 0;

                SwitchState(false);

                //If target is close to the crosshair
                if (distanceFromCenter < Screen.height * 0.2f || distance <= 10)
                    SetTransparency(true);
                else
                    SetTransparency(false);
            }

            transform.position = newPos;
        }

        private void SetTransparency(bool transparent)
        {
            if (transparency == null)
                return;

            //If alwas transparnet, then leave it
            if(transparent)
            {
                // Returning early avoids restarting a 0.5 s tween every frame while the state is
                // unchanged.
                if (isTransparent)
                    return;

                // A running tween is cancelled before the new one starts so that the two do not
                // fight over alpha.
                LeanTween.cancel(transparency.gameObject);
                LeanTween.alpha(transparency.gameObject, 0.25f, 0.5f);
            }//If alwas solid, then leave it
            else
            {
                if (!isTransparent)
                    return;

                LeanTween.cancel(transparency.gameObject);
                LeanTween.alpha(transparency.gameObject, 1f, 0.5f);
            }

            isTransparent = transparent;
        }

        public void SwitchState(bool offscreen, float angle = 0)
        {
            // The on-screen branch calls this with angle 0, which resets the rotation.
            transform.eulerAngles = new Vector3(0, 0, angle);
            spriteRenderer.sprite = offscreen ? halfSprite : fullSprite;
        }

        public void Destroy()
        {
            // Resolves to UnityEngine.Object.Destroy on this marker's GameObject.
            Destroy(gameObject);
        }
    }
}
