/*
 * Defers Resources.UnloadUnusedAssets while any blocker object is registered. Each RequestUnload
 * adds to a pending count and tries to unload. UnblockUnload retries, so a deferred unload runs
 * once the last blocker is removed, and the count then resets to zero. Blockers are held in a
 * HashSet, so adding one twice registers it once.
 */
using UnityEngine;
using System.Collections.Generic;
namespace TorroLor
{
	public static class ResourceUnloadManager
	{
		private static int unloadRequestCount = 0;
		private static HashSet<object> unloadBlockers = new HashSet<object>();

		public static void RequestUnload()
		{
			unloadRequestCount++;
			TryUnload();
		}

		public static void BlockUnload(object blocker)
		{
			if (null == blocker)
				return;

			if(null == unloadBlockers)
				unloadBlockers = new HashSet<object>();

			unloadBlockers.Add(blocker);
		}

		public static void UnblockUnload(object blocker)
		{
			if(null != unloadBlockers)
				unloadBlockers.Remove(blocker);
			
			TryUnload();
		}

		private static void TryUnload()
		{
			// With no pending request, for example after UnblockUnload alone, nothing is unloaded.
			if (unloadRequestCount <= 0)
				return;
			
			if (unloadRequestCount >= 3) 
				ClearBlockers();

			if (null != unloadBlockers && unloadBlockers.Count > 0)
				return;

			// Every request gathered while blocked is answered by this single unload.
			unloadRequestCount = 0;
			Resources.UnloadUnusedAssets();
		}

		private static void ClearBlockers()
		{
			if (null == unloadBlockers || unloadBlockers.Count == 0) return;
			while(unloadBlockers.Remove(null)){}
		}	
	}
}
