/*
 * Unlocks when a resource whose id is encoded in the achievement's name appears, then drops its
 * event subscription.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
    public sealed class ResourceAchievement : Achievement
    {
        public const string achievementName = "RESOURCE_APPEARED_";
        
        public readonly int resourceId;
        private IDisposable subscription;
        
        public ResourceAchievement(Base baseData) 
            : base(baseData)
        {
            // A name of RESOURCE_APPEARED_12 yields resource id 12; int.Parse throws if the
            // remainder is not an integer.
            string stringId = Name.Replace(achievementName, string.Empty);
            resourceId = int.Parse(stringId);
        }

        public override void RegisterEvents(IEventsContainer eventsContainer)
        {
            // Only resources whose Id matches trigger Unlock; other events pass through unseen.
            subscription = eventsContainer.OnNewResource
                .Where(r => r.Id == resourceId)
                .Subscribe(_ => Unlock());
        }

        protected override void ProcessUnlock()
        {
            subscription.SafeUnsubscribe();
        }
    }
}
