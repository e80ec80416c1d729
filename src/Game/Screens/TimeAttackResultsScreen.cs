/*
 * Shows the raced scene's saved leaderboard of up to ten time attack entries over a
 * half-transparent background, and makes the row at the passed rank pulse in orange. The
 * constructor mutes game audio and rumble and picks the scene's save entry by its position in the
 * scene definition list. Draw formats each saved ghost's total and best lap times as minutes,
 * seconds and milliseconds. Only the menu select input leaves the screen, and it hands over to the
 * end race screen for the player who pressed it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Game.MenuManagement;
using Game.GameManagement;
using Game.InputManagement;
using Game.SceneManagement;

namespace Game.Screens
{
	/// <summary>
	/// Shows the time attack leaderboard of the raced scene after a race,
	/// highlighting the rank that was just reached.
	/// </summary>
	internal class TimeAttackResultsScreen : MenuScreen
	{
		Texture2D background;

		float time;
		/// <summary>
		/// Zero-based row to highlight; a value outside 0 to 9 highlights no row.
		/// </summary>
		int rank;
		TimeAttackSaveItem timeAttackSaveItem;
		RaceContext RaceContext;

		Texture2D[] controllerTexture = new Texture2D[4];
		Texture2D[] carTexture = new Texture2D[4];

		/// <summary>
		/// Back is disabled, so pressing select is the only way out of this popup.
		/// </summary>
		public TimeAttackResultsScreen(RaceContext RaceContext, int rank, PlayerIndex? i_controllingPLayer)
			: base(null, "music_menuMorningWorkout", i_controllingPLayer)
		{
			menuTitle = String.Format("{0} leaderboard:", RaceContext.Definition.SceneDefinition.Name);
			this.RaceContext = RaceContext;
			this.rank = rank;

			Globals.audioManager.GameVolume = 0.0f;
			Globals.inputManager.RumbleIntensity = 0.0f;

			this.IsPopup = true;
			
			background = Globals.contentManager.Load<Texture2D>("textures/menu_leaderboard");

			SetHint1("Proceed", "textures/menu_accept");
			BackDisabled = true;

			// Save data is found by the scene definition's index in sceneDefinitions, so both
			// lists must share the same order; if the definition is missing, IndexOf gives -1 and
			// the lookup fails.
			timeAttackSaveItem = Globals.gameManager.SavedGame.timeAttackSaveData[
				Globals.gameManager.sceneDefinitions.IndexOf(RaceContext.Definition.SceneDefinition)];
		}

		/// <summary>
		/// Draws the leaderboard.
		/// </summary>
		public override void Draw()
		{
			Vector2 size = new Vector2(background.Width, background.Height);
			Vector2 pos = new Vector2(Globals.safeViewport.Center.X, Globals.safeViewport.Center.Y) - size * 0.5f;
			// The rows start 40% of the background's size from the centre, inside its 50% edge;
			// with an 800x600 background the text begins 320 left and 240 above centre.
			Vector2 ranksPos = new Vector2(Globals.safeViewport.Center.X, Globals.safeViewport.Center.Y) - size * 0.8f * 0.5f;

			float h = 40.0f;

			Globals.spriteBatch.Begin();

			// The background fades in with the screen, but only to half of TransitionAlpha.
			Globals.videoManager.DrawSprite(background, (int)pos.X, (int)pos.Y, background.Width, background.Height, new Color(255, 255, 255, (byte)(0.5f * TransitionAlpha)));

			// Ten rows are always drawn, and rows past the saved ghosts show only their number.
			for (int i = 0; i < 10; i++)
			{
				Vector2 rowPosition = ranksPos + new Vector2(0.0f, h * i);

				String s;

				if (timeAttackSaveItem.ghosts.Count > i)
				{
					GhostSaveItem ghostSaveItem = timeAttackSaveItem.ghosts[i];

					// Times are truncated, not rounded: a TotalTime of 75.5 gives 1 minute, 15
					// seconds and 500 milliseconds, shown as 01:15.500.
					int totalMinutes = (int)(ghostSaveItem.TotalTime) / 60;
					int totalSeconds = (int)(ghostSaveItem.TotalTime) % 60;
					int totalMilliseconds = (int)(ghostSaveItem.TotalTime * 1000.0f) % 1000;
					int bestMinutes = (int)(ghostSaveItem.BestTime) / 60;
					int bestSeconds = (int)(ghostSaveItem.BestTime) % 60;
					int bestMilliseconds = (int)(ghostSaveItem.BestTime * 1000.0f) % 1000;

					s = String.Format("{0,2:G}. '{1}' - {2:D2}:{3:D2}.{4:D3} - BEST LAP {5:D2}:{6:D2}.{7:D3}",
						i + 1, ghostSaveItem.GamerTag, totalMinutes, totalSeconds, totalMilliseconds, bestMinutes, bestSeconds, bestMilliseconds);
				}
				else
				{
					s = String.Format("{0,2:G}.", i + 1);
				}

				SpriteFont font = Globals.screenManager.MenuItemFont;
				Vector2 size2 = font.MeasureString(s);

				Color color;

				if (i == rank)
				{
					// The blend factor follows Globals.time at rate 10, so the new entry's colour
					// swings between the two oranges.
					color = Color.Lerp(new Color(255, 153, 051), new Color(255, 051, 000, 255), 0.5f + 0.5f * MathUtils.Sin(10.0f * Globals.time));
					// The lerped alpha is replaced, so the highlighted row fades in and out with
					// the screen like the other rows.
					color.A = TransitionAlpha;
				}
				else
				{
					color = new Color(255, 255, 255, TransitionAlpha);
				}

				Globals.videoManager.DrawShadowedString(s, font, rowPosition, 0.8f, color);
			}

			Globals.spriteBatch.End();

			base.Draw();
		}

		public override void Synchronize()
		{
			base.Synchronize();
		}

		public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(otherScreenHasFocus, coveredByOtherScreen);

			// Each frame adds at most one second, so a long stall cannot make time jump.
			time += Math.Min(Globals.elapsedTime, 1.0f);
		}

		/// <summary>
		/// Proceeds to the end race screen once the player accepts.
		/// </summary>
		/// <param name="input">The input handler.</param>
		public override void HandleInput(InputState input)
		{
			// Input is ignored while the screen is transitioning or covered.
			if (ScreenState != ScreenState.Active)
			{
				return;
			}

			PlayerIndex playerIndex;

			// The pad that pressed select is passed on, so the end race screen is controlled by
			// that player.
			if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
			{
				this.ExitScreen();
				Globals.screenManager.AddScreen(new EndRaceScreen(RaceContext, playerIndex));
				// Returning here skips the base menu handling once the screen has been replaced.
				return;
			}
			base.HandleInput(input);
		}
	}
}
