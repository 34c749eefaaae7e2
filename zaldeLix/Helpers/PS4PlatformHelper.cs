/*
 * Hooks the PS4 platform helper into the update loop. Initialize subscribes handleUpdate to
 * Process.onUpdate and handleUpdateInBackground to Process.OnUpdateInBackground, once and only on
 * the PS4 host, and Destroy removes both.
 */
using UnityEngine;

namespace zaldeLix.Helpers
{
    public class PS4PlatformHelper : PlatformHelper
    {
        public PS4PlatformHelper()
        {
        }

        public override void Initialize()
        {
            if ((Platforms.host == Platforms.PS4) && (!_isInitialized))
            {
                _isInitialized = true;

                Process.onUpdate += handleUpdate;
                Process.OnUpdateInBackground += handleUpdateInBackground;
            }
        }

        private void handleUpdate()
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }

        private void handleUpdateInBackground()
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
            }
        }

        /// <summary>
        /// Destroy leaves _isInitialized set, so calling Initialize again afterwards does not
        /// resubscribe the handlers.
        /// </summary>
        public override void Destroy()
        {
            if ((Platforms.host == Platforms.PS4) && (_isInitialized))
            {
                Process.onUpdate -= handleUpdate;
                Process.OnUpdateInBackground -= handleUpdateInBackground;
            }
        }
    }
}
