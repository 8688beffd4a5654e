/*
 * Plays boost particles that follow the bathyscaphe speed effect. PrepareView runs
 * BoosteStateChanged, which picks one of three states. With the actual power at about 1, every
 * particle system stops. With an advertising boost, only the ad particles play. Otherwise the
 * regular particles play, with a start speed scaled by the power.
 */
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using UnityEngine;
using UnityEngine.Serialization;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    public class BoostEffects : EffectBaseController
    {
        /// <summary>
        /// Regular boost particles. The first entry is read unchecked, so the list needs at least
        /// one system.
        /// </summary>
        [FormerlySerializedAs("particleSystem")]
        [SerializeField] private List<ParticleSystem> particles;
        [SerializeField] private List<ParticleSystem> adsParticles;
        [SerializeField] private bool changeSpeed = true;
        /// <summary>
        /// Start speed is speed + power × speedScale. A power of 0.5 gives 5 + 0.5 × 0.1 = 5.05.
        /// </summary>
        [SerializeField] private float speed = 5f;
        [SerializeField] private float speedScale = 0.1F;
        
        private void BoosteStateChanged( )
        {
            // A power of about 1 means no boost, so every particle system is stopped.
            if (Mathf.Approximately(GetActualPower(), 1) == false)
            {
                if (NowJustAdvertising())
                {
                    // Each group is always played or stopped together, so the first system stands
                    // for the whole list. An empty ad list is skipped.
                    if (adsParticles.Count != 0 && adsParticles[0].isPlaying == false)
                    {
                        foreach (var adsSyst in adsParticles)
                        {
                            adsSyst.Play();
                        }
                    }

                    if (particles[0].isPlaying)
                    {
                        foreach (var particleSyst in particles)
                        {
                            particleSyst.Stop();
                        }
                    }
                }
                else
                {
                    if (changeSpeed)
                    {
                        var factor01 = GetPower();
                        foreach (var particleSyst in particles)
                        {
                            var main = particleSyst.main;
                            // Sets a constant start speed, since the minimum and maximum are the
                            // same value.
                            main.startSpeed = new ParticleSystem.MinMaxCurve(speed + factor01 * speedScale, speed + factor01 * speedScale);
                        }

                    }

                    if (particles[0].isPlaying == false)
                    {
                        foreach (var particleSyst in particles)
                        {
                            particleSyst.Play();
                        }
                    }

                    if (adsParticles.Count != 0 && adsParticles[0].isPlaying)
                    {
                        foreach (var adsSyst in adsParticles)
                        {
                            adsSyst.Stop();
                        }
                    }
                }
               
                

            }
            else
            {
                foreach (var particleSyst in particles)
                {
                    particleSyst.Stop();
                }
                foreach (var adsSyst in adsParticles)
                {
                    adsSyst.Stop();
                }
            }
        }

        protected override EffectModule GetModule(EffectProcessor processor)
        {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect(Effect effect)
        {
            return effect != null && effect.ShowInGame && effect is BathyscapheSpeedEffect;
        }
        
        protected override void PrepareView()
        {
            BoosteStateChanged();
        }
        
        
    }
}
