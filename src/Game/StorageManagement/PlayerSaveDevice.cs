/*
 * Ties save storage to one controller: the device selector is shown for the stored player, and
 * every event the device raises names that same player as the one to prompt.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Game.StorageManagement
{

    /// <summary>
    /// A subclass of SaveDevice for devices that can only save data on a
    /// per-player basis. Game preferences, control schemes, in game content
    /// and, achievements can all be saved using a PlayerSaveDevice.
    /// </summary>
    public sealed class PlayerSaveDevice : SaveDevice
    {
        /// <summary>
        /// The player who is using this device.
        /// </summary>
        public PlayerIndex Player { get; private set; }

        /// <summary>
        /// Constructs a new PlayerSaveDevice.
        /// </summary>
        /// <param name="storageContainerName">The container name for this device</param>
        /// <param name="player">The player who will be playing.</param>
        public PlayerSaveDevice(string storageContainerName, PlayerIndex player)
            : base(storageContainerName)
        {
            Player = player;
        }

        /// <summary>
        /// Get the storage device for this play.
        /// </summary>
        /// <param name="callback">The callback for the asynchronous operation.</param>
        protected override void GetStorageDevice(System.AsyncCallback callback)
        {
            // Opens the system storage device picker for this player only; the null is the async
            // state object, so none reaches the callback.
            Guide.BeginShowStorageDeviceSelector(Player, callback, null);
        }

        /// <summary>
        /// Update the event arguments with necessary details for this device.
        /// </summary>
        /// <param name="args">Device's event arguments</param>
        protected override void PrepareEventArgs(SaveDeviceEventArgs args)
        {
            base.PrepareEventArgs(args);
            // Set after the base call, so this player is the value the prompt uses whatever the
            // base class put there.
            args.PlayerToPrompt = Player;
        }
    }
}
