using System;

namespace TorroLor.GameCore.Features
{
    /// <summary>
    /// Base of every framework feature. The storage starts features one after another through
    /// Initialize; each feature reports the end of its start with Initialized or NotInitialized and
    /// then calls the success or fail callback it was given.
    /// </summary>
    public abstract class Feature : IComparable<Feature>, IComparable
    {
        protected readonly int priority;
        protected readonly string name;

        private InitializeState state;

        protected Feature(int priority, string name)
        {
            this.priority = priority;
            this.name = name;
        }

        /// <summary>
        /// A feature that has already started (for example before a later feature failed and the
        /// storage is started again) reports success at once and does not run its start twice.
        /// </summary>
        internal void Initialize(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            if (state == InitializeState.Initialized)
            {
                DelegateUtils.SafeInvoke(onSuccess);
                return;
            }
            state = InitializeState.Initializing;
            InitProcess(initData, onSuccess, onFail);
        }

        protected abstract void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail);

        protected void Initialized()
        {
            state = InitializeState.Initialized;
        }

        protected void NotInitialized()
        {
            state = InitializeState.NotInitialized;
        }

        public int CompareTo(Feature other)
        {
            return other == null ? -1 : priority.CompareTo(other.priority);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as Feature);
        }
    }
}
