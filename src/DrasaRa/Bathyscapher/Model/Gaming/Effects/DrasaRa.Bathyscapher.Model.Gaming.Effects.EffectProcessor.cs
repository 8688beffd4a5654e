/*
 * Groups the effects into four EffectModule instances, one per family, each stored under its own
 * key in the save data. New effects, ticks, validation and application are routed to these
 * modules. A signal from any module's OnEffectBecameInvalid clears IsEffectsValid, which only
 * ValidateEffects sets again, after every module has removed its ended effects. ApplyTo walks the
 * game state and hands each part only the module for its family. CalculateTimeToProcess returns a
 * step no longer than the time until the nearest timed effect ends.
 */
using System;
using System.Collections.Generic;

using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;

using SimpleJSON;

using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    public class EffectProcessor : ITickable, IEncodable, IDisposable {
        private const string bathyscapheEffectsKey = "bthscph_ffcts";
        private const string resStorageEffectsKey = "rs_strg_ffcts";
        private const string chestEffectsKey = "chst_ffcts";
        private const string paywallEffectsKey = "pwll_ffcts";

        private EffectsFactory factory;
        private IDisposable subscription;
        private bool disposed;
        private EffectModule[] allModules;

        public EffectProcessor(EffectsFactory factory, JSONNode saveData) {
            this.factory = factory;

            BathyscapheEffects = new EffectModule(factory, saveData != null ? saveData[bathyscapheEffectsKey] : null);
            ResourceStorageEffects = new EffectModule(factory, saveData != null ? saveData[resStorageEffectsKey] : null);
            ChestEffects = new EffectModule(factory, saveData != null ? saveData[chestEffectsKey] : null);
            PaywallEffects = new EffectModule(factory, saveData != null ? saveData[paywallEffectsKey] : null);

            // The array order fixes the order of ticking, validation and the nearest-effect
            // search, and it is what the public indexer reads.
            allModules = new EffectModule[] {
                BathyscapheEffects,
                ResourceStorageEffects,
                ChestEffects,
                PaywallEffects
            };

            // Invalid signals from all four modules share one subscription, which Dispose
            // releases.
            subscription = Observable.Merge(BathyscapheEffects.OnEffectBecameInvalid,
                    ResourceStorageEffects.OnEffectBecameInvalid, ChestEffects.OnEffectBecameInvalid,
                    PaywallEffects.OnEffectBecameInvalid)
                .Subscribe(_ => {
                    IsEffectsValid = false;
                });

            // IsEffectsValid stays false until the first ValidateEffects call.
            IsEffectsValid = false;
        }

        public EffectModule BathyscapheEffects { get; private set; }
        public EffectModule ResourceStorageEffects { get; private set; }
        public EffectModule ChestEffects { get; private set; }
        public EffectModule PaywallEffects { get; private set; }

        public bool IsEffectsValid { get; private set; }

        public int ModulesCount => allModules.Length;

        public EffectModule this[int index] => allModules[index];

        /// <summary>
        /// The finalizer runs the same Dispose, and the disposed flag stops a second call from
        /// unsubscribing again.
        /// </summary>
        ~EffectProcessor() {
            Dispose();
        }

        public void Dispose() {
            if (disposed) {
                return;
            }

            disposed = true;
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        public void CreateEffect(int id, float power, float time, NotificationSpace space, int idArtifact = 0) {
            var effect = factory.CreateEffect(id, power, time, space, idArtifact);
            AddEffect(effect);
        }

        /// <summary>
        /// Refreshes an artifact's timed effects. Each timed effect in any module that has this
        /// idArtifact gets the new time, and its id is struck from the pending list; the ids left
        /// over are created as new effects. Example: ids [3, 5] with a running effect 3 from the
        /// same artifact reset that effect and create only 5. Constant effects are not checked.
        /// </summary>
        public void AddTimeEffectsWithIdArtifact(int idArtifact, float time, IList<int> idEffects, float power, NotificationSpace space) {
            var idEffectsTmp = new List<int>();
            // A copy is edited so the caller's list stays unchanged, and each matching effect
            // removes one occurrence of its id.
            idEffectsTmp.AddRange(idEffects);

            foreach (var effectModule in allModules) {
                foreach (var effect in effectModule.TempEffects) {
                    if (effect.idArtifact == idArtifact) {
                        effect.condition.ReplaceTime(time);
                        idEffectsTmp.Remove(effect.id);
                    }
                }
            }

            for (int i = 0; i < idEffectsTmp.Count; i++) {
                CreateEffect(idEffectsTmp[i], power, time, space, idArtifact);
            }
        }

        public void ApplyTo(IGamingManager gamingManager) {
            // A null manager or state stops the whole pass; each deeper ApplyTo ignores its own
            // null target.
            if (gamingManager == null || gamingManager.State == null) {
                return;
            }

            ApplyTo(gamingManager.State.BathyscapheModule);
            ApplyTo(gamingManager.State.Journey);
            ApplyTo(gamingManager.State.PaywallManager.CurrentPaywall);
        }

        public void ValidateEffects() {
            for (int i = 0; i < allModules.Length; i++) {
                allModules[i].Validate();
            }

            IsEffectsValid = true;
        }

        /// <summary>
        /// Example: range 10 with timed effects ending at 4 and 7 returns 4; if no timed effect
        /// ends within 10, it returns 10.
        /// </summary>
        public float CalculateTimeToProcess(float range) {
            float calcRange = range;

            var nearEffect = FindNearEffect(calcRange);
            if (nearEffect != null) {
                calcRange = nearEffect.condition.TimeLeft;
            }

            return calcRange;
        }

        public void Tick(float dt) {
            for (int i = 0; i < allModules.Length; i++) {
                allModules[i].Tick(dt);
            }
        }

        JSONNode IEncodable.ToJSON() {
            return new JSONObject {
                [bathyscapheEffectsKey] = ((IEncodable)BathyscapheEffects).ToJSON(),
                [resStorageEffectsKey] = ((IEncodable)ResourceStorageEffects).ToJSON(),
                [chestEffectsKey] = ((IEncodable)ChestEffects).ToJSON(),
                [paywallEffectsKey] = ((IEncodable)PaywallEffects).ToJSON()
            };
        }

        private Effect FindNearEffect(float timeRange) {
            Effect nearest = null;
            for (int i = 0; i < allModules.Length; i++) {
                var effect = allModules[i].FindNearEffect(timeRange);
                if (effect != null) {
                    nearest = effect;
                    // Each effect found narrows the range for later modules, so the last one found
                    // has the smallest TimeLeft. An equal TimeLeft in a later module replaces the
                    // earlier effect, because the module test uses <=.
                    timeRange = nearest.condition.TimeLeft;
                }
            }

            return nearest;
        }

        private void ApplyTo(BathyscapheModule module) {
            if (module == null) {
                return;
            }
            ApplyTo(module.Bathyscaphe);
            ApplyTo(module.ResourceStorage);
        }

        private void ApplyTo(Journey journey) {
            if (journey == null) {
                return;
            }

            ApplyTo(journey.ChestsProcessor);
        }

        private void ApplyTo(PaywallProcessor paywall) {
            if (paywall == null) {
                return;
            }

            PaywallEffects.ApplyTo(paywall);
        }

        private void ApplyTo(Bathyscaphe bathyscaphe) {
            if (bathyscaphe == null) {
                return;
            }

            BathyscapheEffects.ApplyTo(bathyscaphe);
        }

        private void ApplyTo(ResourceStorage resourceStorage) {
            if (resourceStorage == null) {
                return;
            }

            ResourceStorageEffects.ApplyTo(resourceStorage);
        }

        private void ApplyTo(ChestsProcessor processor) {
            if (processor == null) {
                return;
            }

            ChestEffects.ApplyTo(processor);
        }

        /// <summary>
        /// Placement depends on runtime type; an effect that matches none of the four family types
        /// is dropped without notice.
        /// </summary>
        private void AddEffect(Effect effect) {
            if (effect == null) {
                return;
            }

            if (effect is BathyscapheEffect) {
                BathyscapheEffects.TryAddEffect(effect);
            }
            if (effect is ResourceStorageEffect) {
                ResourceStorageEffects.TryAddEffect(effect);
            }
            if (effect is ChestEffect) {
                ChestEffects.TryAddEffect(effect);
            }
            if (effect is PaywallEffect) {
                PaywallEffects.TryAddEffect(effect);
            }
        }
    }
}
