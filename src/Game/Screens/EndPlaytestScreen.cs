/*
 * Shows a black full-screen page stating that the test build may no longer be played after the
 * given date. Select and back are disabled so the player cannot dismiss it.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;

namespace Game.Screens
{

	/// <summary>
	/// This screen is displayed when the playtest version has expired,
	/// telling the player that it can no longer be played.
	/// </summary>
	class EndPlaytestScreen : MenuScreen
	{
		const float kDelay = 2;
		Texture2D backgroundTexture;
		string[] messages;

		public EndPlaytestScreen(PlayerIndex? i_controllingPLayer, System.DateTime date)
			: base(null, "music_menuForkSpoon", i_controllingPLayer)
		{
			SelectDisabled = true;
			BackDisabled = true;

			// The third line is the date in the current culture's default format.
			messages = new string[] { "This playtest version is not", "meant to be played after", date.ToString() };
		}

		public override void LoadContent()
		{
			backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/black");
		}

		public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Passes false for coveredByOtherScreen whatever the caller gives, so the screen
			// updates as if it were uncovered.
			base.Update(otherScreenHasFocus, false);

			if (ScreenState == ScreenState.Active)
			{
				// While active, each update pauses the game thread for one second.
				Thread.Sleep(1000);
			}
		}

		public override void Draw()
		{
			SpriteBatch spriteBatch = Globals.spriteBatch;
			Viewport vp = Globals.graphicsDevice.Viewport;
			Rectangle fullscreen = new Rectangle(0, 0, vp.Width, vp.Height);

			float TransitionAlpha = this.TransitionAlpha;
			SpriteFont font = Globals.screenManager.MenuItemFont;
			Color color = new Color(255, 255, 255, TransitionAlpha);
			// Lines are centred horizontally on the safe area and start 120 pixels below its top.
			Vector2 messagePosition = new Vector2(Globals.safeViewport.Center.X, Globals.safeViewport.Top + 120);


			spriteBatch.Begin();
			spriteBatch.Draw(backgroundTexture, fullscreen, color);

			foreach (string message in messages)
			{
				Vector2 size;
				if (message == null)
				{
					size.X = 0;
					size.Y = Globals.screenManager.MenuItemFont.LineSpacing;
				}
				else
				{
					// Subtracting half the measured size centres each line on messagePosition. Y
					// then advances by that line's height, and a null entry would leave a blank
					// line one LineSpacing tall.
					size = Globals.screenManager.MenuItemFont.MeasureString(message);
					Globals.videoManager.DrawShadowedString(message, Globals.screenManager.MenuItemFont, messagePosition - (size / 2), 1.0f, color);
				}
				messagePosition.Y += size.Y;
			}
			spriteBatch.End();

			base.Draw();
		}
	}
}
