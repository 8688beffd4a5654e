/*
 * Abstract base for a level: it holds the level's config data and id and converts movement into
 * work. ProcessMeters turns time and speed into meters and hands them to the subclass's
 * ProcessWork. ProcessWork returns the work the level could not absorb, which is converted back to
 * time. Base parses a level's work amount, location and optional resource map from config JSON.
 */
using System.Collections.Generic;

using UnityEngine;

using SimpleJSON;
using TorroLor;
using TorroLor.Utils.Collections;

using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public abstract class Level : IEncodable
    {
        private const string idKey = "id";

        protected Level(Base baseData)
        {
            Id = baseData.Id;
            BaseData = baseData;
        }

        public int Id { get; private set; }
        public Base BaseData { get; private set; }

        public abstract float WorkLeft { get; }

        /// <summary> Показывает что метры на уровне закончились </summary>
        public abstract bool IsCompleted { get; }

        internal static int GetLevelId(JSONNode saveState)
        {
            // Relies on the node's implicit conversion to int.
            return saveState[idKey];
        }

        public float CalculateMeters(float dt, double speed)
        {
            return (float)(dt * speed);
        }

        public float CalculateTime(float meters, double speed)
        {
            return (float)(meters / speed);
        }

        /// <summary>
        /// For example, dt 2 s at speed 3 gives 6 m. If ProcessWork returns 1.5 m of leftover work,
        /// 0.5 s is returned as unused time.
        /// </summary>
        internal float ProcessMeters(float dt, double speed)
        {
            var meters = CalculateMeters(dt, speed);

            var leftOverWork = ProcessWork(meters);

            return CalculateTime(leftOverWork, speed);
        }

        /// <summary>
        /// Passes time straight through as work, with no speed conversion.
        /// </summary>
        internal float ProcessTime(float dt)
        {
            return ProcessWork(dt);
        }

        /// <returns>Количество работы, оставшейся после прохождения уровня</returns>
        protected abstract float ProcessWork(float work);

        JSONNode IEncodable.ToJSON()
        {
            JSONObject jsonObject = new JSONObject();
            FillJSON(jsonObject);
            return jsonObject;
        }

        /// <summary>
        /// Overrides call this first, so the id is written in every save.
        /// </summary>
        protected virtual void FillJSON(JSONObject json)
        {
            json[idKey] = Id;
        }

        public class Base : BaseEntity
        {
            public readonly float work;
            public readonly int location;
            public readonly IDictionary<int, float> resources;

            public Base(JSONNode node) : base(node)
            {
                work = node["work"].AsFloat;
                location = node["location"].AsInt;
                var resourcesNode = node["resources"];
                // resources stays null when config has no resources node.
                if (resourcesNode.Tag != JSONNodeType.None)
                {
                    var resourcesDictionary = new Dictionary<int, float>();
                    PutDataToDictionary(resourcesDictionary, resourcesNode);
                    resources = resourcesDictionary.ToImmutable();
                }
            }

            private void PutDataToDictionary(Dictionary<int, float> dictionary, JSONNode node)
            {
                // Keys are parsed with int.Parse, so a non-numeric key throws. With repeated keys,
                // the last one wins.
                foreach (var kv in node.ChildsWithKeys)
                    dictionary[int.Parse(kv.Key)] = kv.Value.AsFloat;
            }
        }
    }
}
