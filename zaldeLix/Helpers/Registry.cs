using System.Collections.Generic;

namespace zaldeLix.Helpers
{
	/// <summary>
	/// Registry singleton class.
	/// </summary>
	/// <remarks>All platform helpers register themselves here when loaded. Your code can then acquire a reference to each helper
	/// to access the custom code functionality available on that platform.</remarks>
	public sealed class Registry
	{
		private static Dictionary<string, Helper> 	_helpers;
		
		static Registry ()
		{
			_helpers = new Dictionary<string, Helper>();
		}
		
		/// <summary>
		/// Register a helper
		/// </summary>
		/// <param name="helperName">Helper name</param>
		/// <param name="helperInstance">Helper instance</param>
		public static void Register (string helperName, Helper helperInstance)
		{
			if (_helpers.ContainsKey (helperName))
			{
				_helpers[helperName] = helperInstance;
			}
			else
			{
				_helpers.Add (helperName, helperInstance);
			}
		}
		
		/// <summary>
		/// Returns helper instance.
		/// </summary>
		/// <returns>Instance of helper.</returns>
		/// <param name="helperName">Helper name to return.</param>
		public static object Get (string helperName)
		{
			Debug.Assert(_helpers.ContainsKey (helperName), "Missing helper '" + helperName + "'!");
			if (_helpers.ContainsKey (helperName))
			{
				_helpers[helperName].Initialize();
				return _helpers[helperName];
			}
			return null;
		}
	}
}
