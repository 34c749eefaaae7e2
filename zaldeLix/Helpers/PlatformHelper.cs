using UnityEngine;


namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for all platform specific helpers.
	/// </summary>
	public abstract class PlatformHelper : Helper
	{
	}
}
