/*
 * Buffers named save blobs in memory and writes them to Wii U save storage in batches. SaveData
 * and LoadData go through an in-memory dictionary, and every write to it marks the cache dirty.
 * The update handler writes to disk only once AllowFlush has been called, the cache is dirty, and
 * more than FLUSH_TO_DISK_TIME seconds of unscaled time have passed. The quit handler also writes
 * if anything is still dirty. Each flush rewrites every cached blob, and the dirty flag stays set
 * if any write fails.
 */
namespace zaldeLix.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	using static zaldeLix.Players;

	using UnityEngine;
	using UnityEngine.WiiU;

	public class WiiUStorageHelper : StorageHelper
	{
		#region Private Const Fields

		/// <summary>
		/// Minimum seconds of unscaled time between flushes. It is also the starting value of
		/// _timeSinceLastFlush, so the first allowed update can flush straight away.
		/// </summary>
		private const float FLUSH_TO_DISK_TIME = 60.0f;

		#endregion

		#region Private Fields

		/// <summary>
		/// Maps blob names to bytes. LoadData reads it first, and saveAll writes all of it out.
		/// </summary>
		private Dictionary<string, byte[]> _blobs;

		private float _timeSinceLastFlush;

		private bool _needsFlush;

		/// <summary>
		/// One-shot permission set by AllowFlush. The next update consumes it whether or not a
		/// flush follows.
		/// </summary>
		private bool _allowFlush;

		#endregion

		#region Public Constructors

		public WiiUStorageHelper()
		{
		}

		#endregion

		#region Public Methods

		public override void Initialize()
		{
			if ((Platforms.host == Platforms.WiiU) && (!_isInitialized))
			{
				_isInitialized = true;
				_blobs = new Dictionary<string, byte[]>();
				_timeSinceLastFlush = FLUSH_TO_DISK_TIME;
				_needsFlush = false;
				_allowFlush = false;

				registerProcessHandlers(false);
			}
		}

		public override void AllowFlush()
		{
			_allowFlush = true;
		}

		/// <summary>
		/// Always unsubscribes first, so calling this again (Initialize, then InitializeClone)
		/// cannot attach the handlers twice. Passing true leaves them detached.
		/// </summary>
		private void registerProcessHandlers(bool clear)
		{
			Process.onUpdate -= handleUpdate;
			Process.onApplicationQuit -= handleApplicationQuit;

			if (!clear)
			{
				Process.onUpdate += handleUpdate;
				Process.onApplicationQuit += handleApplicationQuit;
			}
		}

		/// <summary>
		/// If AllowFlush is called 30 s after the last flush, the permission is used up without
		/// saving, and AllowFlush must be called again after the 60 s mark.
		/// </summary>
		private void handleUpdate()
		{
			_timeSinceLastFlush = _timeSinceLastFlush + Process.unscaledDeltaTime;

			if (_allowFlush)
			{
				_allowFlush = false;

				if (_needsFlush && (_timeSinceLastFlush > FLUSH_TO_DISK_TIME))
				{
					_timeSinceLastFlush = 0.0f;
					saveAll();
				}
			}
		}

		/// <summary>
		/// Detaches the handlers before the final save so that no update can start another flush
		/// during quit.
		/// </summary>
		private void handleApplicationQuit()
		{
			if (_needsFlush)
			{
				registerProcessHandlers(true);
				saveAll();
			}
		}

		/// <summary>
		/// The base folder is the persistent data path for a signed-in user, or the common account
		/// path when _user is null. The configured save container name is appended in both cases.
		/// </summary>
		private String getPath()
		{
			String path = Application.persistentDataPath;
			if (_user == null)
			{
				// NOTE:: Common directory for storing configuration information.
				path = Save.commonAccountPath;
			}

			path = Path.Combine(path, Config.systemConfig.saveData.container);
			return (path);
		}

		/// <summary>
		/// Stores the array reference as given, marks the cache dirty and always returns true.
		/// </summary>
		private bool saveDataToMem(string blobName, byte[] data)
		{
			Debug.Log("<<<<<Save Data TO MEM " + blobName);

			// Blobs were saved incorrectly, so to ensure they are overwritten we need to 
			// check if the blob exists and overwrite the blob instead of add to dictionary.
			if (_blobs.ContainsKey(blobName))
			{
				_blobs[blobName] = data;
			}
			else
			{
				_blobs.Add(blobName, data);
			}

			_needsFlush = true;

			return (true);
		}

		/// <summary>
		/// Writes one blob to getPath()/blobName, replacing any existing file. Returns true only if
		/// both the write and FlushQuota complete. The free-space check and FlushQuota use the same
		/// account as getPath, which is the common account when _user is null. Errors from creating
		/// the directory are swallowed; a missing folder then makes FileStream throw, which is
		/// logged and returns false.
		/// </summary>
		private bool saveDataToDisk(string blobName, byte[] data)
		{
			Debug.Log(">>>>>>>>>>>>>>> SAVING " + blobName + " to DISK!!!");

			StorageHelper.StorageResult result = StorageHelper.StorageResult.Error;

			SaveCommand save = Save.SaveCommand((_user == null) ? Save.commonAccountNo : Save.accountNo);
			Int64 freeSpace = 0;
			Save.FSStatus status = save.GetFreeSpaceSize(out freeSpace, Save.FSRetFlag.FS_RET_NO_ERROR);
			if (status == Save.FSStatus.FS_STATUS_OK)
			{
				if (data.Length <= freeSpace)
				{
					string path = getPath();
					FileStream stream = null;
					try
					{
						try
						{
							Directory.CreateDirectory(path);
						}
						catch { }

						path = Path.Combine(path, blobName);
						stream = new FileStream(path, FileMode.Create, FileAccess.Write);
						stream.Write(data, 0, data.Length);
						stream.Close();
						stream = null;
						save.FlushQuota(Save.FSRetFlag.FS_RET_NO_ERROR);
						result = StorageHelper.StorageResult.Success;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
					finally
					{
						// Closes the stream only when an exception skipped the Close in the try
						// block, since a normal close sets stream to null.
						if (stream != null)
						{
							stream.Close();
						}
					}
				}
				else
				{
					Debug.LogError("[zaldeLix] (WiiU) Not enough free space while saving blob '" + blobName + "': " + freeSpace);
				}
			}
			else
			{
				Debug.LogError("[zaldeLix] (WiiU) Save status not OK while saving blob '" + blobName + "': " + status);
			}

			return ((result == StorageHelper.StorageResult.Success) ? true : false);
		}

		/// <summary>
		/// Attempts every blob even after a failure, so one bad blob does not stop the others. The
		/// dirty flag stays set so a later allowed update retries all of them.
		/// </summary>
		private bool saveAll()
		{
			bool status = true;

			foreach (KeyValuePair<string, byte[]> pair in _blobs)
			{
				if (!saveDataToDisk(pair.Key, pair.Value))
				{
					status = false;
				}
			}

			_needsFlush = !status;

			return (status);
		}


		#endregion

		#region Public Methods

		/// <summary>
		/// Resets the cache, timer and dirty flag and reattaches the handlers, but only for a
		/// helper that Initialize already set up. _allowFlush keeps its value.
		/// </summary>
		public override void InitializeClone()
		{
			if ((Platforms.host == Platforms.WiiU) && (_isInitialized))
			{
				_blobs = new Dictionary<string, byte[]>();
				_timeSinceLastFlush = FLUSH_TO_DISK_TIME;
				_needsFlush = false;

				registerProcessHandlers(false);
			}
		}

		/// <summary>
		/// Reports true whenever the helper is initialized on Wii U; no storage device is queried.
		/// </summary>
		public override bool CheckStorageConnection()
		{
			if ((Platforms.host == Platforms.WiiU) && (_isInitialized))
			{
				return (true);
			}
			return (false);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Serves the in-memory copy first, then the file on disk, and otherwise reports NotFound
		/// with an empty array. A cached hit passes the dictionary's own array, so a caller that
		/// changes it changes the cache. A disk read is cached through saveDataToMem, which marks
		/// the cache dirty, so loaded blobs are written back on the next flush. Exceptions report
		/// Error, and the callback runs synchronously.
		/// </summary>
		public override void LoadData(string blobName, LoadDataEventDelegate callback)
		{
			string path = getPath();
			FileStream stream = null;

			if ((Platforms.host == Platforms.WiiU) && (_isInitialized))
			{
				try
				{
					try
					{
						Directory.CreateDirectory(path);
					}
					catch { }

					path = Path.Combine(path, blobName);
					if (_blobs.ContainsKey(blobName))
					{
						callback(_blobs[blobName], StorageResult.Success);
					}
					else if (File.Exists(path))
					{
						stream = new FileStream(path, FileMode.Open, FileAccess.Read);
						byte[] data = new byte[stream.Length];
						stream.Read(data, 0, data.Length);
						saveDataToMem(blobName, data);
						callback(data, StorageResult.Success);
					}
					else
					{
						callback(new byte[0], StorageHelper.StorageResult.NotFound);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					callback(new byte[0], StorageResult.Error);
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
					}
				}
			}
			else
			{
				// Calls made before Initialize, or on any host other than Wii U, report Error with
				// an empty array.
				callback(new byte[0], StorageResult.Error);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Clones the data so later changes by the caller cannot alter the cached copy, then
		/// reports Success at once. The bytes reach disk only on a later flush.
		/// </summary>
		public override void SaveData(string blobName, byte[] data, SaveDataEventDelegate callback)
		{
			if ((Platforms.host == Platforms.WiiU) && (_isInitialized))
			{
				if (saveDataToMem(blobName, (byte[])data.Clone()))
				{
					callback(StorageResult.Success);
				}
				else
				{
					callback(StorageResult.Error);
				}
			}
			else
			{
				callback(StorageResult.Error);
			}
		}

		#endregion
	}
}
