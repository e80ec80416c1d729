/*
 * Transition states a menu screen moves through: fading on, fully active, fading off and hidden.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.AudioManagement;
using Game.ContentManagement;

namespace Game.MenuManagement
{
	#region Screen Control Types

	/// <summary>
	/// Enum describes the screen transition state.
	/// </summary>
	public enum ScreenState
	{
		TransitionOn,
		Active,
		TransitionOff,
		Hidden,
	}

	#endregion
}
