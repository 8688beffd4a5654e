/*
 * Per-item caching progress, with internal setters so the manager can update one instance between
 * events.
 */
using System;

namespace TorroLor.Bundler
{
    public class CachingStatusEventArgs : EventArgs
    {
        public CachingStatusEventArgs(int itemIndex, float itemProgress)
        {
            ItemIndex = itemIndex;
            ItemProgress = itemProgress;
        }

        public int ItemIndex { get; internal set; }

        public float ItemProgress { get; internal set; }
    }
}
