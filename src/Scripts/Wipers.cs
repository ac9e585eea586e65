/*
 * Drives windshield wipers and rain effects. Awake disables each wiper animator and gathers all
 * wiper particle systems, recording the first system's start lifetime. ToggleWipers flips the
 * working flag, starts or stops emission and feeds the animators their variant and on state.
 * ToggleWindshieldEffects sets the _Accumulation shader value through a property block and
 * reconfigures particle count, lifetime and end alpha.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class Wipers : MonoBehaviour
    {
        #region Declaration

        /// <summary>
        /// The cached ID is used only for the HasProperty check; SetFloat below uses the string
        /// name.
        /// </summary>
        private readonly int SHADER_ACCUM = Shader.PropertyToID("_Accumulation");

        [SerializeField] private MeshRenderer[] windShieldRenderers;
        [SerializeField] private AnimatorIntSelector[] wipersAnimations;
        [System.Serializable]
        public struct AnimatorIntSelector
        {
            public Animator anim;
            public int variant;
            public ParticleSystem[] particleSystems;
        }   

        private bool working = false;
        private MaterialPropertyBlock windshieldMPB;
        private List<ParticleSystem> particles;
        private float psLifetime;
        /// <summary>
        /// This cap is restored when windshield effects are turned off.
        /// </summary>
        private const int maxParticles = 256; //default value on few particles

        #endregion

        public bool GetWorking()
        {
            return working;
        }

        /// <summary>
        /// At least one particle system must be assigned, or particles[0] throws.
        /// </summary>
        private void Awake()
        {
            particles = new List<ParticleSystem>();
            windshieldMPB = new MaterialPropertyBlock();

            foreach (var e in wipersAnimations)
            {
                e.anim.enabled = false;
                foreach (var p in e.particleSystems)
                    particles.Add(p);
            }    

            psLifetime = particles[0].main.startLifetime.constant;
        }

        public void ToggleWipers()
        {
            if (wipersAnimations == null) 
                return;

            working = !working;

            foreach (var e in wipersAnimations)
            {
                foreach (var p in e.particleSystems)
                    if (working) p.Play();
                    else p.Stop(false, ParticleSystemStopBehavior.StopEmitting);

                e.anim.SetInteger("Variant", e.variant);
                e.anim.SetBool("isOn", working);

                // The animator is enabled on the first switch-on and never disabled afterwards, so
                // isOn=false can still drive it when the wipers are off.
                if (working && !e.anim.enabled)
                    e.anim.enabled = true;
            }
        }

        public void ToggleWindshieldEffects(bool state)
        {
            // The block is filled from the first material slot that has _Accumulation, and because
            // it is no longer empty, that same block is applied to every later matching slot. With
            // two renderers that each have one matching material, the first is read and set, and
            // the second just receives the same block.
            windshieldMPB.Clear();
            
            foreach (var renderer in windShieldRenderers)
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    bool hasPropertyAccumulate = (renderer.materials[i].HasProperty(SHADER_ACCUM));

                    if(windshieldMPB.isEmpty)
                        if(hasPropertyAccumulate)
                        {
                            renderer.GetPropertyBlock(windshieldMPB, i);
                            windshieldMPB.SetFloat("_Accumulation", state ? 1 : 0);
                        }
                    
                    if(hasPropertyAccumulate)
                        renderer.SetPropertyBlock(windshieldMPB, i);
                }            
            }

            foreach (var particle in particles)
            {
                var main = particle.main;
                var color = particle.colorOverLifetime;

                // Only the gradient's final alpha key is changed, which sets how visible particles
                // are at the end of their life.
                int lastKeyIndex = color.color.gradient.alphaKeys.Length - 1;

                // When on, existing particles are cleared, up to 1000 are allowed and they use the
                // recorded lifetime while fading to alpha 0. When off, the cap is 256 and lifetime
                // is infinite with alpha 1, so particles stay on the glass.
                if (state)
                {
                    particle.Clear();
                    main.maxParticles = 1000;
                    main.startLifetime = psLifetime;
                    SetGradientAlpha(color, lastKeyIndex, 0);
                }
                else
                {
                    main.maxParticles = maxParticles;
                    main.startLifetime = float.PositiveInfinity;
                    SetGradientAlpha(color, lastKeyIndex, 1);
                }
            }
        }

        /// <summary>
        /// The module, MinMaxGradient and alphaKeys are copies, so each edited value is assigned
        /// back up the chain to reach the particle system.
        /// </summary>
        private static void SetGradientAlpha(ParticleSystem.ColorOverLifetimeModule color, int keyIndex, float alpha)
        {
            ParticleSystem.MinMaxGradient minMax = color.color;
            Gradient gradient = minMax.gradient;
            GradientAlphaKey[] alphaKeys = gradient.alphaKeys;
            alphaKeys[keyIndex].alpha = alpha;
            gradient.alphaKeys = alphaKeys;
            minMax.gradient = gradient;
            color.color = minMax;
        }
    }
}
