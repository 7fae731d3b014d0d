/*
 * Static wrappers that forward a message to Unity's Debug.Log, LogError or LogWarning at the
 * matching severity.
 */
using UnityEngine;

namespace TORLAVAN
{
	public class DebugUtility
	{
		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}

		public static void LogWarning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}
	}
}
