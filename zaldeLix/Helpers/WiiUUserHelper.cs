/*
 * Reports the single Wii U account as the primary user. Its save account number serves as the user
 * id, and its name comes from Core. Both queries answer only on a Wii U host after Initialize.
 */
namespace zaldeLix.Helpers
{
	using System;

	using UnityEngine;
	using UnityEngine.WiiU;

	public class WiiUUserHelper : UserHelper
	{

		#region Public Constructors

		public WiiUUserHelper()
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

		public override bool GetPrimaryUserId(out UInt64 userId)
		{
			userId = 0;
			if ((Platforms.host == Platforms.WiiU) && (_isInitialized))
			{
				userId = (UInt64)Save.accountNo;
				return (true);
			}

			return (false);
		}

		/// <summary>
		/// userId is not checked: any id is reported as signed in and primary, and userUID stays
		/// empty.
		/// </summary>
		public override void GetProperties(UInt64 userId, out bool isSignedIn, out bool isPrimary, out string userUID, out string userName)
		{
			isSignedIn = false;
			isPrimary = false;
			userUID = string.Empty;
			userName = string.Empty;
			if ((Platforms.host == Platforms.WiiU) && (_isInitialized))
			{
				userName = Core.accountName;
				isSignedIn = true;
				isPrimary = true;
			}
		}

		#endregion
	}
}
