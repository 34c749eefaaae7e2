/*
 * Keeps named byte-array blobs for the PS4 host in a dictionary and converts the whole set to and
 * from one byte array with BinaryFormatter. BlobsData flattens the dictionary into named entries,
 * and BlobsDataBinder admits only that type when reading. SetData and SetSerializedData write into
 * the current BlobsData, while GetData and GetSerializedData read it. Initialize and
 * InitializeClone replace it, along with the queue of user load and save requests that
 * callUserActions drains. The static _dataLoaded flag decides whether drained requests run or
 * fail.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace zaldeLix.Helpers
{
    public class PS4StorageHelper : StorageHelper
    {
        /// <summary>
        /// The constructor used decides the kind of request: a load sets only loadCallback, and a
        /// save sets data and saveCallback. callUserActions tests these fields to choose its
        /// branch.
        /// </summary>
        private struct UserStorageAction
        {
            public String blobName;
            public byte[] data;
            public LoadDataEventDelegate loadCallback;
            public SaveDataEventDelegate saveCallback;

            public UserStorageAction(String blobName, LoadDataEventDelegate loadCallback)
            {
                this.blobName = blobName;
                this.data = null;
                this.loadCallback = loadCallback;
                this.saveCallback = null;
            }

            public UserStorageAction(String blobName, byte[] data, SaveDataEventDelegate saveCallback)
            {
                this.blobName = blobName;
                this.data = data;
                this.loadCallback = null;
                this.saveCallback = saveCallback;
            }
        }

        /// <summary>
        /// Written as flat entries through ISerializable. For {"save": [7, 9]}, GetObjectData
        /// writes data.Count = 1, data.Key0 = "save", data.Len0 = 2, data.Val0-0 = 7 and
        /// data.Val0-1 = 9, and the deserializing constructor reads the same names back by index.
        /// </summary>
        [Serializable]
        public class BlobsData : ISerializable
        {
            public Dictionary<String, byte[]> data;

            public BlobsData()
            {
                initData();
            }

            /// <summary>
            /// Used by the formatter when reading. A missing entry name makes the SerializationInfo
            /// getter throw, and a repeated key makes Add throw.
            /// </summary>
            public BlobsData(SerializationInfo info, StreamingContext context)
            {
                initData();

                Int32 blobCount = info.GetInt32("data.Count");
                for (Int32 i = 0; i < blobCount; i++)
                {
                    Int32 arraySize = info.GetInt32("data.Len" + i);
                    byte[] byteArray = new byte[arraySize];
                    for (Int32 j = 0; j < byteArray.Length; j++)
                    {
                        byteArray[j] = info.GetByte("data.Val" + i + "-" + j);
                    }

                    data.Add(info.GetString("data.Key" + i), byteArray);
                }
            }

            private void initData()
            {
                data = new Dictionary<string, byte[]>();
            }

            private void clearData()
            {
                data.Clear();
            }

            /// <summary>
            /// Writes one entry per byte, so the entry count grows with the total size of the
            /// blobs. Only the shared pairIndex ties a key to its length and bytes. A null blob
            /// value throws at .Length.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                Int32 pairIndex = 0;
                info.AddValue("data.Count", data.Count);
                foreach (String keyName in data.Keys)
                {
                    //First we add the key
                    info.AddValue("data.Key" + pairIndex, keyName);

                    //Then we add the byte array length
                    info.AddValue("data.Len" + pairIndex,
                                  data[keyName].Length);

                    for (Int32 i = 0; i < data[keyName].Length; i++)
                    {
                        //Then we add each byte of the byte array
                        info.AddValue("data.Val" + pairIndex + "-" + i,
                                      data[keyName][i]);
                    }

                    pairIndex++;
                }
            }

            public void Clear()
            {
                clearData();
            }
        }

        /// <summary>
        /// Only the exact full name of BlobsData resolves. Any other type name throws
        /// SerializationException, which SetSerializedData logs before returning false.
        /// </summary>
        private sealed class BlobsDataBinder : SerializationBinder
        {
            public override Type BindToType(String assemblyName, String typeName)
            {
                if (typeName == typeof(BlobsData).FullName)
                {
                    return (typeof(BlobsData));
                }

                throw new SerializationException("Unexpected type in blobs data: " + typeName);
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; Initialize and InitializeClone both reset it
        /// to false.
        /// </summary>
        private static Boolean _dataLoaded = false;

        private BlobsData _blobs;
        private Queue<UserStorageAction> _userStorageActions;

        public PS4StorageHelper()
        {
        }

        public override void Initialize()
        {
            if ((Platforms.host == Platforms.PS4) && (!_isInitialized))
            {
                _isInitialized = true;
                _dataLoaded = false;

                _blobs = new BlobsData();
                _userStorageActions = new Queue<UserStorageAction>();
            }
        }

        /// <summary>
        /// Returns the stored array itself, or null when the name is absent. It has no guard, so
        /// _blobs must already exist from Initialize.
        /// </summary>
        public byte[] GetData(String blobName)
        {
            if (_blobs.data.ContainsKey(blobName))
            {
                return (_blobs.data[blobName]);
            }

            return (null);
        }

        /// <summary>
        /// Adds or overwrites the entry, keeping the caller's array reference. The call is ignored
        /// on other hosts or before Initialize, and a null blobName makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public void SetData(String blobName, byte[] data)
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                if (_blobs.data.ContainsKey(blobName))
                {
                    _blobs.data[blobName] = data;
                }
                else
                {
                    _blobs.data.Add(blobName, data);
                }
            }
        }

        /// <summary>
        /// Returns null and logs the error if serialization throws, for example because a blob
        /// value is null.
        /// </summary>
        public byte[] GetSerializedData()
        {
            byte[] serializedData = null;
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                try
                {
                    bf.Serialize(ms, _blobs);
                    serializedData = ms.ToArray();
                }
                catch (Exception ex)
                {
                    Debug.LogError("[zaldeLix] (PS4) Failed to serialize blobs data: " + ex.Message);
                }
            }

            return (serializedData);
        }

        /// <summary>
        /// Merges rather than replaces: names in the input overwrite current blobs, and all other
        /// current blobs stay. A null input, bytes that are not a BlobsData stream, or a rejected
        /// type are logged (with any inner message) and give false.
        /// </summary>
        public Boolean SetSerializedData(byte[] serializedData)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new BlobsDataBinder();
            using (var readStream = new MemoryStream())
            {
                try
                {
                    // The stream is rewound after writing; otherwise Deserialize would start
                    // reading at the end.
                    readStream.Write(serializedData, 0, serializedData.Length);
                    readStream.Seek(0, SeekOrigin.Begin);

                    BlobsData loadedData = (BlobsData)bf.Deserialize(readStream);
                    foreach (var dataPair in loadedData.data)
                    {
                        SetData(dataPair.Key, dataPair.Value);
                    }

                    return (true);
                }
                catch (Exception ex)
                {
                    Debug.LogError("[zaldeLix] (PS4) Failed to deserialize blobs data: " +
                                   ex.Message +
                                   (ex.InnerException != null ? ", " + ex.InnerException.Message : String.Empty));
                }
            }

            return (false);
        }

        #region User Data Loading/Saving

        /// <summary>
        /// Empties the blob set and request queue and clears the shared _dataLoaded flag;
        /// _isInitialized stays set.
        /// </summary>
        public override void InitializeClone()
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                _dataLoaded = false;

                _blobs = new BlobsData();
                _userStorageActions = new Queue<UserStorageAction>();
            }
        }

        public override Boolean CheckStorageConnection()
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Drains queued requests in FIFO order. While _dataLoaded is false, each load callback
        /// gets an empty array with StorageResult.Error, and each save callback gets
        /// StorageResult.Error. A request with neither callback is dropped.
        /// </summary>
        private void callUserActions()
        {
            while (_userStorageActions.Count > 0)
            {
                UserStorageAction act = _userStorageActions.Dequeue();

                if (act.loadCallback != null)
                {
                    if (_dataLoaded)
                    {
                        loadData(act.blobName, act.loadCallback);
                    }
                    else
                    {
                        act.loadCallback(new byte[] { }, StorageResult.Error);
                    }
                }
                else if (act.saveCallback != null)
                {
                    if (_dataLoaded)
                    {
                        saveData(act.blobName, act.data, act.saveCallback);
                    }
                    else
                    {
                        act.saveCallback(StorageResult.Error);
                    }
                }
            }
        }

        private void initialLoad(String blobName)
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }

        private void loadData(String blobName, LoadDataEventDelegate callback)
        {
            Debug.Log("PS4 load data!");
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                Debug.Log("continue...");
            }
            else
            {
                Debug.Log("not continue...");

            }
        }

        /// <summary>
        /// On other hosts, or before Initialize, this returns without touching the callback.
        /// </summary>
        public override void LoadData(String blobName, LoadDataEventDelegate callback)
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                loadData(blobName, callback);
            }
        }

        private void saveData(String blobName, byte[] data, SaveDataEventDelegate callback)
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }

        public override void SaveData(String blobName, byte[] data, SaveDataEventDelegate callback)
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                saveData(blobName, data, callback);
            }
        }

        public override void AllowFlush()
        {
        }

        #endregion User Data Loading/Saving
    }
}
