/*
 * Walks a list of bundles one at a time, loading each with a LoadBundleRequest and unloading it
 * again once that load succeeds. The first Load call starts the work as a coroutine on the given
 * MonoBehaviour through the nested yield instruction, and later calls return that same
 * instruction. The coroutine writes Current, CurrentProgress and the final IsSuccess or IsFailed
 * for callers to poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TorroLor.Bundler
{
    public class LoadCacheRequest : IDisposable
    {
        private class LoadCacheAsync : CustomYieldInstruction
        {
            private LoadCacheRequest request;

            public LoadCacheAsync(LoadCacheRequest request)
            {
                this.request = request;
                request.behaviour.StartCoroutine(Load());
            }

            public override bool keepWaiting => !request.IsFinished;

            private IEnumerator Load()
            {
                request.Current = 0;
                // An empty or null list skips the loop and succeeds at once. With three items
                // where the second fails, Current stops at 1 and IsFailed is set.
                while (request.Current < request.Count)
                {
                    request.CurrentProgress = 0f;
                    var loadRequest = new LoadBundleRequest(request.behaviour, request.infoList[request.Current]);
                    loadRequest.Load();
                    yield return null;
                    while (!loadRequest.IsFinished)
                    {
                        request.CurrentProgress = loadRequest.Progress;
                        yield return null;
                    }

                    if (loadRequest.IsSuccess)
                    {
                        // The loaded bundle is released right away, together with its objects,
                        // before the next item starts.
                        loadRequest.ProxyBundle.Unload(true);
                    }
                    else
                    {
                        request.IsFailed = true;
                        // The first failure ends the run: later items are not tried, and IsSuccess
                        // stays false.
                        yield break;
                    }
                    yield return null;
                    request.Current++;
                }

                request.IsSuccess = true;
            }
        }
        #region fields

        private MonoBehaviour behaviour;
        private List<BundleInfo> infoList;
        private LoadCacheAsync operation;
        private bool disposed;

        #endregion

        #region ctors

        internal LoadCacheRequest(MonoBehaviour behaviour, List<BundleInfo> infoList)
        {
            this.behaviour = behaviour;
            this.infoList = infoList;
        }

        #endregion

        #region interface

        public bool IsSuccess { get; private set; }
        public bool IsFailed { get; private set; }
        public bool IsFinished => IsSuccess || IsFailed;
        public int Current { get; private set; }
        public int Count => infoList?.Count ?? 0;
        public float CurrentProgress { get; private set; }

        #endregion

        #region core logic

        public void Dispose()
        {
            disposed = true;
            operation = null;
        }

        public IEnumerator Load()
        {
            // After Dispose, no instruction is returned, and a coroutine yielding that result
            // resumes on the next frame.
            if (disposed)
            {
                return null;
            }

            if (operation == null)
            {
                operation = new LoadCacheAsync(this);
            }

            return operation;
        }

        #endregion
    }
}
