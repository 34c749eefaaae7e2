/*
 * Xbox One process helper: Initialize only sets _isInitialized on an Xbox One host, isConstrained
 * always answers false, and ReadyToSuspend does nothing.
 */
namespace zaldeLix.Helpers
{
	public class XboxOneProcessHelper : ProcessHelper
	{
		#region Public Constructors

		public XboxOneProcessHelper()
		{
		}

		#endregion

		#region Public Methods

		public override void Initialize()
		{
			// Checking _isInitialized first makes repeat calls do nothing.
			if ((Platforms.host == Platforms.XboxOne) && (!_isInitialized))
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
