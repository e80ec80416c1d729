/*
 * Holds one Pad for each of the four player indices, stored at the index's integer value, and
 * updates all four each frame.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Game.InputManagement
{
	/// <summary>
	/// The input manager reads the user input from both, the keyboard and the gamepad.
	/// It groups the available input buttons into a more abstract subset of buttons which
	/// are suitable for the game.
	/// </summary>
	public class InputManager 
	{
		public Pad[] pad;

		public bool RumbleEnabled = true;
		public float RumbleIntensity = 1.0f;

		public InputManager()
		{
		}

		/// <summary>
		/// Must run before Update, because the pad array stays null until it does.
		/// </summary>
		public void Initialize()
		{
			// Rumble on or off comes from settings, while RumbleIntensity keeps its field value;
			// the results screen sets it to zero.
			RumbleEnabled = Globals.settings.GetBool("i_rumbleenabled");

			pad = new Pad[4];
			pad[(int)PlayerIndex.One] = new Pad(PlayerIndex.One);
			pad[(int)PlayerIndex.Two] = new Pad(PlayerIndex.Two);
			pad[(int)PlayerIndex.Three] = new Pad(PlayerIndex.Three);
			pad[(int)PlayerIndex.Four] = new Pad(PlayerIndex.Four);
		}

		public void Update()
		{
			pad[(int)PlayerIndex.One].Update();
			pad[(int)PlayerIndex.Two].Update();
			pad[(int)PlayerIndex.Three].Update();
			pad[(int)PlayerIndex.Four].Update();
		}

		public void UpdateEvents()
		{
		}
	}
}
