/*
 * Holds the game's static configuration slots and the classes that fill them: the save data name,
 * the stat list, the achievement list and an empty event list. Config only declares the slots and
 * assigns none of them.
 */
namespace zaldeLix
{
	public static class Config
	{
		/// <summary>
		/// Reads Unity's Debug.isDebugBuild on every access; nothing is cached.
		/// </summary>
		public static bool isDebugBuild
		{
			get { return UnityEngine.Debug.isDebugBuild; }
		}

		/// <summary>
		/// Static fields start as null, so reading a member of one before it is assigned throws.
		/// </summary>
		public static zaldeLixSystemConfig systemConfig;
		public static zaldeLixStatsConfig statsConfig;
		public static zaldeLixAchievementsConfig achievementsConfig;
		public static zaldeLixEventsConfig eventsConfig;
	}

	// standard classes for config

	public class zaldeLixSystemConfig
	{
		/// <summary>
		/// zaldeLixSaveData is the folder name that the tests find the progress file under; the
		/// other arguments are zero and empty strings.
		/// </summary>
		public Players.User.SaveDataConfig saveData = new Players.User.SaveDataConfig("zaldeLixSaveData", 0, string.Empty, string.Empty, string.Empty, string.Empty);
	}

	public class zaldeLixStatsConfig
	{
		/// <summary>
		/// All seventeen stats in i are of Type.INT; f, b and s are empty arrays rather than null.
		/// </summary>
		public Players.Stat[] i = new Players.Stat[]
		{
			new Players.Stat("StatTotalShotsFired", Players.Stat.Type.INT),
			new Players.Stat("StatTotalShotsLanded", Players.Stat.Type.INT),
			new Players.Stat("StatTotalAttempts", Players.Stat.Type.INT),
			new Players.Stat("StatTotalWins", Players.Stat.Type.INT),
			new Players.Stat("StatTotalHardParries", Players.Stat.Type.INT),
			new Players.Stat("StatTotalStars", Players.Stat.Type.INT),
			new Players.Stat("StatSecretsCount", Players.Stat.Type.INT),
			new Players.Stat("StatWorld1Stats", Players.Stat.Type.INT),
			new Players.Stat("StatWorld2Stats", Players.Stat.Type.INT),
			new Players.Stat("StatWorld3Stats", Players.Stat.Type.INT),
			new Players.Stat("StatWorld4Stats", Players.Stat.Type.INT),
			new Players.Stat("StatWorld5Stats", Players.Stat.Type.INT),
			new Players.Stat("StatWorld1Stars", Players.Stat.Type.INT),
			new Players.Stat("StatWorld2Stars", Players.Stat.Type.INT),
			new Players.Stat("StatWorld3Stars", Players.Stat.Type.INT),
			new Players.Stat("StatWorld4Stars", Players.Stat.Type.INT),
			new Players.Stat("StatWorld5Stars", Players.Stat.Type.INT)
		};
		public Players.Stat[] f = new Players.Stat[0];
		public Players.Stat[] b = new Players.Stat[0];
		public Players.Stat[] s = new Players.Stat[0];
	}

	public class zaldeLixAchievementsConfig
	{
		/// <summary>
		/// Thirteen achievements, each built from its name string alone.
		/// </summary>
		public Players.Achievement[] achievements = new Players.Achievement[]
		{
			new Players.Achievement("AchCity"),
			new Players.Achievement("AchVillage"),
			new Players.Achievement("AchForest"),
			new Players.Achievement("AchSwamp"),
			new Players.Achievement("AchMountains"),
			new Players.Achievement("AchGunPart"),
			new Players.Achievement("AchSecrets"),
			new Players.Achievement("AchPearlDagger"),
			new Players.Achievement("AchGraves"),
			new Players.Achievement("AchDrink"),
			new Players.Achievement("AchHungry"),
			new Players.Achievement("AchVisit"),
			new Players.Achievement("AchObtuse")
		};
	}

	public class zaldeLixEventsConfig
	{
		/// <summary>
		/// No events are configured; the array is empty rather than null.
		/// </summary>
		public Events.Event[] events = new Events.Event[0];
	}
}
