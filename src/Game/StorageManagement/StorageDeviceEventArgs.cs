using System;

namespace Game.StorageManagement
{
    /// <summary>
    /// Event arguments used by Guide while prompting users to select a storage device.
    /// </summary>
    public class StorageDevicePromptEventArgs : EventArgs
    {
        public bool PromptForDevice { get; set; }
    }

    /// <summary>
    /// Event args to inform the observer of the next step after the user selects 'Live Strorage'.
    /// </summary>
    public class StorageDeviceEventArgs : EventArgs
    {
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }
}
