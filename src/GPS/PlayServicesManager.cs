using System.Collections.Generic;
using UnityEngine;

namespace Mivalix.GPS
{
	/// <summary>
	/// Achievements and analytics.
	/// </summary>
	public static class PlayServicesManager
	{
		public enum Achievements
		{
			LOOK_AT_THAT
		}

		/// <summary>
		/// Reports full progress; the achievement id is the enum name.
		/// </summary>
		public static void CompleteAchievement(Achievements achievement)
		{
			Social.ReportProgress(achievement.ToString(), 100.0, success => { });
		}

		public static void LogAnalyticsScreen(string screenName)
		{
			UnityEngine.Analytics.Analytics.CustomEvent("Screen", new Dictionary<string, object> { { "name", screenName } });
		}
	}
}
