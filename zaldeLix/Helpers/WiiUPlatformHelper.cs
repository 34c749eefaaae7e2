/*
 * Platform helper for Wii U whose only behaviour is to mark itself initialized once, and only on a
 * Wii U host.
 */
namespace zaldeLix.Helpers
{
	public class WiiUPlatformHelper : PlatformHelper
	{
		#region Public Constructors

		public WiiUPlatformHelper()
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
	}
}
