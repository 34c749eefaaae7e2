/*
 * Routes title-wide data loads and saves to the storage helper registered for the host platform
 * and turns its StorageResult into a TITLEDATA_RESULT_CODE. The static constructor picks the
 * helper once, on first use of Title; on any host other than Xbox One, PS4 or Wii U it stays null
 * and every load or save reports ERROR at once. AllowFlush also reaches the primary user's own
 * storage helper.
 */
using zaldeLix.Helpers;

namespace zaldeLix
{
	public static class Title
	{
		public enum TITLEDATA_RESULT_CODE
		{
			SUCCEED,
			NOT_FOUND,
			ERROR
		}

		public delegate void TitleLoadDataEventDelegate(byte[] data, TITLEDATA_RESULT_CODE resultCode);
		public delegate void TitleSaveDataEventDelegate(TITLEDATA_RESULT_CODE resultCode);

		static StorageHelper _storageHelper;

		static Title()
		{
			if (Platforms.host == Platforms.XboxOne)
			{
				_storageHelper = (StorageHelper)Registry.Get("XboxOneStorageHelper");
			}
			else if (Platforms.host == Platforms.PS4)
			{
				_storageHelper = (StorageHelper)Registry.Get("PS4StorageHelper");
			}
			else if (Platforms.host == Platforms.WiiU)
			{
				_storageHelper = (StorageHelper)Registry.Get("WiiUStorageHelper");
			}
		}

		public static void LoadData(string key, TitleLoadDataEventDelegate callback)
		{
			if (_storageHelper != null)
			{
				// The lambda adapts the helper's callback to the caller's and maps the result
				// code; it runs whenever the helper calls back, which for the Xbox One helper is
				// before LoadData returns.
				_storageHelper.LoadData(key, (byte[] data, StorageHelper.StorageResult resultCode) => callback(data, getResultCode(resultCode)));
			}
			else
			{
				// An empty array rather than null, matching what the Xbox One helper passes on
				// failure.
				callback(new byte[0], TITLEDATA_RESULT_CODE.ERROR);
			}
		}

		public static void SaveData(string key, byte[] data, TitleSaveDataEventDelegate callback)
		{
			if (_storageHelper != null)
			{
				_storageHelper.SaveData(key, data, (StorageHelper.StorageResult resultCode) => callback(getResultCode(resultCode)));
			}
			else
			{
				callback(TITLEDATA_RESULT_CODE.ERROR);
			}
		}

		public static void AllowFlush()
		{
			if (_storageHelper != null) _storageHelper.AllowFlush();

			Players.User user = Players.GetPrimaryUser();
			// The two flushes are independent: a missing title helper, primary user or user helper
			// only skips that one.
			if (user != null && user.__storageHelper != null) user.__storageHelper.AllowFlush();
		}

		static TITLEDATA_RESULT_CODE getResultCode(StorageHelper.StorageResult resultCode)
		{
			// Any result other than Success or NotFound maps to ERROR.
			if (resultCode == StorageHelper.StorageResult.Success) return TITLEDATA_RESULT_CODE.SUCCEED;
			if (resultCode == StorageHelper.StorageResult.NotFound) return TITLEDATA_RESULT_CODE.NOT_FOUND;
			return TITLEDATA_RESULT_CODE.ERROR;
		}
	}
}
