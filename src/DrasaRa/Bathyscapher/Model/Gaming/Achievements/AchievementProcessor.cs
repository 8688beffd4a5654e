/*
 * Holds every buildable achievement in either a not-received or a received list and moves an
 * achievement across exactly once. The constructor builds the achievements and replays saved ids.
 * PostInit must then be called to hook each pending achievement to resource events and to its own
 * unlock stream. Already appeared resources are pushed through the same event stream as new ones,
 * so achievements earned before the hook-up still unlock. ToJSON saves the received ids under the
 * same key the constructor reads.
 */
using System;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Saving;
using UniRx;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
    public class AchievementProcessor : IEncodable, IPostInitiable, IEventsContainer
    {
        private const string receivedKey = "rcvd";
        
        private GamingState state;
        private bool initiated;
        private IObservable<Resource> onNewResource;
        private List<Achievement> received = new List<Achievement>();
        private List<Achievement> notReceived = new List<Achievement>();

        private Subject<IAchievement> onAchievementReceived = new Subject<IAchievement>();
        
        public AchievementProcessor(AchievementsDataContainer dataContainer, 
            JSONNode saveData, GamingState state)
        {
            this.state = state;
            foreach (var baseData in dataContainer)
            {
                var achievement = AchievementBuilder.Build(baseData);

                if (achievement == null)
                    continue;
                
                notReceived.Add(achievement);
            }
            // Without save data every achievement stays pending.
            if (saveData == null)
                return;
            var rcvd = saveData[receivedKey].AsArray;
            for (int i = 0; i < rcvd.Count; i++)
            {
                int achievementId = rcvd[i].AsInt;
                // Saved ids that are unknown or repeated find nothing in notReceived and are
                // ignored. These unlocks emit on onAchievementReceived before any outside code can
                // have subscribed, since the constructor has not returned yet.
                UnlockAchievement(achievementId);
            }
        }

        public IObservable<IAchievement> OnAchievementReceived
        {
            get { return onAchievementReceived; }
        }
        
        IObservable<Resource> IEventsContainer.OnNewResource
        {
            get { return onNewResource; }
        }
        
        /// <summary>
        /// Linear scan of the received list by id; false for any id never unlocked.
        /// </summary>
        public bool IsAchievementReceived(int achievementId)
        {
            for (int i = 0; i < received.Count; i++)
            {
                if (received[i].Id == achievementId)
                    return true;
            }
            return false;
        }

        void IPostInitiable.PostInit()
        {
            // The guard keeps a second call from registering events and subscribing to unlocks
            // twice.
            if (initiated)
                return;
            
            initiated = true;
            
            // One-shot stream for resources that appeared before this call. Merge keeps the
            // combined stream alive after it completes, because the storage stream still runs.
            var oldResourceCheckEvent = new Subject<Resource>();
            onNewResource = Observable.Merge(oldResourceCheckEvent, state.BathyscapheModule.ResourceStorage.OnNewResource);
            foreach (var achievement in notReceived)
            {
                achievement.RegisterEvents(this);
                // Each unlock feeds back into UnlockAchievement, which moves the achievement to
                // received.
                achievement.OnAchievementUnlocked.Subscribe(UnlockAchievement);
            }
            // Runs only after every achievement has subscribed, because a Subject does not replay
            // values pushed before a subscription.
            CheckResources(oldResourceCheckEvent);
        }

        JSONNode IEncodable.ToJSON()
        {
            var node = new JSONObject();
            var rcvd = new JSONArray();
            node[receivedKey] = rcvd;
            for (int i = 0; i < received.Count; i++)
            {
                var achievement = received[i];
                rcvd[i] = achievement.Id;
            }
            return node;
        }

        private void CheckResources(Subject<Resource> oldResourceCheckEvent)
        {
            var resources = state.BathyscapheModule.ResourceStorage.AppearedResources;
            foreach (var resource in resources)
            {
                oldResourceCheckEvent.OnNext(resource);
            }
            oldResourceCheckEvent.OnCompleted();
        }
        
        private void UnlockAchievement(Achievement achievement)
        {
            if (achievement == null)
                return;
            
            // Remove fails for an achievement that is already received or unknown, so repeated
            // unlocks neither duplicate entries nor re-emit.
            if (!notReceived.Remove(achievement))
                return;
            
            received.Add(achievement);
            
            onAchievementReceived.OnNext(achievement);
        }

        /// <summary>
        /// Finds the first pending achievement with this id; if none exists, null goes on to the
        /// overload, which ignores it.
        /// </summary>
        private void UnlockAchievement(int id)
        {
            Achievement achievement = null;
            var count = notReceived.Count;
            for (int i = 0; i < count; i++)
            {
                if (notReceived[i].Id != id)
                    continue;
                achievement = notReceived[i];
                break;
            }
            UnlockAchievement(achievement);
        }
    }
}
