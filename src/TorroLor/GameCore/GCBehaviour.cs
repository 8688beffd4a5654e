/*
 * MonoBehaviour that survives scene loads, starts BBGC on the first Awake, starts and reports on
 * the ResourceCache list set in the inspector, and serves as the IAppEvents hub. Listeners for
 * pause, resume and quit are kept in priority order. The pause and resume lists are marked stale
 * when a listener is added and sorted at the next dispatch, while the quit list is sorted as soon
 * as a listener is added. Unity's OnApplicationPause and OnApplicationQuit messages drive the
 * dispatch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TorroLor.GameCore.AppEvents;
using TorroLor.Resolutor;
using TorroLor.Bundler;
using UnityEngine;

namespace TorroLor.GameCore
{
    public class GCBehaviour : MonoBehaviour, IAppEvents
    {
        [SerializeField]
        private GCConfig config;

        [SerializeField]
        private ResourceCache[] waitingCache;

        /// <summary>
        /// True when the array is missing or every non-null cache reports Initialized; null slots
        /// never block readiness.
        /// </summary>
        public bool IsCacheReady
        {
            get
            {
                if (waitingCache == null)
                {
                    return true;
                }
                for (int i = 0; i < waitingCache.Length; i++)
                {
                    var cache = waitingCache[i];
                    if (cache == null)
                    {
                        continue;
                    }
                    if (!cache.Initialized)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike IsCacheReady, a failed cache counts as processed, because only the Idle and
        /// Initialising states return false. For example one Initialising and one InitializeFailed
        /// cache give false, while two failed caches give true.
        /// </summary>
        public bool IsAllCacheProcessed
        {
            get
            {
                if (waitingCache == null)
                {
                    return true;
                }
                for (int i = 0; i < waitingCache.Length; i++)
                {
                    var cache = waitingCache[i];
                    if (cache == null)
                    {
                        continue;
                    }
                    if (cache.State == CacheState.Initialising)
                    {
                        return false;
                    }
                    if (cache.State == CacheState.Idle)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any non-null cache in InitializeFailed makes this true; a missing array counts as having
        /// no errors.
        /// </summary>
        public bool IsHasErrors
        {
            get
            {
                if (waitingCache == null)
                {
                    return false;
                }
                for (int i = 0; i < waitingCache.Length; i++)
                {
                    var cache = waitingCache[i];
                    if (cache == null)
                    {
                        continue;
                    }
                    if (cache.State == CacheState.InitializeFailed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void Awake()
        {
            // Kept across scene loads; InternalInit runs only while BBGC reports that it has not
            // yet been initialised.
            DontDestroyOnLoad(this);
            if (!BBGC.IsInternalInitiated)
            {
                BBGC.InternalInit(config, this);
            }
        }

        internal void LoadCache()
        {
            if (waitingCache == null)
            {
                return;
            }
            for (int i = 0; i < waitingCache.Length; i++)
            {
                var cache = waitingCache[i];
                if (cache == null)
                {
                    continue;
                }
                // Only caches not yet Initialized are started; null slots are skipped.
                if (!cache.Initialized)
                {
                    cache.Initialize();
                }
            }
        }

        /// <summary>
        /// Joins the error message of each failed cache, one per line, and changes no cache state,
        /// so calling it again returns the same text until the states change.
        /// </summary>
        internal string TakeErrors()
        {
            if (waitingCache == null)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            
            for (int i = 0; i < waitingCache.Length; i++)
            {
                var cache = waitingCache[i];
                if (cache == null)
                {
                    continue;
                }
                if (cache.State != CacheState.InitializeFailed)
                {
                    continue;
                }
                builder.AppendLine(cache.ErrorMessage);
            }
            return builder.ToString();
        }


        #region app events

        private List<IAppPauseListener> pauseListeners = new List<IAppPauseListener>();
        /// <summary>
        /// False after an add, which means the list must be sorted again before the next pause
        /// dispatch.
        /// </summary>
        private bool pauseListenersValid;
        private AppEventPriorityComparer<IAppPauseListener> pauseComparer = new AppEventPriorityComparer<IAppPauseListener>();

        private List<IAppResumeListener> resumeListeners = new List<IAppResumeListener>();
        private bool resumeListenersValid;
        private AppEventPriorityComparer<IAppResumeListener> resumeComparer = new AppEventPriorityComparer<IAppResumeListener>();

        /// <summary>
        /// The quit list needs no validity flag because it is sorted again on every successful add.
        /// </summary>
        private List<IAppQuitListener> quitListeners = new List<IAppQuitListener>();
        private AppEventPriorityComparer<IAppQuitListener> quitComparer = new AppEventPriorityComparer<IAppQuitListener>();

        bool IAppEvents.AddAppPauseListener(IAppPauseListener listener)
        {
            bool added = AddListenerToList(listener, pauseListeners);
            if (added)
            {
                // Sorting waits for the next pause, so many registrations cost a single sort.
                pauseListenersValid = false;
            }
            return added;
        }

        /// <summary>
        /// Removing an item keeps the others in order, so the list needs no new sort.
        /// </summary>
        bool IAppEvents.RemoveAppPauseListener(IAppPauseListener listener)
        {
            return RemoveListenerFromList(listener, pauseListeners);
        }

        bool IAppEvents.AddAppResumeListener(IAppResumeListener listener)
        {
            bool added = AddListenerToList(listener, resumeListeners);
            if (added)
            {
                resumeListenersValid = false;
            }
            return added;
        }

        bool IAppEvents.RemoveAppResumeListener(IAppResumeListener listener)
        {
            return RemoveListenerFromList(listener, resumeListeners);
        }

        bool IAppEvents.AddAppQuitListener(IAppQuitListener listener)
        {
            bool added = AddListenerToList(listener, quitListeners);
            if (added)
            {
                // Passing false forces the sort to happen right away.
                ValidateListIfNeeded(quitListeners, quitComparer, false);
            }
            return added;
        }

        bool IAppEvents.RemoveAppQuitListener(IAppQuitListener listener)
        {
            return RemoveListenerFromList(listener, quitListeners);
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                // The list is sorted and trimmed first, then marked valid, so later pauses skip
                // the sort until another listener is added.
                ValidateListIfNeeded(pauseListeners, pauseComparer, pauseListenersValid);
                pauseListenersValid = true;
                for (int i = 0; i < pauseListeners.Count; i++)
                {
                    pauseListeners[i].OnAppPaused();
                }
            }
            else
            {
                // The resume path mirrors the pause path, with its own list and flag.
                ValidateListIfNeeded(resumeListeners, resumeComparer, resumeListenersValid);
                resumeListenersValid = true;
                for (int i = 0; i < resumeListeners.Count; i++)
                {
                    resumeListeners[i].OnAppResumed();
                }
            }
        }

        private void OnApplicationQuit()
        {
            // Null entries are skipped here because the quit list is trimmed of nulls only when a
            // listener is added.
            for (int i = 0; i < quitListeners.Count; i++)
            {
                var listener = quitListeners[i];
                if (listener != null)
                {
                    listener.OnAppQuit();
                }
            }
        }

        /// <summary>
        /// Rejects null and any listener already in the list and returns false, so callers leave
        /// the sort state alone.
        /// </summary>
        private bool AddListenerToList<TListener>(TListener listener, List<TListener> list) where TListener : class
        {
            if (listener == null)
            {
                return false;
            }
            if (list.Contains(listener))
            {
                return false;
            }
            list.Add(listener);
            return true;
        }

        private bool RemoveListenerFromList<TListener>(TListener listener, List<TListener> list) where TListener : class
        {
            return list.Remove(listener);
        }

        /// <summary>
        /// Does nothing when the list is marked valid. Otherwise it sorts with the priority
        /// comparer, then removes null entries from the end of the list, stopping at the first
        /// non-null one from the back.
        /// </summary>
        private void ValidateListIfNeeded<T>(List<T> list, AppEventPriorityComparer<T> comparer, bool listValid)
            where T : IAppEventPriority
        {
            if (listValid)
            {
                return;
            }
            list.Sort(comparer);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var listener = list[i];
                if (listener == null)
                {
                    list.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
        }

        #endregion
    }
}
