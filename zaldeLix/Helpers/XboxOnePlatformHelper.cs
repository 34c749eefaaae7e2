/*
 * Xbox One platform helper whose Initialize only sets _isInitialized, and only on an Xbox One
 * host.
 */
namespace zaldeLix.Helpers
{
	public class XboxOnePlatformHelper : PlatformHelper
	{
		#region Public Constructors

		public XboxOnePlatformHelper()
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
	}
}
