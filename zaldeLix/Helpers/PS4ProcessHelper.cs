/*
 * A PS4 process helper that, on the first Initialize on that host, attaches the same handleUpdate
 * method to both the foreground and background update events, and reports isConstrained from a
 * private flag.
 */
using UnityEngine;

namespace zaldeLix.Helpers
{
    public class PS4ProcessHelper : ProcessHelper
    {
        private bool _isConstrained;

        public PS4ProcessHelper()
        {
        }

        public override void Initialize()
        {
            if ((Platforms.host == Platforms.PS4) && (!_isInitialized))
            {
                _isInitialized = true;

                Process.onUpdate += handleUpdate;
                Process.OnUpdateInBackground += handleUpdate;
            }
        }

        private void handleUpdate()
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }

        /// <summary>
        /// Returns the stored flag, which starts at the default false.
        /// </summary>
        public override bool isConstrained
        {
            get
            {
                return (_isConstrained);
            }
        }

        public override void ReadyToSuspend()
        {
            return;
        }
    }
}
