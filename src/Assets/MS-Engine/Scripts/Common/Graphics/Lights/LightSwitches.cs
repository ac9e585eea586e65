/*
 * Base class for lamps: isOn records the state, and SwitchLight sets it, with subclasses
 * overriding it to drive their visuals. Initialize subscribes SwitchLight to the scene graphics
 * manager's OnSwitchLights event, so a global switch reaches every initialised lamp. Flashing runs
 * a coroutine that alternates on and off until it is stopped, and stopping always leaves the lamp
 * off.
 */
using JalroRen.Graphics.Common;
using System.Collections;
using UnityEngine;

namespace JalroRen.Graphics
{
    public abstract class LightSwitch : MonoBehaviour, IInitializableElement, ILamp
    {
        public bool isOn { get; protected set; }
        [SerializeField] protected bool manualControl;
        [SerializeField, Tooltip("Enable time of day check during manual control.")] protected bool doTimeOfDayCheck = false;
        private Coroutine lightSwitchCoroutine;

        protected bool canSwitch = true;
        public bool CanSwitch
        {
            get { return canSwitch; }
        }

        public virtual void Initialize()
        {
            SceneGraphicsManager.Instance.OnSwitchLights += SwitchLight;
        }

        public void AnimateLight(float switchFrequency)
        {
            lightSwitchCoroutine = StartCoroutine(LightAnimation(switchFrequency, 0));
        }
        /// <summary>
        /// Stops the coroutine stored by the most recent AnimateLight or StartFlashing and then
        /// switches the light off.
        /// </summary>
        public void FinishAnimation()
        {
            StopCoroutine(lightSwitchCoroutine);
            SwitchLight(false);
        }

        /// <summary>
        /// Each cycle stays on for frequency seconds and then off for the same time: 0.5 gives one
        /// full blink per second, after an initial delay.
        /// </summary>
        IEnumerator LightAnimation(float frequency, float delay)
        {
            yield return new WaitForSeconds(delay);
            while (true)
            {
                SwitchLight(true);
                yield return new WaitForSeconds(frequency);
                SwitchLight(false);
                yield return new WaitForSeconds(frequency);
            }
        }

        public virtual void SwitchLight(bool value)
        {
            isOn = value;
        }

        public virtual void SwitchLightManual(bool value)
        {

        }

        public virtual void SetCanSwitch(bool value)
        {
            canSwitch = value;
        }
        public void SetManualControl(bool value)
        {
            manualControl = value;
        }

        public void Toggle(bool value)
        {
            SwitchLight(value);
        }
        public void StartFlashing(float timeSteps, float delay)
        {
            lightSwitchCoroutine = StartCoroutine(LightAnimation(timeSteps, delay));
        }

        public void StopFlashing()
        {
            FinishAnimation();
        }
    }
}
