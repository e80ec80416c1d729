/*
 * Event data with one flag, settable only within its assembly.
 */
using System;

namespace Game.StorageManagement
{
    public sealed class SaveDevicePromptEventArgs : EventArgs
    {
        public bool ShowDeviceSelector { get; internal set; }
    }
}
