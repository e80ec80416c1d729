using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Game.AudioManagement;
using Game.SceneManagement;
using Game.GameManagement.SceneObjects;
using Game.Screens;
using Game.ParticleManagement;

namespace Game.GameManagement
{
	/// <summary>
	/// The central object of a race, initializes and stores all race information
	/// regarding players, graphics, physics, UI, input and audio
	/// </summary>
	public class RaceContext : IDisposable
	{
		/// <summary>
		/// The game context for the whole game session.
		/// </summary>
		public GameContext GameContext;

		/// <summary>
		/// The race definition, containing all players info, scenes, and so on.
		/// </summary>
		public RaceDefinition Definition;

		public Game.Screens.GameplayScreen GameplayScreen;

		public List<Player> players = new List<Player>();

		public List<HumanPlayer> humanPlayers = new List<HumanPlayer>();
		public List<PlayerView> playerViews = new List<PlayerView>();

		/// <summary>
		/// Set to true if the gameplay is being updated.
		/// </summary>
		public bool IsUpdatable;

		// Set to true if the gameplay is being synchronized
		public bool IsSynchronizable;

		/// <summary>
		/// Set to true if the gameplay is being rendered.
		/// </summary>
		public bool IsDrawable;
        
		/// <summary>
		/// Set to true when the gameplay is disposed.
		/// </summary>
		public bool IsDisposed;

		/// <summary>
		/// Set to true when the gameplay is paused
		/// </summary>
		public bool IsPaused;

		public GameState state;

		public SceneContext sceneContext;

		public List<Player> sortedPlayers;

		public List<Player> finishedPlayers = new List<Player>();

		PlayerDefinition[] BackupPlayerDefinitions;

		GhostRecorder ghostRecorder;

		/// <summary>
		/// The current game time, in milliseconds.
		/// This is a constant measure of time, and is used for all main time-control methods.
		/// </summary>
		public float time;

		/// <summary>
		/// The current elapsed game time, in milliseconds.
		/// This is a variable measure of time, and must never be used as an effective time measure.
		/// </summary>
		public float elapsedTime;

		/// <summary>
		/// The time in which the hurryUp transition occurs.
		/// </summary>
		public float hurryUpTime;
        
		/// <summary>
		/// The time in which the last humans finish the race.
		/// </summary>
		public float finishedTime;

		Matrix OcclusionOffsetMatrix = Matrix.CreateScale(0.5f, 1.0f, 0.5f) * Matrix.CreateTranslation(0.5f, 0.0f, 0.5f);

		int TimeAttackRank = -1;

		/// <summary>
		/// The achievement flags before this race unlocked something, or null.
		/// </summary>
		bool[] AchievementsBeforeUnlock;

		/// <summary>
		/// Constructor
		/// </summary>
		public RaceContext(GameContext i_context, RaceDefinition i_definition)
		{
			GameContext = i_context;
			Definition = i_definition;
			// A copy of each definition's values, so that a retry can undo what the race added.
			BackupPlayerDefinitions = Array.ConvertAll(GameContext.Definition.PlayerDefinition, p => new PlayerDefinition(p.Index)
				{ LastRank = p.LastRank, GoldCups = p.GoldCups, SilverCups = p.SilverCups, BronzeCups = p.BronzeCups, TotalTime = p.TotalTime });
		}

		/// <summary>
		/// Disposes the RaceContext
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed == false)
			{
				IsDisposed = true;
				IsUpdatable = false;
                IsSynchronizable = false;
				IsDrawable = false;

				// check if the dispose is called before the Initialization has called
				if (sceneContext != null)
				{
					sceneContext.Dispose();
					sceneContext = null;
				}

				// Resets the vibration
				Globals.inputManager.pad[0].SetVibration(0, 0);
				Globals.inputManager.pad[1].SetVibration(0, 0);
				Globals.inputManager.pad[2].SetVibration(0, 0);
				Globals.inputManager.pad[3].SetVibration(0, 0);
			}
		}

		/// <summary>
		/// Loads all the race graphics, physical scenery, cameras, and so on
		/// </summary>
		public void LoadContent()
		{
			if (IsDisposed == false)
			{
				time = Globals.gameManager.kRaceStartTime;

				bool enableOccluders = true;
				if (humanPlayers.Count > 2 || Definition.Weather == SceneWeather.Foggy || Definition.Weather == SceneWeather.Rainy || Definition.Weather == SceneWeather.Snowy)
				{
					enableOccluders = false;
				}

				sceneContext = new SceneContext(Globals.contentManager.Load<SceneModel>(Definition.SceneDefinition.Filename),
												true, true, true, enableOccluders, Definition.Reversed);

				sceneContext.SetWeather(Definition.Weather);
				if (Definition.Time == SceneTime.Morning)
				{
                    sceneContext.SetTime(Globals.gameManager.kMorningHour * 3600);
				}
				else if (Definition.Time == SceneTime.Afternoon)
				{
					sceneContext.SetTime(Globals.gameManager.kAfternoonHour * 3600);
				}
				else if (Definition.Time == SceneTime.Evening)
				{
					sceneContext.SetTime(Globals.gameManager.kEveningHour * 3600);
				}
				else if (Definition.Time == SceneTime.Night)
				{
					sceneContext.SetTime(Globals.gameManager.kNightHour * 3600);
				}

				Definition.MaxLaps = Definition.SceneDefinition.maxLaps;

				// Initialize TimeAttack mode ghost recorder
				if (this.GameContext.Definition.GameMode == GameMode.TimeAttack)
					ghostRecorder = new GhostRecorder();

				// Sets the scene ambience
				if (Globals.audioManager.Enabled && Definition.SceneDefinition.ambience != null && Definition.SceneDefinition.ambience != "")
				{
					ambientSound = new SoundEmitter(sceneContext.soundContext, Definition.SceneDefinition.ambience);
					ambientSound.Play();
				}

				// Initialize debris emitter
				if (Definition.SceneDefinition.enableDebrisEmission == true)
				{
					var ps = sceneContext.particleSystems.Find((ParticleSystem system) => system.settingsName == Definition.SceneDefinition.debrisParticleSystem);
					if (ps != null)
						DebrisSystem = ps;
					else
					{
						DebrisSystem = new ParticleSystem(Definition.SceneDefinition.debrisParticleSystem);
						sceneContext.particleSystems.Add(DebrisSystem);
					}
				}
				
				// Global time multiplier
				sceneContext.sceneRenderer.TimeMultiplier = Definition.SceneDefinition.timeMultiplier;

				// Sets the position where cars grid has to be positioned
				Vector3 StartPoint, Direction, Right;
				Quaternion StartRot;

				if (sceneContext.spline != null)
				{
					StartPoint = sceneContext.spline.StartPosition();
					StartRot = sceneContext.spline.Segments[0].rotation;
					Direction = sceneContext.spline.Segments[sceneContext.spline.Segments.Length - 1].normal;
					Right = Vector3.Cross(Direction, Vector3.Up);
				}
				else
				{
					StartPoint = Vector3.Zero;
					StartRot = Quaternion.Identity;
					Direction = Vector3.Forward;
					Right = Vector3.Right;
				}

				// A player is created for each player definition in the game context
				for (int i = 0; i < GameContext.Definition.PlayerCount; i++)
				{
					PlayerDefinition playerDef = GameContext.Definition.PlayerDefinition[i];
					int gridRow;
					if (GameContext.Definition.GameMode == GameMode.TimeAttack)
					{
						gridRow = 0;
					}
					else
					{
						if (playerDef.LastRank == -1)
							gridRow = GameContext.Definition.PlayerCount - i - 1;
						else
							gridRow = GameContext.Definition.PlayerCount - playerDef.LastRank - 1;
					}

					Vector3 position = StartPoint + Direction * (-1 - gridRow * 2) + Right * (-1 + 2 * (gridRow % 2)) + 0.1f * Vector3.Up;
					Transform transform = new Transform(position, StartRot);

					// Player
					if (GameContext.Definition.PlayerDefinition[i].IsHuman)
					{
						CarDefinition carDefinition = GameContext.Definition.PlayerDefinition[i].CarDefinition;

						CarObject car = new CarObject(this, carDefinition, transform);
						HumanPlayer human = new HumanPlayer(this, playerDef, car, humanPlayers.Count);

						players.Add(human);
						humanPlayers.Add(human);
					}
					// Ghost
					else if (this.GameContext.Definition.GameMode == GameMode.TimeAttack)
					{
						if (Globals.gameManager.SavedGame != null)
						{
							int sceneIndex = Globals.gameManager.sceneDefinitions.IndexOf(Definition.SceneDefinition);
							TimeAttackSaveItem item = Globals.gameManager.SavedGame.timeAttackSaveData[sceneIndex];

							if (item != null && item.ghosts != null && item.ghosts.Count > 0)
							{
								GhostSaveItem ghostSave = item.ghosts[0];

								if (ghostSave.Time != null)
								{
									CarDefinition carDefinition = Globals.gameManager.carDefinitions[ghostSave.CarDefinitionIndex];
									playerDef.CarDefinition = carDefinition;

									CarObject ghostCar = new CarObject(this, carDefinition, transform);
									GhostPlayer ghostPlayer = new GhostPlayer(this, playerDef, ghostCar, ghostSave);

									players.Add(ghostPlayer);
								}
							}
						}
					}
					// Cpu
					else
					{
						CarDefinition carDefinition = GameContext.Definition.PlayerDefinition[i].CarDefinition;

						CarObject car = new CarObject(this, carDefinition, transform);
						CpuPlayer cpu = new CpuPlayer(this, GameContext.Definition.PlayerDefinition[i], car);

						players.Add(cpu);
					}
				}

				sortedPlayers = new List<Player>();
				foreach (Player p in players)
				{
					sortedPlayers.Add(p);
				}

				// Camera views are initialized for players
				if(GameContext.Definition.GameMode == GameMode.Attract)
				{
					players[0].InitializeCameras(16.0f/9.0f);
				}
				else
				{
					foreach (HumanPlayer human in humanPlayers)
					{
						float aspectRatio;
                        if(GameContext.Definition.HumanPlayers == 1)
                        {
                            aspectRatio = 16.0f/9.0f;
						}
						else if(GameContext.Definition.HumanPlayers == 2)
						{
							aspectRatio = 32.0f/9.0f;
						}
						else
						{
							aspectRatio = 16.0f/9.0f;
						}

						human.InitializeCameras(aspectRatio);
				}
				}
				
				// The avatars that accompany behind the car will follow a different player
				if(GameContext.Definition.GameMode == GameMode.Attract)
				{
					sceneContext.SetAvatarsTarget(players[0].carObject);				
				}
				else
				{
					for (int i = 0; i < sceneContext.AvatarObjects.Count; i++)
					{
						int index = RandomGenerator.RandomInt(0, humanPlayers.Count - 1);
						SceneObject target = humanPlayers[index].carObject;
						sceneContext.AvatarObjects[i].SetTarget(target);
					}
				}

			    // The scene renderers are initialized
				if(GameContext.Definition.GameMode == GameMode.Attract)
				{
                    bool initializeCascades = false;
					bool sunShadowEnabled = false;
					bool headlightsShadowEnabled = false;
					bool ambientOcclusionEnabled = false;
					bool additionalFxEnabled = false;
					if(Definition.SceneDefinition.disableSunShadow)
					{
						sunShadowEnabled = true;
					}
					if(Definition.Weather == SceneWeather.Foggy || Definition.Weather == SceneWeather.Rainy || Definition.Weather == SceneWeather.Snowy)
					{
						sunShadowEnabled = true;
					}
					if(Definition.Weather == SceneWeather.Foggy || Definition.Weather == SceneWeather.Rainy || Definition.Weather == SceneWeather.Snowy)
					{
						headlightsShadowEnabled = true;
					}

					sceneContext.sceneRenderer.Initialize(1, initializeCascades, sunShadowEnabled, ambientOcclusionEnabled, headlightsShadowEnabled, additionalFxEnabled);
					sceneContext.PrepareForDraw();
					
					playerViews.Add(new PlayerView(players[0], 0, sceneContext.sceneRenderer));
				}
				else
				{
                    bool initializeCascades = false;
					bool sunShadowEnabled = false;
					bool headlightsShadowEnabled = false;
					bool ambientOcclusionEnabled = false;
					bool additionalFxEnabled = false;
					if(Definition.SceneDefinition.disableSunShadow)
					{
						sunShadowEnabled = true;
					}
					if(Definition.Weather == SceneWeather.Foggy || Definition.Weather == SceneWeather.Rainy || Definition.Weather == SceneWeather.Snowy)
					{
						sunShadowEnabled = true;
						headlightsShadowEnabled = true;
					}
					if(humanPlayers.Count >= 2)
					{
						headlightsShadowEnabled = true;
					}
					if(humanPlayers.Count > 1)
					{
						ambientOcclusionEnabled = true;
					}
					
					sceneContext.sceneRenderer.Initialize(humanPlayers.Count, initializeCascades, sunShadowEnabled, ambientOcclusionEnabled, headlightsShadowEnabled, additionalFxEnabled);
					sceneContext.PrepareForDraw();

					foreach (HumanPlayer human in humanPlayers)
					{
						playerViews.Add(new PlayerView(human, human.HumanIndex, sceneContext.sceneRenderer));
					}
				}

			    // Physics are enabled
				sceneContext.physicsContext.Enabled = true;
				PhysicsWarmUp();

				sceneContext.soundContext.Enabled = true;

				// Music is started
				if (Definition.SceneDefinition.music != null && Definition.SceneDefinition.music != "")
				{
					music = Globals.audioManager.SetMusic(Definition.SceneDefinition.music);
				}

				// Race is started
				BeginState(GameState.StartingGrid);
				IsUpdatable = true;
				Update(0.0f);

				IsSynchronizable = true;
				Synchronize();

				// Enable the game modules
				sceneContext.aiContext.Enabled = true;
				sceneContext.sceneRenderer.Enabled = true;

				// Everything is drawn
				IsDrawable = true;
			}
		}

		private void PhysicsWarmUp()
		{
			foreach (Player player in players)
			{
				if (player is GhostPlayer)
					player.carObject.vehicle.Chassis.Body.DisableBody();
				else
					player.carObject.vehicle.Chassis.Body.EnableBody();
			}

			sceneContext.DoPhysicsWarmUp();
			sceneContext.Update(0.016666668f);
			sceneContext.Synchronize();

			Synchronize();
		}

		/// <summary>
		/// Updates the definition of all the race's players, so the
		/// change is persisted between his races.
		/// </summary>
		public void UpdatePlayersDefinitions()
		{
			for (int i = 0; i < players.Count; i++)
			{
				players[i].Definition.LastRank = players[i].info.Rank;

				if (players[i].info.Rank == 0)
				{
					players[i].Definition.GoldCups++;
				}
				else if (players[i].info.Rank == 1)
				{
					players[i].Definition.SilverCups++;
				}
				else if (players[i].info.Rank == 2)
				{
					players[i].Definition.BronzeCups++;
				}

				players[i].Definition.TotalTime += players[i].info.FinishTime;
			}
		}

		/// <summary>
		/// Reverts the change in player definition made by the UpdatePlayersDefinitions method
		/// </summary>
		public void RestorePlayersDefinitions()
		{
			for (int i = 0; i < players.Count; i++)
			{
				players[i].Definition.LastRank = BackupPlayerDefinitions[i].LastRank;
				players[i].Definition.GoldCups = BackupPlayerDefinitions[i].GoldCups;
				players[i].Definition.SilverCups = BackupPlayerDefinitions[i].SilverCups;
				players[i].Definition.BronzeCups = BackupPlayerDefinitions[i].BronzeCups;
				players[i].Definition.TotalTime = BackupPlayerDefinitions[i].TotalTime;
			}
		}

		/// <summary>
		/// Performs the actions associated with entering a particular state.
		/// </summary>
		private void BeginState(GameState nextState)
		{
			if (nextState == GameState.StartingGrid)
			{
				// Disables the cars so they don't moves when the gate (which is static) appears
				foreach (Player player in players)
				{
					player.carObject.vehicle.Chassis.Body.DisableBody();
				}
			}
			else if (nextState == GameState.Playing)
			{
				if (this.GameContext.Definition.GameMode == GameMode.TimeAttack)
					ghostRecorder.StartRecording();
			}
			// Note that it is also possible for the hurryup and finishing states
			// to change without a state transition, if the final player crosses 
			// the line before the timer has finished.
			else if (nextState == GameState.WaitingLastHumans)
			{
				hurryUpTime = time;
			}
			else if (nextState == GameState.Finished)
			{
				finishedTime = time;

				Definition.Completed = true;

				// Updates the player definition for every player
				UpdatePlayersDefinitions();

				bool saveNeeded = false;

				//Adds a lap to the lap record
				if (this.GameContext.Definition.GameMode == GameMode.TimeAttack && humanPlayers[0].info.HasFinished == true)
				{
					ghostRecorder.StopRecording();

					TimeAttackRank = Globals.gameManager.SavedGame.ProcessTimeAttackData(Definition.SceneDefinition, 
                        players[0].Definition, players[0].info.FinishTime, players[0].info.BestLapTime, ghostRecorder.ghostKeyframes);
					if (TimeAttackRank != -1)
						saveNeeded = true;
				}

				// Saves the team finishing achievement into the profile
				if (humanPlayers.Count == 1)
				{
					SavedGame saved = Globals.gameManager.SavedGame;
					bool[] achievements = { saved.AchievementRoyalcar, saved.AchievementBattlecar, saved.AchievementShoppingcar, saved.AchievementMirroredCup, saved.AchievementAllBlack, saved.AchievementGoldy };
					foreach (HumanPlayer human in humanPlayers)
					{
						if (Globals.gameManager.UpdateAchievements(GameContext, this, human.Definition))
						{
							saveNeeded = true;
							// The unlocked items are shown over the results
							AchievementsBeforeUnlock = achievements;
						}
					}
				}

				if (saveNeeded)
					Globals.gameManager.SaveGameData(this.GameplayScreen.ControllingPlayer);
			}
			else if (nextState == GameState.ShowingResults)
			{
				if (this.GameContext.Definition.GameMode == GameMode.TimeAttack)
				{
					Globals.screenManager.AddScreen(new TimeAttackResultsScreen(this, TimeAttackRank, this.GameplayScreen.ControllingPlayer));
				}
				else
				{
					Globals.screenManager.AddScreen(new RaceResultsScreen(this, this.GameplayScreen.ControllingPlayer));
				}

				if (AchievementsBeforeUnlock != null)
				{
					bool[] a = AchievementsBeforeUnlock;
					Globals.screenManager.AddScreen(new UnlockedScreen(this.GameplayScreen.ControllingPlayer, a[0], a[1], a[2], a[3], a[4], a[5]));
				}
			}

			// Sets the new state
			this.state = nextState;
		}

		/// <summary>
		/// Performs the actions associated with leaving a particular state.
		/// </summary>
		private void EndState(GameState state)
		{
			if (state == GameState.StartingGrid)
			{
				foreach (Player player in players)
				{
					player.carObject.vehicle.Chassis.Body.EnableBody();
				}

				time = 0;
				elapsedTime = 0;
			}
		}

		/// <summary>
		/// Updates the game's current state, as well as global race logic and sound.
		/// </summary>
		public void UpdateRaceState()
		{
			GameState nextState = state;

			if (state == GameState.StartingGrid)
			{
				if (time > Globals.gameManager.kGreenSemaphoreStartTime)
				{
					nextState = GameState.Playing;
				}
			}
			else if (state == GameState.Playing)
			{
				// Number of human players who have finished
				int finishedHumans = 0;
				foreach (Player player in finishedPlayers)
				{
					if (player.Definition.IsHuman)
						finishedHumans++;
				}
				if (this.GameContext.Definition.GameMode == GameMode.Attract)
				{
					if (finishedPlayers.Count >= 3 || time > Globals.gameManager.kAttractModeDuration)
					{
						nextState = GameState.Finished;
					}
				}
				else if (this.GameContext.Definition.GameMode == GameMode.TimeAttack)
				{
					if (finishedPlayers.Count > 0 && !finishedPlayers[0].Definition.IsHuman)
					{
						// Stops de recording if a ghost has finished before the player
						ghostRecorder.ReleaseData();
					}

					if (humanPlayers[0].info.HasFinished == true)
					{
						nextState = GameState.Finished;
					}
				}
				else if (finishedHumans == humanPlayers.Count)
				{
					nextState = GameState.Finished;
				}
				else if (finishedPlayers.Count >= 3)
				{
					// Sonic & Mario start a counter so that the remaining humans can finish
					// as soon as possible. After this timer expires, the race ends.
					nextState = GameState.WaitingLastHumans;
				}

			}
			else if (state == GameState.WaitingLastHumans)
			{
				// Number of human players who have finished
				int finishedHumans = 0;
				foreach (Player player in finishedPlayers)
				{
					if (player.Definition.IsHuman)
						finishedHumans++;
				}
				// When the last human finishes the race
				if (finishedHumans == humanPlayers.Count)
				{
					nextState = GameState.Finished;
				}
				// When NO human finished the race and timeup have been reached
				else if (time >= hurryUpTime + Globals.gameManager.kFinishingDuration)
				{
					nextState = GameState.Finished;
				}
			}
			else if (state == GameState.Finished)
			{
				if (this.GameContext.Definition.GameMode != GameMode.Attract && time >= finishedTime + Globals.gameManager.kFinishedDuration)
				{
					nextState = GameState.ShowingResults;
				}
			}

			if (nextState != state)
			{
				// Performs the exit logic for the things current state, then the entry
				// logic for the things new state.
				EndState(state);
				BeginState(nextState);
			}
		}

		/// <summary>
		/// Main gameplay updating method.
		/// </summary>
		/// <param name="i_elapsedTime">The elapsed game time in milliseconds.</param>
		public void Update(float i_elapsedTime)
		{
			if (IsUpdatable && !IsPaused)
			{
				elapsedTime = i_elapsedTime;
				time = time + elapsedTime;

				UpdateRaceState();

				// Updates player logic
				foreach (Player player in players)
					player.PreUpdate();

				// Updates racing position based on track position
				if (sceneContext.spline != null)
					UpdateRacePosition();
				UpdateHandicaps();

				// Updated guidance spline or current active shortcut and how long has left to finish
				UpdateGuidance();

				// Global scene context update
				sceneContext.Update(elapsedTime);

				foreach (Player player in players)
					player.PostUpdate();

				// Updates the sound cues dinamically
				UpdateSounds();

				// Updates each player view
				foreach (PlayerView playerView in playerViews)
					playerView.Update(elapsedTime);


				if (this.GameContext.Definition.GameMode == GameMode.TimeAttack && state == GameState.Playing)
				{
					if (finishedPlayers.Count > 0 && finishedPlayers[0].Definition.IsHuman == false)
					{
						return; // Performs no ghost recording
					}

					ghostRecorder.ProcessData(time, players[0].carObject.Transform);
				}
			}
		}

		/// <summary>
		/// If there are two players at racing last lap, music speed is set to maximum,
		/// otherwise is set to speed progress depending on how fast the first car is going to finish.
		/// </summary>
		void UpdateSounds()
		{
			if (music != null)
			{
				float maxProgress = 0.0f;

				foreach (Player player in players)
				{
					if (player.info.ActualLap + 1 == Definition.MaxLaps)
					{
						float pathProgress = player.info.NearestPointOnPathSegment + player.info.NearestPointOnPathSegmentFraction;
						float pathLength = sceneContext.spline.Segments.Length;
						maxProgress = Math.Max(maxProgress, pathProgress / pathLength);
					}
				}

				music.SetVariable("MusicSpeed", maxProgress);
			}

			if (Globals.audioManager.Enabled && state == GameState.WaitingLastHumans && hurryupCue == null)
			{
				bool humanStillRacing = false;
				foreach (Player player in players)
				{
					if (player.info.HasFinished == false && player.Definition.IsHuman == true)
					{
						humanStillRacing = true;
						break;
					}
				}
				if (humanStillRacing == true)
				{
					hurryupCue = Globals.audioManager.soundsSoundBank.GetCue("sfx_hurryUp");
					hurryupCue.Play();
				}
			}
		}

		/// <summary>
		/// Updates the cars guidance on the racing track.
		/// </summary>
		public void UpdateGuidance()
		{
			foreach (Player player in players)
			{
				player.UpdateGuidance(elapsedTime);
			}
		}

		/// <summary>
		/// Updates the info of all players so that ther racing positions is right
		/// </summary>
		public void UpdateRacePosition()
		{
			foreach (Player player in players)
			{
				player.UpdateRacePosition();
			}

			if (state != GameState.StartingGrid)
			{
				foreach (Player player in players)
				{
					if (player.info.IsRespawning == false)
						player.CheckForRespawn();
				}
			}

			if (state < GameState.Finished)
			{
				sortedPlayers.Sort(Player.ComparePlayerByDistance);

				for (int i = 0; i < sortedPlayers.Count; i++)
				{
					sortedPlayers[i].info.Rank = i;
				}

				#region TA Rank Hack

				if (state == GameState.StartingGrid && this.GameContext.Definition.GameMode == GameMode.TimeAttack)
				{
					for (int j = 0; j < humanPlayers.Count; j++)
					{
						humanPlayers[j].info.Rank = 0;
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// Computes rank based handicaps.
		/// </summary>
		void UpdateHandicaps()
		{
			// Find mean human position
			int firstHuman = -1, lastHuman = -1;
			for (int i = 0; i < sortedPlayers.Count; i++)
			{
				// Tuve que agregar esta guarda para el modo Attract
				if (sortedPlayers[i] is HumanPlayer)
				{
					if (firstHuman == -1)
					{
						firstHuman = i;
					}
					lastHuman = i;
				}
			}

			// Hack: Si por algún motivo no hay players humnos, salir
			if (firstHuman == -1 || lastHuman == -1) return;

			// Compute rubber band handicaps for each CPU player
			for (int i = 0; i < sortedPlayers.Count; i++)
			{
				Player player = sortedPlayers[i];
				CpuPlayer cpu = player as CpuPlayer;

				if (cpu != null && sceneContext.spline != null && Globals.gameManager.kRankHandicapIntensity != 0.0f)
				{
					if (i < firstHuman)
					{
						Player humanPlayer = sortedPlayers[firstHuman];
						float distance = sceneContext.spline.Distance(humanPlayer.info.ActualAccumulatedSplineSegment, humanPlayer.info.NearestPointOnPathSegmentFraction,
																	  player.info.ActualAccumulatedSplineSegment, player.info.NearestPointOnPathSegmentFraction);
						player.info.RankHandicap = Math.Min(distance * Globals.gameManager.kRankHandicapIntensity, Globals.gameManager.kMaxRankHandicapIntensity);
					}
					else if (i > lastHuman)
					{
						Player humanPlayer = sortedPlayers[lastHuman];
						float distance = sceneContext.spline.Distance(player.info.ActualAccumulatedSplineSegment, player.info.NearestPointOnPathSegmentFraction,
																	  humanPlayer.info.ActualAccumulatedSplineSegment, humanPlayer.info.NearestPointOnPathSegmentFraction);
						player.info.RankHandicap = Math.Max(-distance * Globals.gameManager.kRankHandicapIntensity, -Globals.gameManager.kMaxRankHandicapIntensity);
					}
					else
					{
						player.info.RankHandicap = 0;
					}
				}
				
				if (Definition.SceneDefinition.enableSlowDownOutsideSpline && sortedPlayers[i].info.IsOnPath == false)
				{
					float distanceOutsideTrack = player.info.NearestPointOnPathDistance - player.info.NearestPointOnPathPathRadius;
					player.info.OutsideTrackHandicap = distanceOutsideTrack * Definition.SceneDefinition.kOutsideSplineHandicapIntensity;
				}
				else
				{
					player.info.OutsideTrackHandicap = 0.0f;
				}
			}
		}

		public void PrepareForDraw()
		{
			if (IsDrawable)
			{
				// Every player view is prepared for draw
				foreach (PlayerView playerView in playerViews)
				{
					playerView.Draw();
				}
			}
		}

		/// <summary>
		/// Draws the gameplay
		/// </summary>
		public void Draw(float transition)
		{
			if (IsDrawable)
			{
				sceneContext.sceneRenderer.ComposeFinalView(transition);
			}
		}

		/// <summary>
		/// Synchronizes the race with the last updated state, creating an snapshot
		/// of all the gameplay used to display the next frame.
		/// </summary>
		public void Synchronize()
		{
			if (IsSynchronizable)
			{
				if (IsDisposed)
					return;

				if (this.GameContext.Definition.GameMode == GameMode.Attract && state >= GameState.Finished)
				{
					this.GameplayScreen.ExitScreen();
					return;
				}

				// Scene context synchronization
				sceneContext.Synchronize();

				// Player synchronization
				foreach (Player player in players)
				{
					player.Synchronize();
				}

				// PlayerView syncronization
				foreach (PlayerView playerView in playerViews)
				{
					playerView.Synchronize();
				}

				int dynamicIndex = 0;
				for (int i = 0; i < Math.Min(4, players.Count); i++)
				{
					Player player = players[i];
					if (player is GhostPlayer)
						continue;
					
					Vector3 pointFLF = player.carObject.vehicle.Transform.TransformPoint(player.carObject.frontLeftModel.position - Vector3.Up * (player.carObject.frontLeftModel.radius + player.carObject.MaxWheelTravel));
					Vector3 pointFRF = player.carObject.vehicle.Transform.TransformPoint(player.carObject.frontRightModel.position - Vector3.Up * (player.carObject.frontRightModel.radius + player.carObject.MaxWheelTravel));
					Vector3 pointFLB = player.carObject.vehicle.Transform.TransformPoint(player.carObject.backLeftModel.position - Vector3.Up * (player.carObject.backLeftModel.radius + player.carObject.MaxWheelTravel));
					Vector3 pointFRB = player.carObject.vehicle.Transform.TransformPoint(player.carObject.backRightModel.position - Vector3.Up * (player.carObject.backRightModel.radius + player.carObject.MaxWheelTravel));

					float currWidth = (pointFLF - pointFRF).Length();
					float currLength = (pointFLB - pointFRB).Length();
					float max = Math.Max(currWidth, currLength);

					float currRadius = max * 2.15f / 2.0f;
					Vector3 pointF = (pointFLF + pointFRF) / 2.0f;
					Vector3 pointB = (pointFLB + pointFRB) / 2.0f;

					Vector3 centerToCenter = pointB - pointF;
					Vector3 direction = Vector3.Normalize(centerToCenter);

					// Computes car boundin sphere (center, radiusExt)
					sceneContext.sceneRenderer.mainRenderer.OcclusionData[2*dynamicIndex] = new Vector4(pointF, 1.0f / (currRadius * currRadius));
					sceneContext.sceneRenderer.mainRenderer.OcclusionData[2*dynamicIndex+1] = new Vector4(direction, centerToCenter.Length());
					
					// Dynamic AO Matrix
					sceneContext.sceneRenderer.mainRenderer.OcclusionMatrix[dynamicIndex] = player.carObject.vehicle.Transform.InvWorldMatrix * OcclusionOffsetMatrix;

					// Dynamic AO Quality
					sceneContext.sceneRenderer.mainRenderer.DynamicOcclusion[dynamicIndex] = player.carObject.AmbientOcclusion;

					dynamicIndex++;
				}

				sceneContext.soundContext.Synchronize();
			}
		}

		public SoundEmitter ambientSound;
        public Cue music;
        public Cue hurryupCue;

		public ParticleSystem DebrisSystem;
	}
}
