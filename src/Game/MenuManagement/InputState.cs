/*
 * Turns gamepad button states from the global input manager into menu and pause queries. Every
 * query goes through IsNewButtonPress, which is true only on the frame a button goes down, or
 * IsButtonPress, which is true while it is held. A null controlling player means any pad: pads One
 * to Four are tried in order, and the out parameter reports the pad that matched. Update holds no
 * state and does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.MenuManagement
{
	public class InputState
	{

		//*************************************************************************
		// Init
		//*************************************************************************

		public InputState()
		{
		}

		//*************************************************************************
		// Update
		//*************************************************************************

		public void Update()
		{
			// obsolete
		}

		//*************************************************************************
		// Menu Input
		//*************************************************************************

		public bool IsMenuStart(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
		}

        /// <summary>
        /// When the player is null, the || chain stops at the first pad that matches, so
        /// playerIndex names that pad. If no pad matches, playerIndex is left as Four. For example,
        /// a press on pad Two checks One, then Two, and returns true with Two.
        /// </summary>
        public bool IsNewButtonPress( Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex ) {
            if ( controllingPlayer != null ) {
                playerIndex = controllingPlayer.Value;

                // The PlayerIndex value, 0 to 3, indexes the input manager's pad array directly.
                int i = (int)playerIndex;
                return Globals.inputManager.pad[i].IsJustPressed( button );
            }
            else {
                return ( IsNewButtonPress( button, PlayerIndex.One, out playerIndex ) ||
                         IsNewButtonPress( button, PlayerIndex.Two, out playerIndex ) ||
                         IsNewButtonPress( button, PlayerIndex.Three, out playerIndex ) ||
                         IsNewButtonPress( button, PlayerIndex.Four, out playerIndex ) );
            }
        }
        /// <summary>
        /// Same as IsNewButtonPress but checks the held state, so it returns true on every frame
        /// the button is down.
        /// </summary>
        public bool IsButtonPress( Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex ) {
            if ( controllingPlayer != null ) {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                return Globals.inputManager.pad[i].IsPressed( button );
            }
            else {
                return ( IsButtonPress( button, PlayerIndex.One, out playerIndex ) ||
                         IsButtonPress( button, PlayerIndex.Two, out playerIndex ) ||
                         IsButtonPress( button, PlayerIndex.Three, out playerIndex ) ||
                         IsButtonPress( button, PlayerIndex.Four, out playerIndex ) );
            }
        }

		public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			// In a combined query, playerIndex comes from the last check that ran. If neither
			// button matches, it is the pad from the Start check.
			return IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
		}

		public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			// Back appears both here and in IsPauseGame, so a single Back press satisfies both
			// queries.
			return IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
		}

		public bool IsMenuLeft(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex);
		}

		public bool IsMenuRight(PlayerIndex? controllingPlayer,out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex);
		}

		/// <summary>
		/// Uses just-pressed checks, so it returns exactly what IsMenuLeft returns.
		/// </summary>
		public bool IsMenuLeftPressed(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex);
		}

		public bool IsMenuRightPressed(PlayerIndex? controllingPlayer,out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex);
		}

		/// <summary>
		/// Up and down read only the D-pad and the left stick, while left and right also read the
		/// right stick.
		/// </summary>
		public bool IsMenuUp(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
		}

		public bool IsMenuDown(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			return IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
		}

		public bool IsPauseGame(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			// Start is also a menu select, so one press can both select and pause if both are
			// queried.
			return IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
				   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
		}

	}
}
