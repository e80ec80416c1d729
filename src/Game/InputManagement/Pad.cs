/*
 * Wraps one player's gamepad and keeps both this frame's and last frame's state, so edge events
 * such as a new press or a new connection are found by comparing the two. Update must run once per
 * frame before any query. It copies state into previous_state and reads a fresh state, with no
 * dead zone for racing wheels so that their small movements are kept. On the frame the pad becomes
 * connected, it re-reads the capabilities. Rumble goes through the global input manager's
 * settings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.InputManagement
{
	public class Pad
	{
        /// <summary> Player index. </summary>
		private PlayerIndex index;

        /// <summary> Current frame's gamepad state. </summary>
		public GamePadState state;

        /// <summary> Previous frame's gamepad state. </summary>
		public GamePadState previous_state;

        /// <summary> Gamepad capability information. </summary>
		public GamePadCapabilities caps;


		/**
		 * Constructor.
		 * @param i_index
		 */
		public Pad(PlayerIndex i_index)
		{
			index = i_index;
		}

        /// <summary>
        /// Gets capabilities information about the gamepad controller.
        /// </summary>
		public void Initialize()
		{
			// Capabilities are read here and again from Update on each new connection, so caps
			// describes the device plugged in most recently, and the wheel check in Update depends
			// on it.
			caps = GamePad.GetCapabilities(index);
		}

        /// <summary>
        /// Updates gamepad pad.
        /// </summary>
		public void Update()
		{
			// Track last update
			previous_state = state;

			// Racing wheel
			if (caps.GamePadType == GamePadType.Wheel)
				state = GamePad.GetState(index, GamePadDeadZone.None);

			// Other types of pads
			else state = GamePad.GetState(index);

			// Initialize pad if just connected
			if (IsJustConnected)
				Initialize();
		}

        /// <summary>
        /// Check if the game pad button is held down.
        /// </summary>
        /// <param name="button">The gamepad button to be checked.</param>
        /// <returns>True if the button is held down; false otherwise.</returns>
		public bool IsPressed(Buttons button) { return state.IsButtonDown(button); }

        /// <summary>
        /// Check if the gamepad button has just been held down.
        /// </summary>
        /// <param name="button">The gamepad button to be checked.</param>
        /// <returns>True if the button has just been pressed; false otherwise.</returns>
		public bool IsJustPressed(Buttons button)
		{
			// True only on the single Update where the button went from up to down; if A is held
			// for three frames, this returns true, then false, then false.
			return state.IsButtonDown(button) && !previous_state.IsButtonDown(button);
		}

        /// <summary>
        /// Sets rumble intensity of the left and right rumble motors.
        /// </summary>
        /// <param name="i_left">Intensity of the left rumble motor.</param>
        /// <param name="i_right">Intensity of the right rumble motor.</param>
		public void SetVibration(float i_left, float i_right)
		{
			// When rumble is disabled, no call is made at all; otherwise each motor is scaled, so
			// 0.5 with an intensity of 0.8 becomes 0.4.
			if (Globals.inputManager.RumbleEnabled)
                GamePad.SetVibration(index, i_left * Globals.inputManager.RumbleIntensity, i_right * Globals.inputManager.RumbleIntensity);
		}

        /// <summary>
        /// Getter of the connected state.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return state.IsConnected;
            }
        }

        /// <summary>
        /// Getter of the just connected state.
        /// </summary>
        public bool IsJustConnected
        {
            get
            {
                // True only on the Update where the pad changed from disconnected to connected,
                // which is also when Update re-initialises the capabilities.
                return (state.IsConnected && !previous_state.IsConnected) ? true : false;
            }
        }

        /// <summary>
        /// Getter of the just disconnected state.
        /// </summary>
		public bool IsJustDisconnected
        {
            get
            {
                // True only on the Update where a pad that was connected stops reporting as
                // connected.
                return (!state.IsConnected && previous_state.IsConnected) ? true : false;
            }
        }

        /// <summary>
        /// Getter of the left stick position.
        /// </summary>
        /// <returns>A Vector2 containing the flaot values of the x and y coordinates of the left stick.</returns>
		public Vector2 LeftStickPosition
		{
			get
            {
                // Each axis runs from -1 to 1, with positive Y meaning up, as XNA reports it.
                return state.ThumbSticks.Left;
            }
		}

        /// <summary>
        /// Getter for the right stick position.
        /// </summary>
        /// <returns>A Vector2 containing the flaot values of the x and y coordinates of the right stick.</returns>
		public Vector2 RightStickPosition
		{
			get
            {
                return state.ThumbSticks.Right;
            }
		}

        /// <summary>
        /// Getter for the left trigger values.
        /// </summary>
        /// <returns>The float depth value of the left trigger.</returns>
		public float LeftTrigger
		{
			get
            {
                // Trigger depth runs from 0 when released to 1 when fully pulled.
                return state.Triggers.Left;
            }
		}

        /// <summary>
        /// Getter for the right trigger values.
        /// </summary>
        /// <returns>The float depth value of the right trigger.</returns>
		public float RightTrigger
		{
			get
            {
                return state.Triggers.Right;
            }
		}
	}
}
