using System;
using Microsoft.Xna.Framework;

namespace Game.StorageManagement
{
    /// <summary>
    /// Describes the selected save device.
    /// </summary>
    public sealed class SaveDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Returns the response from the selector.
        /// </summary>
        public SaveDeviceEventResponse Response { get; set; }

        /// <summary>
        /// Returns the index of the player the device selector requests that we prompt.
        /// </summary>
        public PlayerIndex PlayerToPrompt { get; set; }
    }
}
