/*
 * Events helper for Wii U that reports nothing to the platform. Initialize only marks the helper
 * initialized on a Wii U host. Progress, presence, stat and achievement calls are accepted and
 * dropped.
 */
namespace zaldeLix.Helpers
{
	using static zaldeLix.Players;

	using UnityEngine;
	using UnityEngine.WiiU;

	public class WiiUEventsHelper : EventsHelper
	{
		#region Public Constructors

		public WiiUEventsHelper()
		{
		}

		#endregion

		#region Public Methods

		public override void Initialize()
		{
			if ((Platforms.host == Platforms.WiiU) && (!_isInitialized))
			{
				_isInitialized = true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Does nothing, as do the presence, stat and achievement methods below, so callers may
		/// invoke them on any host without effect.
		/// </summary>
		public override void SetGameProgress(Player player, float gameProgress)
		{
		}

		public override void SetPresenceString(Player player, string stringName)
		{
		}

		#endregion

		#region Public Methods

		public override void SetStat(Player player, Stat stat, int statValue)
		{
		}

		public override void SetStat(Player player, Stat stat, float statValue)
		{
		}

		public override void SetStat(Player player, Stat stat, bool statValue)
		{
		}

		public override void SetStat(Player player, Stat stat, string statValue)
		{
		}

		#endregion

		#region Public Methods

		public override void SetAchievement(Player player, Achievement achievement, float achievementProgress)
		{
		}

		#endregion
	}
}
