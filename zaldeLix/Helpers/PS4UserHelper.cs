/*
 * A PS4 user helper that sets its initialized flag once on that host; it reports no primary user
 * and signed-out user properties with empty names.
 */
using UnityEngine;
using System;
using static zaldeLix.Players;

namespace zaldeLix.Helpers
{
    public class PS4UserHelper : UserHelper
    {
        public PS4UserHelper()
        {
        }

        public override void Initialize()
        {
            if ((Platforms.host == Platforms.PS4) && (!_isInitialized))
            {
                _isInitialized = true;
            }
        }

        public override Boolean GetPrimaryUserId(out UInt64 userId)
        {
            userId = 0;
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }

            return (false);
        }

        public override void GetProperties(UInt64 userId, out Boolean isSignedIn, out Boolean isPrimary, out String userUID, out String userName)
        {
            // The defaults are set before the guard because every out parameter must be assigned
            // on each path; they are what callers receive.
            isSignedIn = false;
            isPrimary = false;
            userUID = String.Empty;
            userName = String.Empty;

            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }
    }
}
