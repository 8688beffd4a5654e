/*
 * Provides an asset, created from the asset menu, that maps each TaskType to its display settings.
 * Each row holds a description localization key, an icon sprite name and a flag saying whether the
 * task's amount is shown. GetByType returns the row for a given type.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Quests;
using UnityEngine;


namespace DrasaRa.Bathyscapher.ViewModel.UI
{
    [CreateAssetMenu(menuName = "TasksContainer", fileName = "TasksContainer")]
    public class TasksContainer : ScriptableObject
    {
        /// <summary>
        /// Holds one task type's settings. The values are set only through Unity serialization,
        /// because the class has no setters.
        /// </summary>
        [Serializable]
        public class ResourceTask
        {
            [SerializeField]
            private TaskType type;

            [SerializeField]
            private string descriptionKey;

            [SerializeField]
            private string iconSpriteName;

            /// <summary>
            /// Decides whether the UI shows the task's amount next to its description.
            /// </summary>
            [SerializeField]
            private bool showAmount;

            public TaskType Type
            {
                get
                {
                    return type;
                }
            }

            public string DescriptionKey
            {
                get
                {
                    return descriptionKey;
                }
            }

            public string IconSpriteName
            {
                get
                {
                    return iconSpriteName;
                }
            }

            public bool ShowAmount
            {
                get
                {
                    return showAmount;
                }
            }
        }

        /// <summary>
        /// Holds the rows searched by GetByType in array order.
        /// </summary>
        [SerializeField]
        private ResourceTask[] tasksData;

        /// <summary>
        /// The first matching row wins, and a missing type returns null.
        /// </summary>
        public ResourceTask GetByType(TaskType type)
        {
            foreach (var bd in tasksData)
            {
                if (bd.Type == type)
                {
                    return bd;
                }
            }

            return null;
        }
    }
}
