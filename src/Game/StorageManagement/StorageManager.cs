/*
 * Holds the storage device the game saves to. PromptForDevice shows the device selector for the
 * controlling player (any player's device when there is none); Update, on the update thread,
 * finishes the prompt. A cancelled selector or a lost device raises DeviceSelectorCanceled or
 * DeviceDisconnected, and the EventResponse the handlers set decides what happens next: None
 * keeps things as they are, Prompt asks again after a lost device, Force always asks again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Game.StorageManagement
{
    public class StorageManager
    {
        private SaveDevice saveDevice;

        public PlayerIndex? ControllingPlayer { get; set; }

        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;

        /// <summary>
        /// The selected device, or null until one is chosen.
        /// </summary>
        public StorageDevice Device
        {
            get { return saveDevice != null ? saveDevice.Device : null; }
        }

        /// <summary>
        /// Forgets the device, so the next prompt starts afresh.
        /// </summary>
        public void Reset()
        {
            saveDevice = null;
        }

        public void PromptForDevice()
        {
            if (saveDevice == null)
            {
                if (ControllingPlayer.HasValue)
                    saveDevice = new PlayerSaveDevice(Globals.GameName, ControllingPlayer.Value);
                else
                    saveDevice = new SharedSaveDevice(Globals.GameName);

                saveDevice.DeviceSelectorCanceled += delegate(object s, SaveDeviceEventArgs e) { Forward(DeviceSelectorCanceled, e); };
                saveDevice.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e) { Forward(DeviceDisconnected, e); };
            }

            saveDevice.PromptForDevice();
        }

        public void Update()
        {
            if (saveDevice != null)
            {
                saveDevice.Update();
            }
        }

        /// <summary>
        /// Passes a device event to the game's handlers and hands their answer back to the device.
        /// </summary>
        private void Forward(EventHandler<StorageDeviceEventArgs> handler, SaveDeviceEventArgs e)
        {
            StorageDeviceEventArgs args = new StorageDeviceEventArgs();
            args.EventResponse = StorageDeviceSelectorEventResponse.Prompt;

            if (handler != null)
            {
                handler(this, args);
            }

            if (args.EventResponse == StorageDeviceSelectorEventResponse.None)
                e.Response = SaveDeviceEventResponse.Nothing;
            else if (args.EventResponse == StorageDeviceSelectorEventResponse.Force)
                e.Response = SaveDeviceEventResponse.Force;
            else
                e.Response = SaveDeviceEventResponse.Prompt;
        }
    }
}
