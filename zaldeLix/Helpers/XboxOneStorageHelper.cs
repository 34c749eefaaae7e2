/*
 * Xbox One storage helper that keeps the StorageHelper contract but stores nothing: every load and
 * save reports Error through its callback right away, CheckStorageConnection always returns false,
 * and AllowFlush and InitializeClone do nothing.
 */
namespace zaldeLix.Helpers
{
	public class XboxOneStorageHelper : StorageHelper
	{
		#region Public Constructors

		public XboxOneStorageHelper()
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

		public override void AllowFlush()
		{
		}

		#endregion

		#region Public Methods

		public override void InitializeClone()
		{
		}

		public override bool CheckStorageConnection()
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		#endregion

		#region Public Methods

		public override void LoadData(string blobName, LoadDataEventDelegate callback)
		{
			// The callback runs before LoadData returns, with an empty array, so a Title.LoadData
			// caller gets ERROR synchronously.
			callback(new byte[0], StorageResult.Error);
		}

		public override void SaveData(string blobName, byte[] data, SaveDataEventDelegate callback)
		{
			callback(StorageResult.Error);
		}

		#endregion
	}
}
