/*
 * Models one artifact: Base holds its immutable configuration from JSON, and Artifact holds the
 * runtime timer. An artifact whose configured time is near zero counts as constant and never
 * ticks; other artifacts stay active while the timer is positive. ArtifactProcessor drives it
 * through IArtifactWorker. Activate starts the timer and creates effects, or, for an ads artifact
 * that is already running, extends the timer. Tick counts the timer down. ToJSON and FromJson save
 * and restore the id and the timer, and CompareTo orders artifacts by id.
 */
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Achievements;
using DrasaRa.Bathyscapher.Model.Saving;
using TorroLor;
using TorroLor.Utils.Collections;
using SimpleJSON;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Artifacts
{
    public class Artifact : IEncodable, System.IComparable<Artifact>, IArtifactWorker
    {
        private const string idKey = "id";
        private const string timerKey = "tm";
        
        /// <summary>
        /// Configuration of one artifact read from a JSON node. Costs become CurrencyAmount, the
        /// notification field is cast from an int, and the effect ids are copied into a list before
        /// ToImmutable wraps it.
        /// </summary>
        public class Base : BaseEntity
        {
            public readonly string name;
            
            public readonly float time;
            public readonly int power;
            public readonly bool repeatable;

            public readonly bool isForAds;
            
            public readonly int level;
            
            public readonly int requiredArtifact; 

            public readonly int requiredAchievement; 
            
            public readonly CurrencyAmount softCost;
            
            public readonly CurrencyAmount hardCost;
            
            public NotificationSpace notificationSpace;
            
            public readonly float effectPower;
            
            public readonly float effectTime;
            
            public readonly float maxTime;

            public readonly IList<int> effects;

            public Base(JSONNode node)
                : base(node)
            {
                name = node["name"].Value;
                
                time = node["time"].AsFloat;
                power = node["power"].AsInt;
                repeatable = node["repeatable"].AsBool;
                isForAds = node["ads"].AsBool;
                level = node["level"].AsInt;
                requiredArtifact = node["required_artifact"].AsInt;
                requiredAchievement = node["required_achievement"].AsInt;
                softCost = new CurrencyAmount(node["soft_cost"].AsDouble);
                hardCost = new CurrencyAmount(node["hard_cost"].AsDouble);

                // Whatever int the configuration holds is cast unchecked to the NotificationSpace
                // enum.
                notificationSpace = (NotificationSpace) node["eff_notify"].AsInt;
                
                effectPower = node["eff_power"].AsFloat;
                effectTime = node["eff_time"].AsFloat;
                
                maxTime = node["max_time"].AsFloat;

                JSONNode effectsNode = node["effects"];
                List<int> listEffects = new List<int>();
                for (int i = 0; i < effectsNode.Count; i++)
                {
                    listEffects.Add(effectsNode[i].AsInt);
                }

                effects = listEffects.ToImmutable();
            }
        }

        public readonly Base baseData;
        
        /// <summary>
        /// Seconds left on an active timed artifact; zero or below means inactive.
        /// </summary>
        private PFloat timer;

        public Artifact(Base baseData)
        {
            this.baseData = baseData;
            Id = baseData.Id;
            Name = baseData.name;
            // For example, a time of 0 makes the artifact constant, while a time of 30 makes it
            // timed.
            IsConstant = baseData.time <= 0.001f;
        }
        
        /// <summary>
        /// Restores the timer saved by ToJSON. The text is parsed as PFloat first, and numeric
        /// parsing is used only as a fallback when that fails.
        /// </summary>
        private Artifact(Base baseData, JSONNode saveData)
            : this(baseData)
        {
            if (saveData == null)
                return;
            var timerNode = saveData[timerKey];
            if (!PFloat.TryParse(timerNode.Value, out timer))
                Timer = timerNode.AsFloat;
        }

        /// <summary>
        /// Returns null when either argument is null or the saved id is not in the configuration,
        /// so callers can skip such entries.
        /// </summary>
        public static Artifact FromJson(JSONNode json, ArtifactsDataContainer dataContainer)
        {
            if (json == null || dataContainer == null)
                return null;
            int id = json[idKey].AsInt;
            var baseData = dataContainer.GetById(id);
            
            if (baseData == null)
                return null;
            
            return new Artifact(baseData, json);
        }

        public int Id { get; private set; }
        public bool IsConstant { get; private set; }
        public string Name { get; private set; }

        public float Timer
        {
            get { return timer; }
            private set { timer = value; }
        }

        public bool IsActive
        {
            get { return Timer > 0; }
        }
        
        /// <summary>
        /// Returns true only when a fresh activation happened and the caller should move the
        /// artifact between lists. Both refusal and an ads extension return false.
        /// </summary>
        bool IArtifactWorker.Activate(Effects.EffectProcessor processor, Block onUpdate)
        {
            // A running artifact that is not for ads cannot be activated again.
            if (IsActive && !baseData.isForAds) return false;
            
            if (baseData.isForAds && IsActive)
            {
                // Extends by one period up to maxTime. With time 60, maxTime 180 and 150 seconds
                // left, the timer becomes min(210, 180) = 180.
                Timer = Mathf.Min(Timer + baseData.time, baseData.maxTime);
                
                processor.AddTimeEffectsWithIdArtifact(baseData.Id, Timer,
                                    baseData.effects,
                                    baseData.effectPower,
                                    baseData.notificationSpace);
                
                // onUpdate is invoked only on this extension path, since the caller's list changes
                // and events are skipped when false comes back.
                DelegateUtils.SafeInvoke(onUpdate);
                
                return false;
            }
            else
            {
                // A fresh start sets the full period and creates one effect for each configured
                // effect id. A constant artifact still reaches here, and its near-zero time leaves
                // it inactive.
                Timer = baseData.time;
                
                for (int i = 0; i < baseData.effects.Count; i++)
                {
                    processor.CreateEffect(baseData.effects[i],
                        baseData.effectPower,
                        baseData.effectTime,
                        baseData.notificationSpace,
                                           baseData.Id);
                }

                return true;
            }
        }
        
        void IArtifactWorker.Tick(float dt)
        {
            if (IsConstant || !IsActive)
                return;
            
            // The timer may go below zero; a timer of 0.5 with a dt of 1 leaves -0.5, which makes
            // IsActive false.
            Timer -= dt;
        }

        JSONNode IEncodable.ToJSON()
        {
            var node = new JSONObject();
            node[idKey] = Id;
            // Saved as text so the restoring constructor can parse it back as PFloat.
            node[timerKey] = timer.ToString();
            return node;
        }

        int System.IComparable<Artifact>.CompareTo(Artifact other)
        {
            // Sorting uses this to keep artifacts in ascending id order.
            return Id - other.Id;
        }
    }
}
