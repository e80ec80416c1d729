/*
 * Enums that drive storage-device selection. SaveDeviceEventResponse and
 * StorageDeviceSelectorEventResponse set how a failed get-device request is answered: ignore it,
 * prompt, or force a prompt. The internal SaveDevicePromptState records where the prompting
 * sequence stands. Its cancel and disconnect states remember how the last sequence ended, so the
 * next Prompt or Force selector can be suppressed instead of asking the player again.
 * SaveDevicePromptState has no access modifier, so it is internal to its assembly.
 *
 * SaveDevice, the base of the save devices, asks the system device selector for a storage device
 * and keeps the one chosen. Update finishes a prompt: a cancelled selector or a device that went
 * away raises DeviceSelectorCanceled or DeviceDisconnected, and the Response the handlers leave in
 * the event arguments decides whether the selector is shown again.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Game.StorageManagement
{
	/// <summary>
	/// Modes of device selection prompting used by SaveDevice.
	/// </summary>
	public enum SaveDeviceEventResponse
	{
		/// <summary>
		/// The three values differ only in whether a failure opens the device selector and whether
		/// that selector may interrupt one already on screen.
		/// </summary>
		Nothing,	// Don't do anything.  Simulate direct use of XNA GS.
		Prompt,		// Ask on device failure, don't if the selector is already active.
		Force,		// Ask on device failure, will interrupt the current selection if the device was the problem.
	};

	/// <summary>
	/// Internal state of selection prompting logic, used by SaveDevice.
	/// </summary>
	enum SaveDevicePromptState
	{
		// Not doing anything.
		None,

		// Device selector on-screen, waiting for player to choose
		// one or cancel.
		ShowSelector,

		// Same as above, but the last sequence resulted in a 
		// canceled device selector, so the next selector using 
		// Prompt will be suppressed to avoid annoying players.
		PromptForCanceled,

		// Same as None, but the last sequence was reselecting a 
		// device after the device was disconnected from the system.  
		// So far the only way that we've been able to trigger this is 
		// by resetting an XBox 360 with the Memory Unit installed, but 
		// without having the TMU mode auto-switch configuration set 
		// on our application.
		ForceCanceledReselection,

		// Same as None, but the selected device has been discon-
		// nected from the system, so the next selector that uses
		// Force will be suppressed.
		PromptForDisconnected,

		// Reselect following disconnect situation.  We currently only 
		// see this situation when we've lost a TMU that was the previously 
		// selected device.  This happens on an XBox 360 if we don't have
		// the TMU auto-switch configured.
		ForceDisconnectedReselection,
	};

	/// <summary>
	/// Determines how both the load and save device selectors
	/// react to get-device-failed events.
	/// </summary>
	public enum StorageDeviceSelectorEventResponse
	{
		/// <summary>
		/// Don't prompt the user for a new device, just return the current
		/// device.
		/// </summary>
		None,

		/// <summary>
		/// Get a new device after prompting the user.
		/// </summary>
		Prompt,

		/// <summary>
		/// Get a new device; skip prompting if that's what we expect,
		/// but for odd cases make sure that we still prompt.  This 
		/// mode is intended to provide more prompt avoidance than 
		/// Prompt.
		/// </summary>
		Force,
	}

	public abstract class SaveDevice
	{
		private readonly string storageContainerName;
		private SaveDevicePromptState state = SaveDevicePromptState.None;
		private IAsyncResult selectorResult;

		/// <summary>
		/// The chosen device, or null until the selector has returned one.
		/// </summary>
		public StorageDevice Device { get; private set; }

		public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
		public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

		protected SaveDevice(string storageContainerName)
		{
			this.storageContainerName = storageContainerName;
		}

		/// <summary>
		/// Shows the device selector in the form the device needs.
		/// </summary>
		protected abstract void GetStorageDevice(AsyncCallback callback);

		/// <summary>
		/// Fills the arguments of a device event before the handlers see them.
		/// </summary>
		protected virtual void PrepareEventArgs(SaveDeviceEventArgs args)
		{
			args.Response = SaveDeviceEventResponse.Prompt;
			args.PlayerToPrompt = PlayerIndex.One;
		}

		/// <summary>
		/// Shows the selector, unless one is already on screen.
		/// </summary>
		public void PromptForDevice()
		{
			if (state == SaveDevicePromptState.ShowSelector)
			{
				return;
			}

			state = SaveDevicePromptState.ShowSelector;
			selectorResult = null;
			GetStorageDevice(DeviceSelected);
		}

		private void DeviceSelected(IAsyncResult result)
		{
			Device = Guide.EndShowStorageDeviceSelector(result);
			selectorResult = result;
		}

		public void Update()
		{
			if (state == SaveDevicePromptState.ShowSelector)
			{
				if (selectorResult == null)
				{
					return;
				}

				if (Device != null && Device.IsConnected)
				{
					state = SaveDevicePromptState.None;
				}
				else
				{
					state = SaveDevicePromptState.PromptForCanceled;
					RaiseEvent(DeviceSelectorCanceled);
				}
			}
			else if (Device != null && !Device.IsConnected)
			{
				Device = null;
				state = SaveDevicePromptState.PromptForDisconnected;
				RaiseEvent(DeviceDisconnected);
			}
		}

		private void RaiseEvent(EventHandler<SaveDeviceEventArgs> handler)
		{
			SaveDeviceEventArgs args = new SaveDeviceEventArgs();
			PrepareEventArgs(args);

			if (handler != null)
			{
				handler(this, args);
			}

			// Prompt asks again only for a lost device; after a cancel it stays quiet, so the
			// player is not asked twice. Force always asks again.
			if (args.Response == SaveDeviceEventResponse.Force ||
				(args.Response == SaveDeviceEventResponse.Prompt && state == SaveDevicePromptState.PromptForDisconnected))
			{
				PromptForDevice();
			}
		}
	}
}
