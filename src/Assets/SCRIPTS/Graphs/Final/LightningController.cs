/*
 * Repeats lightning while SceneGraphicsManager.LightingsEnabled stays true: each round fires the
 * VFX Spawn event, triggers the animator, plays thunder at the player's capsule with a random
 * Distance parameter, and waits a random number of seconds within minMaxDelay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;
using JalroRen.Player;

namespace JalroRen.Graphics
{
    public class LightningController : MonoBehaviour
    {
        [SerializeField] private VisualEffect lightningFX;
        [SerializeField] private Animator lightningAnimator;
        [SerializeField] private Light directionalLight;

        private static readonly string eventName = "Spawn";
        private static readonly string animTriggerName = "LightOn";

        [MinMaxRange(1, 50)]
        public Vector2 minMaxDelay = new Vector2(5,10);
        [SerializeField] private FmodEvent thunderAudio;

        /// <summary>
        /// Static, so every controller writes the same field; a second BeginSpawn starts another
        /// loop and the field keeps only the latest.
        /// </summary>
        private static Coroutine lightningCoroutine;

        public void BeginSpawn()
        {
            lightningCoroutine = StartCoroutine(LightningSpawnCoroutine());
        }

        public void StopSpawn()
        {
            // Only the light is turned off; the loop ends when the flag is false at its next
            // check.
            directionalLight.enabled = false;
        }

        private IEnumerator LightningSpawnCoroutine()
        {
            while (SceneGraphicsManager.LightingsEnabled == true)
            {
                lightningFX.SendEvent(eventName);
                lightningAnimator.SetTrigger(animTriggerName);

                if (!thunderAudio.PlayOneShotWithParameters(PlayerManager.GetInstance().GetPlayerCapsuleTransform().position,
                    ("Distance", Random.Range(0, 10))))
                {
                    Debug.LogError("Missing FMOD event " + gameObject);
                }
                thunderAudio.AttachToTransfrom(PlayerManager.GetInstance().GetPlayerCapsuleTransform());
                yield return new WaitForSeconds(Random.Range(minMaxDelay.x, minMaxDelay.y));
            }
        }

    }
}
