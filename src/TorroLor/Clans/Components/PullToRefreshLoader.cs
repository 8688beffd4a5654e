/*
 * Feedback contract that PullToRefresh drives: pull progress from 0 to 1, refresh start and
 * refresh finish.
 */
using UnityEngine;

namespace TorroLor.Clans.Components
{
    abstract class PullToRefreshLoader : MonoBehaviour
    {
        internal abstract void SetRefreshReady(float value);
        internal abstract void OnStartRefresh();
        internal abstract void OnFinishRefresh();
    }
}
