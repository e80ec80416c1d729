/*
 * Enums that drive storage-device selection. SaveDeviceEventResponse and
 * StorageDeviceSelectorEventResponse set how a failed get-device request is answered: ignore it,
 * prompt, or force a prompt. The internal SaveDevicePromptState records where the prompting
 * sequence stands. Its cancel and disconnect states remember how the last sequence ended, so the
 * next Prompt or Force selector can be suppressed instead of asking the player again.
 * SaveDevicePromptState has no access modifier, so it is internal to its assembly.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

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
}
