/*
 * Xbox One user helper that reports no user: GetPrimaryUserId always returns false with an id of
 * 0, and GetProperties always gives signed out, not primary and empty strings. Initialize only
 * sets _isInitialized on an Xbox One host.
 */
namespace zaldeLix.Helpers
{
	using System;

	public class XboxOneUserHelper : UserHelper
	{
		#region Public Constructors

		public XboxOneUserHelper()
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

		public override bool GetPrimaryUserId(out UInt64 userId)
		{
			// C# requires out parameters to be set on every path, so the defaults are assigned
			// before the host check.
			userId = 0;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (false);
		}

		public override void GetProperties(UInt64 userId, out bool isSignedIn, out bool isPrimary, out string userUID, out string userName)
		{
			isSignedIn = false;
			isPrimary = false;
			userUID = string.Empty;
			userName = string.Empty;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		#endregion
	}
}
