/*
 * Holds the current level in a reactive property and advances through levels in ascending id
 * order. It builds the meta level, resource processor and feeders around that level. On load, an
 * infinite save is turned back into a standard level if config now has later levels that its saved
 * meters do not cover. When the current level completes, ValidateLevel moves to the next higher
 * id, or to an InfiniteLevel after the last one, then refreshes the meta level and resource
 * feeder.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using UniRx;
using SimpleJSON;
using TorroLor;

using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class LevelProcessor : IEncodable
    {
        private const string levelKey = "lvl";

        /// <summary>
        /// Every assignment to Level pushes the new level to OnLevelChanged subscribers.
        /// </summary>
        private ReactiveProperty<Level> level = new ReactiveProperty<Level>();

        /// <summary> Отсортированный по возрастанию список данных об уровнях </summary>
        private List<Level.Base> sortedLevelsBase;

        public LevelProcessor(
            GameConfiguration config,
            IGamingState gamingState,
            BathyscapheModule bathyscapheModule, 
            ResourceFactory resourceFactory,
            JSONNode saveState)
        {
            LevelsDataContainer dataContainer = config.collections.levels;

            sortedLevelsBase = dataContainer.OrderBy(l => l.Id).ToList();

            if (saveState != null)
            {
                Level = new LevelBuilder(dataContainer, saveState[levelKey]).Build();
                TryToDisableInfinityLevel();
            }

            // Without a save, play starts at the container's first entity.
            if (Level == null)
            {
                Level = new StandartLevel(dataContainer.FirstEntity);
            }

            // Built only once Level is final. The processor and both feeders below all take this
            // meta level.
            MetaLevel = new MetaLevel(Level, dataContainer, config.data.initialLocation);

            ResourceProcessor = new ResourceProcessor(MetaLevel, resourceFactory);
            ResourceFeeder = new ResourceFeeder(config.data.resourceFeeder, gamingState, MetaLevel, bathyscapheModule, resourceFactory);
            BigResourceFeeder = new BigResourceFeeder(config.data.bigResourceFeeder, gamingState, MetaLevel, bathyscapheModule, resourceFactory);

            Debug.LogFormat("Level: {0}", Level.Id);
        }
        
        public Level Level { get { return level.Value; } private set { level.Value = value; } }
        
        public bool CurrentLevelIsInfinite { get { return Level is InfiniteLevel; } }

        public MetaLevel MetaLevel { get; private set; }
        public ResourceProcessor ResourceProcessor { get; private set; }
        public ResourceFeeder ResourceFeeder { get; private set; }
        public BigResourceFeeder BigResourceFeeder { get; private set; }

        public IObservable<Level> OnLevelChanged { get { return level; } }

        /// <summary>
        /// Returns false unless the current level is completed. Otherwise it advances and
        /// refreshes, then returns true.
        /// </summary>
        public bool ValidateLevel()
        {
            if (Level == null || !Level.IsCompleted)
                return false;

            CreateNextLevel();
            UpdateLevel();

            return true;
        }

        /// <summary>
        /// Moves only forward. An id at or below the current one is ignored. An id above it that is
        /// missing from config turns the current level infinite with zero meters.
        /// </summary>
        public void ReplaceBasicParameters(JSONNode data)
        {
            if (data[levelKey].Tag == JSONNodeType.None)
                return;

            int idLevel = data[levelKey].AsInt;

            // Не применяем сохранение, т.к. оно не актуально
            if (Level.Id >= idLevel)
                return;

            foreach (var levelBase in sortedLevelsBase)
            {
                if (levelBase.Id == idLevel)
                {
                    Level = new StandartLevel(levelBase);
                    UpdateLevel();
                    return;
                }
            }

            Level = new InfiniteLevel(Level);
            UpdateLevel();
        }

        JSONNode IEncodable.ToJSON()
        {
            return new JSONObject { { levelKey, ((IEncodable)Level).ToJSON() } };
        }

        private void UpdateLevel()
        {
            MetaLevel.ReadMetaStateFromLevel(Level);

            Debug.LogFormat("Level: {0}", Level.Id);

            ResourceFeeder.Update();
        }

        /// <summary>
        /// Picks the first config level with an id above the current one. If none exists, an
        /// InfiniteLevel is built on the current level's data with zero meters.
        /// </summary>
        private void CreateNextLevel()
        {
            if (Level == null)
                return;

            foreach (var levelBase in sortedLevelsBase)
            {
                if (levelBase.Id <= Level.Id)
                    continue;

                Level = new StandartLevel(levelBase);
                return;
            }

            Level = new InfiniteLevel(Level);
        }

        /// <summary>
        /// For example, an infinite save on level 10 with 500 m moved, where config now has 11
        /// (work 300) and 12 (work 400): 500 − 300 = 200 is still positive, then 200 − 400 = −200,
        /// so level 12 is built with 200 as its second argument. With 800 m moved instead, 100 m
        /// remains after both, and an InfiniteLevel on the last config level keeps 100 m.
        /// </summary>
        private void TryToDisableInfinityLevel()
        {
            var infiniteLevel = Level as InfiniteLevel;

            if (infiniteLevel == null)
                return;

            var metersMoved = infiniteLevel.MetersMoved;

            foreach (var levelBase in sortedLevelsBase)
            {
                if (levelBase.Id <= infiniteLevel.Id)
                    continue;

                metersMoved -= levelBase.work;
                if (metersMoved > 0)
                {
                    continue;
                }

                // metersMoved <= 0
                float progress = -(float)metersMoved;

                Level = new StandartLevel(levelBase, progress);
                return;
            }

            Level = new InfiniteLevel(sortedLevelsBase[sortedLevelsBase.Count - 1], metersMoved);
        }        
    }
}
