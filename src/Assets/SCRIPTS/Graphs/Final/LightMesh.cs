/*
 * Treats an emissive mesh as a switchable light. By default it writes emission intensity and color
 * into a MaterialPropertyBlock for one material slot, leaving the shared material untouched; with
 * useMeshActivationMethod it toggles the MeshRenderer instead. The block is created on first use,
 * seeded from the renderer's current block, then reused by each switch method.
 */
using System;
using JalroRen.Graphics.Common;
using UnityEngine;

namespace JalroRen.Graphics
{
    public class LightMesh : LightSwitch
    {
        [SerializeField] private MeshRenderer renderer;
        [SerializeField] private int materialID = 0;
        /// <summary>
        /// Intensity written when on; off writes 0, and Reset fills it from the material.
        /// </summary>
        [SerializeField] private float baseEmission = 1f;
        [SerializeField, ColorUsage(false, true)] private Color emissionColor = Color.white;
        [SerializeField] private bool useMeshActivationMethod = false;

        private MaterialPropertyBlock propBlock;

        public override void Initialize()
        {
            if (!manualControl)
                base.Initialize();
        }

        public override void SwitchLight(bool value)
        {
            if (!canSwitch)
                return;

            // Base switching runs first, before either visual path.
            base.SwitchLight(value);

            if (useMeshActivationMethod)
            {
                renderer.enabled = value;
                return;
            }

            if (propBlock == null)
            {
                propBlock = new MaterialPropertyBlock();

                try
                {
                    // Reading the existing block first keeps other per-renderer properties; on
                    // failure the error is logged with this object as context and the empty block
                    // is used.
                    renderer.GetPropertyBlock(propBlock, materialID);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message, gameObject);
                }
            }

            propBlock.SetFloat("_EmissiveIntensity", value ? baseEmission : 0f);
            propBlock.SetColor("_EmissiveColor", emissionColor);

            renderer.SetPropertyBlock(propBlock, materialID);
        }

        public override void SwitchLightManual(bool value)
        {
            // Skips canSwitch and base switching; with the time-of-day check on and scene lights
            // disabled, only turning off is accepted.
            if (doTimeOfDayCheck)
            {
                if (SceneGraphicsManager.LightsEnabled == false)
                {
                    if (value) return;
                }
            }

            if (useMeshActivationMethod)
            {
                renderer.enabled = value;
                return;
            }

            if (propBlock == null)
            {
                propBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(propBlock, materialID);
            }

            propBlock.SetFloat("_EmissiveIntensity", value ? baseEmission : 0f);
            propBlock.SetColor("_EmissiveColor", emissionColor);

            renderer.SetPropertyBlock(propBlock, materialID);
        }

        /// <summary>
        /// Does nothing when canSwitch is false; otherwise restores full baseEmission whatever the
        /// current state and sets _CanSwitch to 1 or 0.
        /// </summary>
        public void SetCanSwitchOnRenderer(bool value)
        {
            if (!canSwitch)
                return;

            if (useMeshActivationMethod)
            {
                renderer.enabled = value;
                return;
            }

            if (propBlock == null)
            {
                propBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(propBlock, materialID);
            }

            propBlock.SetFloat("_EmissiveIntensity", baseEmission);
            propBlock.SetColor("_EmissiveColor", emissionColor);
            propBlock.SetFloat("_CanSwitch", value ? 1 : 0);

            renderer.SetPropertyBlock(propBlock, materialID);
        }

        private void Reset()
        {
            renderer = GetComponent<MeshRenderer>();
            // Needs a MeshRenderer on this object whose material at materialID has
            // _EmissiveIntensity.
            baseEmission = renderer.sharedMaterials[materialID].GetFloat("_EmissiveIntensity");
        }
    }
}
