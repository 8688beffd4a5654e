using System;

namespace TorroLor.Bundler
{
    /// <summary>
    /// State of a cache preparation run: sent once with inProgress true when it starts, and once
    /// with false when it ends, carrying the error if it failed.
    /// </summary>
    public class BundlerEventArgs : EventArgs
    {
        private readonly string error;

        public BundlerEventArgs(bool inProgress, string error)
        {
            IsFinished = !inProgress;
            this.error = error;
        }

        public bool IsFinished { get; }

        public bool HasError => error != null;
    }
}
