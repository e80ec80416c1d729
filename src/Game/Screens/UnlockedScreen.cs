/*
 * Takes six earlier achievement flags, compares each with the current saved game, and collects a
 * display name for every flag that differs. Draw shows a header over the background, then lists
 * those names centred below it. Pressing A or Start on any pad plays a sound and sets a request
 * flag. The exit itself happens in Synchronize, and Back is disabled, so selecting is the only way
 * to leave.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game.MenuManagement;

namespace Game.Screens
{
	internal class UnlockedScreen : MenuScreen
	{

		//*** Instance
		private bool SendExitCommand;
		private Texture2D backgroundTexture;

		// cache data
		bool AchievementRoyalcarCache;
		bool AchievementBattlecarCache;
		bool AchievementShoppingcarCache;
		bool AchievementMirroredCupCache;
		bool AchievementAllBlackCache;
		bool AchievementGoldyCache;

		// List of achievements won
		private List<String> achievements = new List<string>();

		/// <summary>
		/// A three-line header. Draw picks this version only when exactly one item is listed.
		/// </summary>
		private string[] one_achievement_messages = { "Congratulations!", "You have unlocked", "the following item:" };
		private string[] multiple_achievement_messages = { "Congratulations!", "You have unlocked", "the following items:" };

		//*************************************************************************
		// Init
		//*************************************************************************

		/// <summary>
		/// Constructor venturing forth.
		/// </summary>
		public UnlockedScreen(PlayerIndex? i_controllingPLayer, bool AchievementRoyalcarCache, bool AchievementBattlecarCache, bool AchievementShoppingcarCache, bool AchievementMirroredCupCache, bool AchievementAllBlackCache, bool AchievementGoldyCache)
			: base("New Item Unlocked", "music_menuMorningWorkout", i_controllingPLayer)
		{
			this.AchievementRoyalcarCache = AchievementRoyalcarCache;
			this.AchievementBattlecarCache = AchievementBattlecarCache;
			this.AchievementShoppingcarCache = AchievementShoppingcarCache;
			this.AchievementMirroredCupCache = AchievementMirroredCupCache;
			this.AchievementAllBlackCache = AchievementAllBlackCache;
			this.AchievementGoldyCache = AchievementGoldyCache;

			// add the achievement won to the achievement won message
			if (AchievementRoyalcarCache != Globals.gameManager.SavedGame.AchievementRoyalcar)
			{
				// A flag counts as unlocked whenever it differs from the saved value, in either
				// direction. The order of these checks sets the order the names appear on screen.
				achievements.Add("ROYALCAR");
			}
			if (AchievementBattlecarCache != Globals.gameManager.SavedGame.AchievementBattlecar)
			{
				achievements.Add("BATTLECAR");
			}
			if (AchievementShoppingcarCache != Globals.gameManager.SavedGame.AchievementShoppingcar)
			{
				achievements.Add("SHOPPINGCAR");
			}
			if (AchievementMirroredCupCache != Globals.gameManager.SavedGame.AchievementMirroredCup)
			{
				achievements.Add("MIRRORED CUP");
			}
			if (AchievementAllBlackCache != Globals.gameManager.SavedGame.AchievementAllBlack)
			{
				achievements.Add("ALL BLACK");
			}
			if (AchievementGoldyCache != Globals.gameManager.SavedGame.AchievementGoldy)
			{
				achievements.Add("GOLDY");
			}

			// No cancel on this menu
			BackDisabled = true;

			// Continue on this menu
			SetHint1("Continue", "textures/menu_accept");
		}

		//*************************************************************************
		// Load Content
		//*************************************************************************

		public override void LoadContent()
		{
			backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
		}

		//*************************************************************************
		// Input
		//*************************************************************************

		public override void HandleInput(InputState input)
		{
			// Detect key
			PlayerIndex playerIndex;
			if (input.IsMenuSelect(null, out playerIndex))
			{
				// Input only records the request, and Synchronize performs the exit.
				SendExitCommand = true;
				Globals.audioManager.PlaySound("menu_buttonA");
			}
		}

		//*************************************************************************
		// Synchronization
		//*************************************************************************

		public override void Synchronize()
		{
			// Base
			base.Synchronize();

			// Process key opening menu
			if (SendExitCommand)
			{
				// Clearing the flag first means ExitScreen runs once per press.
				SendExitCommand = false;
				ExitScreen();
			}

		}

		//*************************************************************************
		// Draw
		//*************************************************************************
		public override void Draw()
		{
			// The background fills a fixed 1280x720 rectangle instead of the current viewport.
			Rectangle fullscreen = new Rectangle(0, 0, 1280, 720);
			// The colour values are pure red. Its alpha follows the transition so the
			// header fades in and out.
			Color red = new Color(255, 0, 0, TransitionAlpha);
			Color white = new Color(255, 255, 255, TransitionAlpha);
			// set screen offset
			Vector2 screen_pos = new Vector2((float)Globals.safeViewport.Center.X, (float)Globals.safeViewport.Top + 50);
			// With zero or several items the plural header is used. For example, one name gives
			// "the following item:".
			string[] achievement_messages = (achievements.Count == 1) ? one_achievement_messages : multiple_achievement_messages;
			// draw background
			Globals.spriteBatch.Begin();
			Globals.spriteBatch.Draw(backgroundTexture, fullscreen, new Color(255, 255, 255, TransitionAlpha));

			// draw titles
			for (int i = 0; i < achievement_messages.Length; i++)
			{
				// Red marks the first line and any line that follows a null entry. Every other
				// header line is drawn white.
				Color tintColor = ((i == 0) || (achievement_messages[i - 1] == null)) ? red : white;
				Vector2 measure;
				// measure string
				if (achievement_messages[i] == null)
				{
					// A null entry draws nothing but still moves the cursor down by one font line.
					measure.X = 0;
					measure.Y = Globals.screenManager.MenuItemFont.LineSpacing;
				}
				else
				{
					measure = Globals.screenManager.MenuItemFont.MeasureString(achievement_messages[i]);
					// Subtracting half the measured size centres the text on screen_pos, and the
					// extra 50 pushes it lower. So the first line's centre sits 100 pixels below
					// the safe area's top. For example, a 200-wide string centred at x 640 starts
					// at x 540.
					Globals.videoManager.DrawShadowedString(achievement_messages[i], Globals.screenManager.MenuItemFont, screen_pos - (measure / 2) + new Vector2(0, 50), 1f, tintColor);
				}
				// Each line moves the cursor down by its own height, so the item names continue
				// directly under the header.
				screen_pos.Y += measure.Y;
			}
			// print achievements
			for (int i = 0; i < achievements.Count; i++)
			{
				Vector2 measure;
				Color tintColor = Color.Yellow;
				// Yellow takes the transition alpha so the item names fade together with the
				// header.
				tintColor.A = TransitionAlpha;
				// measure text
				if (achievements[i] == null)
				{
					measure.X = 0;
					measure.Y = Globals.screenManager.MenuItemFont.LineSpacing;
				}
				else
				{
					measure = Globals.screenManager.MenuItemFont.MeasureString(achievements[i]);
					Globals.videoManager.DrawShadowedString(achievements[i], Globals.screenManager.MenuItemFont, screen_pos - (measure / 2) + new Vector2(0, 50), 1.0f, tintColor);
				}
				screen_pos.Y += measure.Y;
			}

			Globals.spriteBatch.End();


			// The sprite batch is ended before the base draw, which runs its own drawing
			// afterwards.
			base.Draw();
		}

	}
}
