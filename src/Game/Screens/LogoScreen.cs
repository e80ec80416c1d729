/*
 * Shows a full-screen logo texture and starts preloading the menu's textures and models when
 * content loads. On the first Update where the screen is Active, it records the time, sets started
 * and blocks the thread for three seconds. On the next active Update, it exits and pushes the
 * saving warning screen. Input is ignored throughout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;

namespace Game.Screens
{

	internal class LogoScreen : MenuScreen
	{

		//*** Consts
		private const float kDelay = 3.0f;

		//*** Instance
		private Texture2D backgroundTexture;
		/// <summary>
		/// Splits the two active updates: false means the wait has not happened yet, and true means
		/// the next active update leaves the screen.
		/// </summary>
		private bool started;
		private float startTime;

		//*************************************************************************
		// Init
		//*************************************************************************

		public LogoScreen(PlayerIndex? i_controllingPLayer)
			: base(null, null, i_controllingPLayer)
		{
		}

		//*************************************************************************
		// Content
		//*************************************************************************

		public override void LoadContent()
		{

			// Load background
			backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_DraleTec");

			// Preload menu
			bool PRELOAD_CONTENT_FOR_HACKERS = true;
			// Wildcard path patterns are handed to the preloader so the menu's textures and car
			// models are loaded before the menus need them.
			if (PRELOAD_CONTENT_FOR_HACKERS)
			{
				List<string> resources = new List<String>();
				resources.Add("Textures/Menu_b*");
				resources.Add("Textures/Menu_ico_*");
				resources.Add("Textures/Menu_car*");
				resources.Add("Models/vc_*");
				Globals.preloader.PreloadContent(true, resources);
			}

		}

		//*************************************************************************
		// Input
		//*************************************************************************

		public override void HandleInput(InputState input)
		{
		}

		//*************************************************************************
		// Update
		//*************************************************************************

		public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Base
			base.Update(otherScreenHasFocus, coveredByOtherScreen);

			// Enter state
			if (ScreenState == ScreenState.Active)
			{

				// Wait on logo for 3 Seconds
				if (!started)
				{
					startTime = Globals.time;
					started = true;
					// Sleep blocks the game thread, so nothing updates or draws for these three
					// seconds. The wait only starts once the screen has finished transitioning in
					// and become Active.
					System.Threading.Thread.Sleep(3000);
				}
				else
				{
					// Goto saving warning screen
					ExitScreen();
					// The current screen exits first, then the next screen is queued, so the logo
					// hands over straight to the saving warning.
					Globals.screenManager.AddScreen(new SavingWarning(null));
				}

			}

		}

		//*************************************************************************
		// Draw
		//*************************************************************************

		public override void Draw()
		{
			// Render resources
			SpriteBatch batch = Globals.spriteBatch;
			// The texture is stretched to the current viewport size, whatever its aspect ratio.
			Viewport viewport = Globals.graphicsDevice.Viewport;
			Rectangle spriteRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);
			// TransitionAlpha is used as the colour's alpha so the logo fades with the screen
			// transition.
			Color color = new Color(255, 255, 255, TransitionAlpha);

			// Render background
			batch.Begin();
			batch.Draw(backgroundTexture, spriteRectangle, color);
			batch.End();

			// Base render effect
			base.Draw();
		}

	}

}
