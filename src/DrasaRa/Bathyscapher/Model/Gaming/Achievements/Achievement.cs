/*
 * Abstract base for one achievement. It takes its id and name from parsed configuration and lets a
 * subclass subscribe to game events through RegisterEvents. When the subclass calls Unlock,
 * ProcessUnlock cleanup runs first; then the achievement emits itself on OnAchievementUnlocked and
 * completes that stream.
 */
using System;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using UniRx;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
    public abstract class Achievement : IAchievement
    {
        public class Base : BaseEntity
        {
            public readonly string name;
            public Base(JSONNode node)
                :base (node)
            {
                name = node["name"].Value;
            }
        }
        
        private Subject<Achievement> onAchievementUnlocked = new Subject<Achievement>();

        public Achievement(Base baseData)
        {
            Id = baseData.Id;
            Name = baseData.name;
        }
        
        public int Id { get; private set; }
        public string Name { get; private set; }

        public IObservable<Achievement> OnAchievementUnlocked
        {
            get { return onAchievementUnlocked; }
        }

        public abstract void RegisterEvents(IEventsContainer eventsContainer);

        protected void Unlock()
        {
            // Cleanup runs before any listener hears of the unlock, so a subclass can drop its
            // event subscriptions first.
            ProcessUnlock();
            onAchievementUnlocked.OnNext(this);
            onAchievementUnlocked.OnCompleted();
        }

        protected virtual void ProcessUnlock()
        {
        }
    }
}
