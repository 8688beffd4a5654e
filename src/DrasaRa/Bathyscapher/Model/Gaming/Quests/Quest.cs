using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using UniRx;
using TorroLor;
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Saving;
using TorroLor.Utils.Collections;
using System;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{

    /// <summary>
	/// Квест.
	/// </summary>
	public class Quest : IEncodable
    {

        #region Класи

        /// <summary>
        /// Базова конфігурація квеста
        /// </summary>
        public class Base : BaseEntity, IComparable<Base>
        {
            #region Конструктори

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="json">Данні для внесення в поля класу.</param>
            public Base(JSONNode json) : base(json)
            {
                flags = json["flags"].AsInt;
                JSONArray jsonTasks = json["tasks"].AsArray;
                List<Task> tasks = new List<Task>();
                for (int i = 0; i < jsonTasks.Count; i++)
                {
                    Task task = Task.Builder.FromJSON(jsonTasks[i]);
                    // Tasks the builder returns as null are skipped, so the count and indexes of
                    // tasks can differ from those of the JSON array.
                    if (task != null)
                    {
                        tasks.Add(task);
                    }
                }
                this.tasks = tasks.ToImmutable();
            }

            #endregion

            #region Публічні поля

            /// <summary>
            /// Очередь заданий.
            /// </summary>
            public readonly IList<Task> tasks;

            public readonly int flags;

            #endregion

            #region Приватні методи

            /// <summary>
            /// Відлік.
            /// </summary>
            int IComparable<Base>.CompareTo(Base other)
            {
                // Sorts by ascending Id. Subtraction can overflow only for ids far apart that are
                // near the ends of the int range.
                return Id - other.Id;
            }

            #endregion
        }

        #endregion

        #region Константи

        /// <summary>
        /// Ключ для отримання занчення кеша по черзі.
        /// </summary>
        private const string tasksKey = "tsks";

        /// <summary>
        /// Ключ для отримання значення кеша по id поточного квеста.
        /// </summary>
        private const string currentQuestIdKey = "id";

        #endregion

        #region Поля

        /// <summary>
        /// Базові данні для квеста.
        /// </summary>
        private Base baseData;

        /// <summary>
        /// Черга завдань.
        /// </summary>
        private List<Task> tasks = new List<Task>();

        /// <summary>
        /// Чи закінчено квест?
        /// </summary>
        private bool completed;

        /// <summary>
        /// Потік для підписки на сигнал про виконання завдань.
        /// </summary>
        private Subject<Null> onCompleted = new Subject<Null>();

        #endregion

        #region Підписки

        /// <summary>
        /// Підписка.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();
        #endregion

        #region Конструктори

        /// <summary>
        /// Конструктор для квестів з черг задач.
        /// </summary>
        public Quest(
            IGamingState gamingState,
            Base baseData,
            JSONNode saveData = null)
        {
            this.baseData = baseData;

            // Starts as true and is cleared by any unfinished task, so a quest with no tasks
            // counts as done at once.
            completed = true;
            for (int i = 0; i < baseData.tasks.Count; i++)
            {
                // Saved task entries are matched to baseData.tasks by position, so a changed task
                // list in the config will pair saves with the wrong tasks.
                var task = saveData != null ?
                    Task.Builder.CloneTask(baseData.tasks, saveData[tasksKey].AsArray[i]) :
                    Task.Builder.CloneTask(baseData.tasks, null, i);

                if (task != null)
                {
                    tasks.Add(task);
                    task.StartTask(gamingState);
                    if (!task.Completed)
                    {
                        completed = false;
                    }
                    task.OnCompleted.Subscribe(_ => OnTaskCompleted()).AddTo(subscription);
                }
            }
            
            // A quest that is already complete drops its task subscriptions, and its OnCompleted
            // signal does not fire for a state that was loaded.
            if(completed) RxUtils.SafeUnsubscribe(ref subscription);
        }
        #endregion

        #region Властивості

        /// <summary>
        /// Чи закінчений квест?
        /// </summary>
        public bool Completed
        {
            get { return completed; }
            set
            {
                // Assigning the same value does nothing, so the completion signal fires only on a
                // change to true.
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

        /// <summary>
        /// поточні завдання.
        /// </summary>
        public List<Task> CurrentTasks
        {
            get { return tasks; }
        }

        /// <summary>
        /// Базові данні квеста.
        /// </summary>
        public Base BaseData
        {
            get { return baseData; }
        }

        /// <summary>
        /// Сигнал для підписки на виконання всіх задач.
        /// </summary>
        public IObservable<Null> OnCompleted
        {
            get { return onCompleted; }
        }
        #endregion

        #region Публічні методи

        /// <summary>
        /// Перетворити об'єкт у дані, що можуть використовуватись програмною мовою JavaScript Object Notation Data Interchange (JSON).
        /// </summary>
        /// <returns>Дані в форматі JSON</returns>
        public JSONNode ToJSON()
        {
            JSONObject json = new JSONObject();
            json[currentQuestIdKey] = baseData.Id;
            JSONArray jsonTasks = new JSONArray();
            json[tasksKey] = jsonTasks;
            foreach (var task in tasks)
            {
                jsonTasks.Add(task.ToJSON());
            }
            return json;
        }

        #endregion

        #region Приватні методи

        /// <summary>
        /// Перевірка виконання завдань.
        /// </summary>
        private void OnTaskCompleted()
        {
            // Runs after any task finishes, but the quest completes only once every task is done.
            bool allCompleted = true;
            foreach (var task in tasks)
            {
                if (!task.Completed)
                {
                    allCompleted = false;
                }
            }

            if (allCompleted)
            {
                Completed = true;
            }

        }
        #endregion
    }
}
