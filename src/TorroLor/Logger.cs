using SimpleJSON;
using TorroLor.RENRIREN.Utils;
using UnityEngine;

namespace TorroLor
{
	/// <summary>
	/// Framework log over UnityEngine.Debug. Messages, formats and requests are written only while
	/// Verbose is on; errors and warnings always are.
	/// </summary>
	public static class Logger
	{
		public static bool Verbose { get; set; }

		public static void LogMessage(string message)
		{
			if (Verbose)
			{
				Debug.Log(message);
			}
		}

		public static void LogFormat(string format, params object[] args)
		{
			if (Verbose)
			{
				Debug.Log(string.Format(format, args));
			}
		}

		/// <summary>
		/// Shaped as a FailBlock, so it can be passed where a failure callback is expected.
		/// </summary>
		public static void LogError(long code, string message)
		{
			Debug.LogError($"Error {code}: {message}");
		}

		public static void LogError(FailCode code, string message)
		{
			LogError((long)code, message);
		}

		public static void LogRequest(string path, JSONNode data)
		{
			if (Verbose)
			{
				Debug.Log($"Request {path}: {data}");
			}
		}

		public static void Warning(string tag, string message)
		{
			Debug.LogWarning($"{tag}: {message}");
		}
	}
}
