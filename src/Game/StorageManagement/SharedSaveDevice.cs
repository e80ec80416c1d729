/*
 * Picks the storage device for saves in the named container by opening the platform guide's
 * storage-device selector, passing the given callback straight to that asynchronous call with no
 * state object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Game.StorageManagement
{
    public sealed class SharedSaveDevice : SaveDevice
    {
        public SharedSaveDevice(string storageContainerName) : base(storageContainerName) { }

        protected override void GetStorageDevice(AsyncCallback callback)
        {
            Guide.BeginShowStorageDeviceSelector(callback, null);
        }
    }
}
