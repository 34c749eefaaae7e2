/*
 * A PS4 event helper whose Initialize sets the initialized flag once, and only on that host;
 * SetPresenceString logs an error on every call instead of sending anything.
 */
using UnityEngine;
using System;
using static zaldeLix.Players;

namespace zaldeLix.Helpers
{
    public class PS4EventsHelper : EventsHelper
    {
        public PS4EventsHelper()
        {
        }

        public override void Initialize()
        {
            // Elsewhere _isInitialized stays false, so the guarded body of SetAchievement is
            // skipped.
            if ((Platforms.host == Platforms.PS4) && (!_isInitialized))
            {
                _isInitialized = true;
            }
        }

        public override void SetGameProgress(Player player, float gameProgress)
        {
        }

        public override void SetPresenceString(Player player, String stringName)
        {
            // Logs on each call regardless of host or initialization state.
            Debug.LogError("[zaldeLix] (PS4) Presence not implemented yet!");
        }

        public override void SetStat(Player player, Stat stat, int statValue)
        {
        }

        public override void SetStat(Player player, Stat stat, float statValue)
        {
        }

        public override void SetStat(Player player, Stat stat, bool statValue)
        {
        }

        public override void SetStat(Player player, Stat stat, String statValue)
        {
        }

        public override void SetAchievement(Player player, Achievement achievement, float achievementProgress)
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }
    }
}
