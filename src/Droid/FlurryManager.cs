using System.Collections.Generic;

using Flurry.Analytics;

namespace readit.Droid
{
	/// <summary>
	/// Hands each analytics call to the Flurry agent for the current activity.
	/// </summary>
	public static class FlurryManager
	{
		public const string API_KEY = "FLURRY_API_KEY_PLACEHOLDER";

		public static void Init()
		{
			FlurryAgent.Init(MainActivity.Current, API_KEY);
		}

		public static void StartSession()
		{
			FlurryAgent.OnStartSession(MainActivity.Current);
		}

		public static void StopSession()
		{
			FlurryAgent.OnEndSession(MainActivity.Current);
		}

		public static void SendTag(string eventKey, Dictionary<string, string> data)
		{
			FlurryAgent.LogEvent(eventKey, data);
		}
	}
}
