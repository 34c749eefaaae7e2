/*
 * Serves as the base for platform storage helpers: LoadData and SaveData report through callbacks
 * carrying a StorageResult, and SetUser picks the user the helper works for. Clone makes a shallow
 * MemberwiseClone and then runs InitializeClone on the copy, the same hook the constructor runs,
 * so subclasses reset per-instance state there.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using static zaldeLix.Players;

namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for all platform specific storage helpers.
	/// </summary>
	/// <remarks>Usage: zaldeLix.Helpers.Registry.Get("StorageHelper") as zaldeLix.Helpers.StorageHelper.</remarks>
	public abstract class StorageHelper : Helper, System.ICloneable
	{
		public enum StorageResult {
			Success,
			NotFound,
			Error
		};
		
		public delegate void LoadDataEventDelegate(byte[] data, StorageResult resultCode);
		public delegate void SaveDataEventDelegate(StorageResult resultCode);
		
		#region protected properties
		protected Players.User	_user;
		#endregion
		public StorageHelper ()
		{
			// Runs the derived override before the derived constructor body, so the override must
			// not rely on state that body sets.
			InitializeClone ();
		}
		
		#region public virtual methods
		public object Clone ()
		{
			object clone = this.MemberwiseClone();
			((StorageHelper) clone).InitializeClone();
			return clone;
		}
		
		public virtual void SetUser(Players.User user)
		{
			_user = user;
		}
		#endregion
		
		public abstract void InitializeClone ();
		public abstract bool CheckStorageConnection ();
		public abstract void LoadData(string blobName, LoadDataEventDelegate callback);
		public abstract void SaveData(string blobName, byte[] data, SaveDataEventDelegate callback);
		public abstract void AllowFlush ();
	}
}
