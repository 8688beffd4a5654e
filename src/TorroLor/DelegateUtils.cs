namespace TorroLor
{
	/// <summary>
	/// Invokes a callback only if one was given, so callers may pass null for any callback.
	/// </summary>
	public static class DelegateUtils
	{
		public static void SafeInvoke(this Block block)
		{
			if (block != null)
			{
				block();
			}
		}

		public static void SafeInvoke<T>(this Block<T> block, T arg)
		{
			if (block != null)
			{
				block(arg);
			}
		}

		public static void SafeInvoke<T1, T2>(this Block<T1, T2> block, T1 arg1, T2 arg2)
		{
			if (block != null)
			{
				block(arg1, arg2);
			}
		}

		/// <summary>
		/// With no details the failure is reported with the common code -1 and no message.
		/// </summary>
		public static void SafeInvoke(this FailBlock block)
		{
			SafeInvoke(block, -1L, null);
		}

		public static void SafeInvoke(this FailBlock block, long errorCode, string message)
		{
			if (block != null)
			{
				block(errorCode, message);
			}
		}
	}
}
