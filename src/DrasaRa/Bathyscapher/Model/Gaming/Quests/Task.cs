/*
 * Abstract base for quest tasks, each holding an id and a TaskType read from its JSON definition,
 * a completion flag, and Rx subjects announcing completion and progress. Builder.FromJSON turns
 * definition JSON into the matching subclass. Builder.CloneTask copies such a definition into a
 * fresh instance, optionally restoring progress from a save through ReadSave. Subclasses subscribe
 * to game events in StartTask, collect those subscriptions in subscription, set Completed when
 * their condition is met, and supply saved state through ToJSONData and ReadSave.
 */
using System;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public abstract class Task : IEncodable
    {

        #region Fields
        private const string idKey = "id";
        private const string typeKey = "type";
        protected const string dataKey = "data";
        
        /// <summary>
        /// Writing this field directly, as MakeDetailTask does, marks a task finished without
        /// emitting OnCompleted.
        /// </summary>
        protected bool completed;
        public readonly TaskType type;
        public readonly int id;
        #endregion

        #region Constructors
        protected Task(JSONNode json)
        {
            // Read the same way Builder.FromJSON reads it, so the subclass chosen there matches
            // type.
            type = (TaskType)json[typeKey].AsInt;
            id = json[idKey].AsInt;
        }

        protected Task(Task task)
        {
            id = task.id;
            type = task.type;
        }
        #endregion

        #region Properties
        public IObservable<TorroLor.Null> OnCompleted
        {
            get { return onCompleted; }
        }

        public IObservable<TorroLor.Null> OnUpdate
        {
            get { return onUpdate; }
        }
        /// <summary>
        /// Progress from 0 to 1, where tasks that do not override this report 0.
        /// </summary>
        public virtual float Percent
        {
            get { return 0; }
        }

        public bool Completed
        {
            get { return completed; }
            // Only a change from false to true emits OnCompleted. Setting the same value again
            // does nothing, and setting false clears the flag with no event.
            set
            {
                if (completed == value)
                {
                    return;
                }
                completed = value;
                if (completed)
                {
                    onCompleted.OnNext(null);
                }
            }
        }
        #endregion

        #region Serialization
        public virtual JSONNode ToJSON()
        {
            // Saved shape is id, type and the subclass's data node, which is null for tasks with
            // nothing to save.
            return new JSONObject { [idKey] = id, [typeKey] = (int)type, [dataKey] = ToJSONData() };
        }

        protected virtual JSONNode ToJSONData()
        {
            return null;
        }

        /// <summary>
        /// Does nothing by default, and subclasses that save data override it to read back the node
        /// written by ToJSONData.
        /// </summary>
        public virtual void ReadSave(JSONNode saveData)
        {

        }
        #endregion

        #region Subclasses

        public class Builder
        {
            #region Methods

            /// <summary>
            /// Maps the type field to a concrete task, and a null node or an unlisted type gives
            /// null.
            /// </summary>
            public static Task FromJSON(JSONNode json)
            {
                if (json == null)
                {
                    return null;
                }
                switch ((TaskType)json[typeKey].AsInt)
                {
                    case TaskType.MakeDetail:
                        return new MakeDetailTask(json);
                    case TaskType.BreakBoxes:
                        return new BreakBoxesTask(json);
                    case TaskType.UseBooster:
                        return new UseBoosterTask(json);
                    case TaskType.UseAdsEffects:
                        return new UseAdsEffectsTask(json);
                    case TaskType.ScrollLuckyWheel:
                        return new ScrollLuckyWheelTask(json);
                    case TaskType.TakeDailyBonus:
                        return new TakeDailyBonusTask(json);
                    case TaskType.SwimMiles:
                        return new SwimMilesTask(json);
                    case TaskType.OpenChests:
                        return new OpenChestsTask(json);
                    case TaskType.ShareBathyscaphe:
                        return new ShareBathyscapheTask(json);
                    case TaskType.DodgeRocks:
                        return new DodgeRocksTask(json);
                    case TaskType.MakeBathyscaphe:
                        return new MakeBathyscapheTask(json);
                    case TaskType.CollectResource:
                        return new CollectResourceTask(json);
                    case TaskType.CollectFlags:
                        return new CollectFlagsTask(json);
                    case TaskType.ArriveToLocation:
                        return new ArriveToLocationTask(json);
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Without saveData, id is an index into tasks rather than a task id. With saveData,
            /// the template whose id equals the saved id is used, and null is returned when none
            /// matches.
            /// </summary>
            public static Task CloneTask(System.Collections.Generic.IList<Task> tasks, JSONNode saveData = null, int id = 0)
            {
                Task temp = null;
                Task task = null;
                if (saveData == null)
                {
                    temp = tasks[id];
                }
                else
                {
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        if (saveData[idKey].AsInt == tasks[i].id)
                        {
                            temp = tasks[i];
                            break;
                        }
                    }
                }
                if (temp == null)
                {
                    return null;
                }
                // Each copy constructor casts temp to its own class, which matches for templates
                // built by FromJSON because both switches key on the same type.
                switch (temp.type)
                {
                    case TaskType.MakeDetail:
                        task = new MakeDetailTask(temp);
                        break;
                    case TaskType.BreakBoxes:
                        task = new BreakBoxesTask(temp);
                        break;
                    case TaskType.UseBooster:
                        task = new UseBoosterTask(temp);
                        break;
                    case TaskType.UseAdsEffects:
                        task = new UseAdsEffectsTask(temp);
                        break;
                    case TaskType.ScrollLuckyWheel:
                        task = new ScrollLuckyWheelTask(temp);
                        break;
                    case TaskType.TakeDailyBonus:
                        task = new TakeDailyBonusTask(temp);
                        break;
                    case TaskType.SwimMiles:
                        task = new SwimMilesTask(temp);
                        break;
                    case TaskType.OpenChests:
                        task = new OpenChestsTask(temp);
                        break;
                    case TaskType.ShareBathyscaphe:
                        task = new ShareBathyscapheTask(temp);
                        break;
                    case TaskType.DodgeRocks:
                        task = new DodgeRocksTask(temp);
                        break;
                    case TaskType.MakeBathyscaphe:
                        task = new MakeBathyscapheTask(temp);
                        break;
                    case TaskType.CollectResource:
                        task = new CollectResourceTask(temp);
                        break;
                    case TaskType.CollectFlags:
                        task = new CollectFlagsTask(temp);
                        break;
                    case TaskType.ArriveToLocation:
                        task = new ArriveToLocationTask(temp);
                        break;
                    default:
                        break;
                }
                // Only the saved data node goes to ReadSave, and id and type come from the
                // template.
                if (saveData != null)
                {
                    if (task != null)
                    {
                        task.ReadSave(saveData[dataKey]);
                    }
                }
                return task;
            }
            #endregion
        }
        #endregion

        #region Task
        /// <summary>
        /// Begins listening for the events that complete the task, using the event sources the
        /// gaming state provides.
        /// </summary>
        public abstract void StartTask(IGamingState gamingState);
        #endregion
        
        #region Fields
        /// <summary>
        /// onCompleted fires from the Completed setter, and subclasses push onUpdate on partial
        /// progress.
        /// </summary>
        protected Subject<TorroLor.Null> onCompleted = new Subject<TorroLor.Null>();
        protected Subject<TorroLor.Null> onUpdate = new Subject<TorroLor.Null>();
        /// <summary>
        /// Subclasses add their event subscriptions here and pass it to RxUtils.SafeUnsubscribe
        /// once they complete.
        /// </summary>
        protected CompositeDisposable subscription = new CompositeDisposable();
        #endregion
    }
}
