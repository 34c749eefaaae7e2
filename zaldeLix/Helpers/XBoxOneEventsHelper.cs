/*
 * Events helper for Xbox One that sends nothing anywhere. Initialize marks it initialized once on
 * an Xbox One host. Every progress, presence, stat and achievement method checks for that state
 * and then does nothing.
 */
namespace zaldeLix.Helpers
{
	using static zaldeLix.Players;

	using UnityEngine;

	public class XboxOneEventsHelper : EventsHelper
	{
		#region Public Constructors

		public XboxOneEventsHelper()
		{
		}

		#endregion

		#region Public Methods

		public override void Initialize()
		{
			if ((Platforms.host == Platforms.XboxOne) && (!_isInitialized))
			{
				_isInitialized = true;
			}
		}

		#endregion

		#region Public Methods

		public override void SetGameProgress(Player player, float gameProgress)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		public override void SetPresenceString(Player player, string stringName)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The four SetStat overloads (int, float, bool, string) share the same guard and empty
		/// body, so the value type makes no difference.
		/// </summary>
		public override void SetStat(Player player, Stat stat, int statValue)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		public override void SetStat(Player player, Stat stat, float statValue)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		public override void SetStat(Player player, Stat stat, bool statValue)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		public override void SetStat(Player player, Stat stat, string statValue)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Progress is accepted and discarded whatever its value, even when the host check passes.
		/// </summary>
		public override void SetAchievement(Player player, Achievement achievement, float achievementProgress)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		#endregion
	}
}
