using System.Collections.Generic;

namespace TorroLor.GameCore.AppEvents
{
    /// <summary>
    /// Sorts listeners by ascending Priority (Chronometer -10 first) and puts null entries last,
    /// where GCBehaviour trims them off.
    /// </summary>
    public class AppEventPriorityComparer<T> : IComparer<T>
        where T : IAppEventPriority
    {
        public int Compare(T x, T y)
        {
            if (x == null)
            {
                return y == null ? 0 : 1;
            }
            if (y == null)
            {
                return -1;
            }
            return x.Priority.CompareTo(y.Priority);
        }
    }
}
