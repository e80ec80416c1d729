/*
 * Wraps one race context in a menu screen and forwards loading, per-frame updates, drawing and
 * synchronisation to it. Input handling pushes a pause screen when the game window loses focus,
 * when the controlling pad has just been disconnected, or when a human player presses Back or
 * Start. A local flag keeps it to at most one pause screen per call. In attract mode, any select
 * or cancel press marks the race Finished, and the next Update turns that into an exit.
 * Synchronize exits the screen once the context is null or disposed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;
using Game.GameManagement;

namespace Game.Screens
{
	public class GameplayScreen : MenuScreen
	{

		//*** Instance
		private RaceContext RaceContext;

		//*************************************************************************
		// Init
		//*************************************************************************

		public GameplayScreen(RaceContext i_context, PlayerIndex? i_controllingPLayer)
			: base(null, null, i_controllingPLayer)
		{

			// Init instance
			this.RaceContext = i_context;

			// Set currect hint for gameplay
			if (i_context.GameContext.Definition.GameMode == GameMode.Attract)
				SetHint1("Continue", "textures/menu_accept");
		}

		//*************************************************************************
		// Disposable/Content
		//*************************************************************************

		public override void Dispose()
		{
			base.Dispose();
			RaceContext.Dispose();
		}

		public override void LoadContent()
		{
			RaceContext.LoadContent();
		}

		public override void UnloadContent()
		{
			// Unloading disposes the whole race context instead of keeping it for a later reload.
			RaceContext.Dispose();
		}

		//*************************************************************************
		// Update
		//*************************************************************************

		public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Base
			base.Update(otherScreenHasFocus, coveredByOtherScreen);

			// Check race context valid
			if (RaceContext != null)
			{
				// Only update if we are on top of the stack and not paused
				if (!coveredByOtherScreen && ScreenState == ScreenState.Active)
				{
					// Update game context & all child objects
					RaceContext.Update(Globals.elapsedTime);
				}

				// Check for attract-mode or demo finished
				if ((RaceContext.GameContext.Definition.GameMode == GameMode.Attract) &&
					(ScreenState == ScreenState.Active) &&
					(RaceContext.state >= GameState.Finished))
					ExitScreen();
			}

		}

		//*************************************************************************
		// Input
		//*************************************************************************

		public override void HandleInput(InputState input)
		{
			// Diregard input if we are exiting
			if (ScreenState != ScreenState.Active)
				return;

			// Handle ATTRACT/DEMO-MODE
			if (RaceContext.GameContext.Definition.GameMode == GameMode.Attract)
			{
				// Attract mode reads every pad (null player) and never pauses, so the return skips
				// all the pause checks below.
				PlayerIndex playerIndex;
				if ((input.IsMenuCancel(null, out playerIndex)) || (input.IsMenuSelect(null, out playerIndex)))
					RaceContext.state = GameState.Finished;
				return;
			}

			// Check for controllers
			bool paused = false;

			// Detect game losing focus
			if ((!paused) && (!Globals.game.IsActive))
			{
				// The window lost focus, so the race is paused with the same controlling player.
				// Setting the flag stops the later checks from adding a second pause screen.
				paused = true;
				Globals.screenManager.AddScreen(new PauseRaceScreen(RaceContext, ControllingPlayer));
			}

			// Detect removing controller
			if (!paused)
			{
				// With no controlling player there is no single pad to watch, so a disconnect
				// cannot pause the race here.
				if (ControllingPlayer != null)
				{
					// ControllingPlayer is cast to an int to index the input manager's pad array,
					// so values 0 to 3 map to pads One to Four.
					if (Globals.inputManager.pad[(int)ControllingPlayer].IsJustDisconnected)
					{
						paused = true;
						Globals.screenManager.AddScreen(new PauseRaceScreen(RaceContext, ControllingPlayer));
					}
				}
			}

			// Scan all gamers in game and find controller with pause
			if ((!paused) && (RaceContext != null))
			{
				int iGamer;
				PlayerIndex player;
				// Players are indexed in step with PlayerDefinition, so PlayerDefinition must have
				// at least players.Count entries. Each human's own PadIndex is checked, and the
				// pad that pressed is handed to the pause screen.
				for (iGamer = 0; iGamer < RaceContext.players.Count; iGamer++)
				{
					if ((RaceContext.GameContext.Definition.PlayerDefinition[iGamer].IsHuman) &&
						(input.IsPauseGame((PlayerIndex)RaceContext.GameContext.Definition.PlayerDefinition[iGamer].PadIndex, out player)))
					{
						paused = true;
						Globals.screenManager.AddScreen(new PauseRaceScreen(RaceContext, player));
						// Stops at the first pausing player so only one pause screen is pushed.
						break;
					}
				}
			}

		}

		//*************************************************************************
		// Draw
		//*************************************************************************

		public override void PrepareForDraw()
		{
			// Prepare all children
			if (RaceContext != null)
				RaceContext.PrepareForDraw();
		}


		/// <summary>
		/// TransitionAlpha runs 0 to 255 and is scaled to a 0 to 1 fade factor for the context. For
		/// example, 128 gives about 0.5.
		/// </summary>
		public override void Draw()
		{
			// Get context
			if (RaceContext != null)
				RaceContext.Draw(TransitionAlpha / (float)255);
		}

		//*************************************************************************
		// Screen synchronization
		//*************************************************************************

		public override void Synchronize()
		{
			// Base
			base.Synchronize();

			// Send synchronization to children
			if (RaceContext != null)
				RaceContext.Synchronize();

			// Check if we've disposed the gameContext and exit 
			if ((RaceContext == null) || (RaceContext.IsDisposed))
				ExitScreen();

		}

	}
}
