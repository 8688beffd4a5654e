/*
 * Holds the effects of one family in two linked lists, one for constant effects and one for timed
 * effects, and applies them all to a recipient. Tick counts down the timed effects and only
 * signals when one has run out. Expired effects stay in the list until Validate removes them and
 * reports each one through OnEffectEnd. Adding an effect raises OnEffectBecameInvalid and then
 * OnNewEffect. Both lists are restored from and saved to JSON under two keys.
 */
using System;
using System.Collections.Generic;

using DrasaRa.Bathyscapher.Model.Saving;

using SimpleJSON;

using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    /// <summary>
    /// Class that contain effects of certain type.
    /// </summary>
    public class EffectModule : ITickable, IEncodable {
        private const string constEffectsKey = "cnst_ffts";
        private const string tempEffectsKey = "tmp_ffts";

        private LinkedList<Effect> constEffects;
        private LinkedList<Effect> tempEffects;

        private Subject<EffectModule> onEffectBecameInvalid = new Subject<EffectModule>();
        private Subject<Effect> onNewEffect = new Subject<Effect>();
        private Subject<Effect> onEffectEnd = new Subject<Effect>();

        public EffectModule(EffectsFactory factory, JSONNode saveData) {
            constEffects = new LinkedList<Effect>();
            tempEffects = new LinkedList<Effect>();

            if (saveData == null) {
                return;
            }

            AddEffectsFromJSON(saveData[constEffectsKey].AsArray, factory);
            AddEffectsFromJSON(saveData[tempEffectsKey].AsArray, factory);
        }

        public IEnumerable<Effect> TempEffects => tempEffects;

        public IObservable<EffectModule> OnEffectBecameInvalid => onEffectBecameInvalid;
        public IObservable<Effect> OnNewEffect => onNewEffect;
        public IObservable<Effect> OnEffectEnd => onEffectEnd;

        /// <summary>
        /// Only timed effects are ticked. OnEffectBecameInvalid fires once per inactive effect on
        /// every Tick until Validate removes that effect, so listeners can get repeated signals for
        /// the same effect.
        /// </summary>
        public void Tick(float dt) {
            var node = tempEffects.First;
            LinkedListNode<Effect> nodeForRemove;
            while ((nodeForRemove = node) != null) {
                // The next node is read before the current one is handled, the same walk Validate
                // uses so that removing the current node does not end the loop.
                node = nodeForRemove.Next;

                var effect = nodeForRemove.Value;
                effect.condition.Tick(dt);

                if (!effect.IsActive) {
                    notifyAboutInvalid();
                }
            }
        }

        /// <summary>
        /// Returns the timed effect with the smallest TimeLeft that is not above timeRange, or null
        /// if there is none; on a tie the earlier effect in the list is kept. Example: TimeLeft
        /// values 8, 3 and 5 with timeRange 4 give the effect with 3.
        /// </summary>
        public Effect FindNearEffect(float timeRange) {
            Effect nearEffect = null;

            var node = tempEffects.First;
            LinkedListNode<Effect> tmpNode;
            while ((tmpNode = node) != null) {
                node = tmpNode.Next;

                var effect = tmpNode.Value;
                if (effect.condition.TimeLeft <= timeRange
                    && (nearEffect == null || effect.condition.TimeLeft < nearEffect.condition.TimeLeft)) {
                    nearEffect = effect;
                }
            }

            return nearEffect;
        }

        public void ApplyTo(object recipient) {
            if (recipient == null) {
                return;
            }

            // Constant effects are applied before timed ones, in insertion order within each list.
            foreach (var effect in constEffects) {
                effect.ApplyTo(recipient);
            }

            foreach (var effect in tempEffects) {
                effect.ApplyTo(recipient);
            }
        }

        public void Validate() {
            var node = tempEffects.First;
            LinkedListNode<Effect> nodeForRemove = null;
            while ((nodeForRemove = node) != null) {
                node = nodeForRemove.Next;

                var effect = nodeForRemove.Value;
                // Null entries are removed too, and OnEffectEnd then emits null for them.
                if (effect == null || !effect.IsActive) {
                    tempEffects.Remove(nodeForRemove);
                    onEffectEnd.OnNext(effect);
                }
            }
        }

        /// <summary>
        /// Returns false for null, for an inactive timed effect, and for an effect already in its
        /// list.
        /// </summary>
        public bool TryAddEffect(Effect effect) {
            if (effect == null) {
                return false;
            }

            if (effect.IsConstant) {
                return TryAddEffectToList(effect, constEffects);
            }

            if (effect.IsActive) {
                return TryAddEffectToList(effect, tempEffects);
            }

            return false;
        }

        protected void notifyAboutInvalid() {
            onEffectBecameInvalid.OnNext(this);
        }

        JSONNode IEncodable.ToJSON() {
            return new JSONObject {
                [constEffectsKey] = EffectsToJson(constEffects),
                [tempEffectsKey] = EffectsToJson(tempEffects)
            };
        }

        private void AddEffectsFromJSON(JSONArray jsonArray, EffectsFactory factory) {
            if (jsonArray == null) {
                return;
            }

            foreach (JSONNode effJSON in jsonArray) {
                var effect = Effect.FromJSON(effJSON, factory);
                // Saved effects are sorted again by their own state rather than by the key they
                // were read from, and timed effects that are no longer active are dropped on load.
                if (effect.IsConstant) {
                    constEffects.AddLast(effect);
                } else if (effect.IsActive) {
                    tempEffects.AddLast(effect);
                }
            }
        }

        private JSONArray EffectsToJson(LinkedList<Effect> effects) {
            var jsonArray = new JSONArray();
            foreach (var eff in effects) {
                jsonArray.Add(((IEncodable)eff).ToJSON());
            }
            return jsonArray;
        }

        private bool TryAddEffectToList(Effect effect, LinkedList<Effect> list) {
            // Duplicates are found with LinkedList.Contains, which compares by the effect's
            // equality, so the same instance is never added twice.
            if (list.Contains(effect)) {
                return false;
            }

            list.AddLast(effect);
            // Listeners see the invalid signal before OnNewEffect for the same addition.
            notifyAboutInvalid();
            onNewEffect.OnNext(effect);
            return true;
        }
    }
}
