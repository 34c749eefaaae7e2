/*
 * Runs PS4 system storage actions one at a time through two static queues. CallSystemAction queues
 * an action and starts it at once only when the queue was empty. The running action stays at the
 * head until handleUpdate takes a result. handleUpdate then removes that head, starts the next
 * action, and passes the result to the load or save callback carried in it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static zaldeLix.Players;

namespace zaldeLix.Helpers
{
    public static class PS4StorageHelperHelper
    {
        /// <summary>
        /// Exactly one of loadCallback or saveCallback is set, depending on the constructor used.
        /// start is the delegate that callNextSystemAction invokes to begin the work.
        /// </summary>
        public struct SystemStorageAction
        {
            public User user;
            public PS4StorageHelper helper;
            public String blobName;
            public Action start;
            public StorageHelper.LoadDataEventDelegate loadCallback;
            public StorageHelper.SaveDataEventDelegate saveCallback;

            public SystemStorageAction(User user, PS4StorageHelper helper, String blobName, Action start, StorageHelper.LoadDataEventDelegate loadCallback)
            {
                this.user = user;
                this.helper = helper;
                this.blobName = blobName;
                this.start = start;
                this.loadCallback = loadCallback;
                this.saveCallback = null;
            }

            public SystemStorageAction(User user, PS4StorageHelper helper, String blobName, Action start, StorageHelper.SaveDataEventDelegate saveCallback)
            {
                this.user = user;
                this.helper = helper;
                this.blobName = blobName;
                this.start = start;
                this.loadCallback = null;
                this.saveCallback = saveCallback;
            }
        }

        public struct SystemStorageResult
        {
            public SystemStorageAction action;
            public byte[] data;
            public StorageHelper.StorageResult resultCode;

            public SystemStorageResult(SystemStorageAction action, byte[] data, StorageHelper.StorageResult resultCode)
            {
                this.action = action;
                this.data = data;
                this.resultCode = resultCode;
            }
        }

        private static Queue<SystemStorageAction> _systemStorageActions;
        private static Queue<SystemStorageResult> _systemStorageResults;

        /// <summary>
        /// The queues exist only on the PS4 host, so CallSystemAction on any other host throws
        /// NullReferenceException.
        /// </summary>
        static PS4StorageHelperHelper()
        {
            if (Platforms.host == Platforms.PS4)
            {
                _systemStorageActions = new Queue<SystemStorageAction>();
                _systemStorageResults = new Queue<SystemStorageResult>();
            }
        }

        private static void handleUpdate()
        {
            if (Platforms.host == Platforms.PS4)
            {
                // Each result is taken to belong to the head action. With A and B queued, A's
                // result dequeues A, then B.start runs, and only after that does A's callback
                // receive A's data and code.
                while (_systemStorageResults.Count > 0)
                {
                    SystemStorageResult result = _systemStorageResults.Dequeue();
                    _systemStorageActions.Dequeue();
                    callNextSystemAction();
                    if (result.action.loadCallback != null)
                    {
                        result.action.loadCallback(result.data, result.resultCode);
                    }
                    else if (result.action.saveCallback != null)
                    {
                        result.action.saveCallback(result.resultCode);
                    }
                }
            }
        }

        public static void CallSystemAction(SystemStorageAction action)
        {
            _systemStorageActions.Enqueue(action);
            // A count of 1 means the queue was empty and nothing is running, so this action starts
            // now. Otherwise it waits until an earlier action's result arrives.
            if (_systemStorageActions.Count == 1)
            {
                callNextSystemAction();
            }
        }

        private static void callNextSystemAction()
        {
            if (_systemStorageActions.Count > 0)
            {
                // Peek keeps the running action queued, which stops later CallSystemAction calls
                // from starting a second one.
                SystemStorageAction action = _systemStorageActions.Peek();

                action.start();
            }
        }
    }
}
