/*
 * Process helper for Wii U: Initialize sets the flag once on a Wii U host, isConstrained is always
 * false, and ReadyToSuspend does nothing.
 */
namespace zaldeLix.Helpers
{
	using UnityEngine;

	public class WiiUProcessHelper : ProcessHelper
	{
		#region Public Constructors

		public WiiUProcessHelper()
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

		#region Public Properties

		public override bool isConstrained
		{
			get
			{
				return (false);
			}
		}

		#endregion

		#region Public Methods

		public override void ReadyToSuspend()
		{
		}

		#endregion
	}
}
