using static zaldeLix.Players;

namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for all platform events helpers.
	/// </summary>
	/// <remarks>Usage: zaldeLix.Helpers.Registry.Get("EventsHelper") as zaldeLix.Helpers.EventsHelper.</remarks>
	public abstract class EventsHelper : Helper
	{
		public abstract void SetGameProgress (Player player, float gameProgress);
		public abstract void SetPresenceString(Player player, string stringName);
		/// <summary>
		/// One SetStat overload per stat value type, matching the int, float, bool and string
		/// branches of Stat.Type.
		/// </summary>
		public abstract void SetStat(Player player, Stat stat, int statValue);
		public abstract void SetStat(Player player, Stat stat, float statValue);
		public abstract void SetStat(Player player, Stat stat, bool statValue);
		public abstract void SetStat(Player player, Stat stat, string statValue);
		public abstract void SetAchievement(Player player, Achievement achievement, float achievementProgress);
	}
}
