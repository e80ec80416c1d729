using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Game.Utils;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Game.GameManagement.SceneObjects;
using Game.AudioManagement;

namespace Game.GameManagement
{
	//#################################
	//#################################
	//#################################
	//#################################
	//#################################
	//#################################
	public class Player
	{
		//#################################
		//#################################
		public struct PlayerInfo
		{
			public float time;

			public int Rank;
			public int CompletedLapsCounter;
			public int ActualLap;
			public int ActualAccumulatedSplineSegment;
			public float ActualAccumulatedSplinePosition;
			public Vector3 NearestPointOnPathPosition;
			public float NearestPointOnPathDistance;
			public float NearestPointOnPathPathRadius;
			public int NearestPointOnPathSegment;
			public float NearestPointOnPathSegmentFraction;
			public bool IsOnPath;
			public bool HasFinished;
			public float FinishTime;
			public float LastLapTime;
			public float BestLapTime;
			public bool UsingTurbo;
			public float AvailableTurbo;
			public float RemainingForcedTurbo;
			public bool ShouldRespawn;
			public bool IsRespawning;
			public float RespawnTime;
			public bool Collided;
			public bool HiSpeedCollision;
			public bool IsProbablyStopped;
			public float ProbablyStoppedInstant;
			public bool IsUpsideDown;
			public float upsideDownStartTime;
			public bool IsWrongWay;
			public float wrongWayStartTime;
			public float RankHandicap;
			public float OutsideTrackHandicap;
		}
		//#################################
		//#################################
		public PlayerDefinition Definition;
		//#################################
		//#################################
		public RaceContext context;
		public CarObject carObject;
		public PlayerInfo info;
		public PlayerInfo lastInfo;
		public PlayerInfo lastInfoOnPath;
		//#################################
		//#################################
		public SoundEmitter turboArrowSoundEmitter;
		//#################################
		//#################################
		#region Construction
		//#################################
		/// <summary>
		/// Main constructor
		/// </summary>
		/// <param name="i_context">Race context</param>
		/// <param name="i_definition">Player definition</param>
		/// <param name="i_carObject">Car driven by the player</param>
		public Player(RaceContext i_context, PlayerDefinition i_definition,
			CarObject i_carObject)
		{
			Definition = i_definition;

			context = i_context;
			carObject = i_carObject;
			ResetInfo();
			turboArrowSoundEmitter = new SoundEmitter(
				context.sceneContext.soundContext, "sfx_turboArrows");
		}
		#endregion
		//#################################
		//#################################
		#region Virtual Methods
		//#################################
		//#################################
		/// <summary>
		///  Aspect depends on how many players we have
		/// </summary>
		/// <param name="aspect">Screen aspect = Width / Height</param>
		public virtual void InitializeCameras(float aspect)
		{
		}
		//#################################
		//#################################
		/// <summary>
		/// The gui system needs to draw the camera so it gets the reference
		/// to the active camera of each player
		/// </summary>
		/// <returns>Active camera</returns>
		public virtual CameraObject GetActiveCamera()
		{
			return null;
		}
		#endregion
		//#################################
		//#################################
		#region Public Methods

		/// <summary>
		/// Restart the race information for the player
		/// </summary>
		public void ResetInfo()
		{
			info.time = 0.0f;
			info.LastLapTime = 0.0f;
			info.BestLapTime = float.MaxValue;
			info.CompletedLapsCounter = -1;
			info.ActualLap = -1;
			info.ActualAccumulatedSplineSegment = -1;
			info.ActualAccumulatedSplinePosition = 0.0f;
			info.NearestPointOnPathSegment = -1;
			info.NearestPointOnPathSegmentFraction = 0.0f;
			info.AvailableTurbo = Definition.CarDefinition.MaxTurboDuration;

			lastInfo = info;
		}
		
		//#################################
		//#################################
		/// <summary>
		///  Compares playe informations to know which is the first one
		/// </summary>
		/// <param name="a">Player a</param>
		/// <param name="b">Player b</param>
		/// <returns> 1 a is bigger, -1 a is smaller, 0 a is equal</returns>
		public static int ComparePlayerByDistance(Player a, Player b)
		{
			if (a.info.HasFinished)
			{
				if (b.info.HasFinished)
				{
					// Both have finished, the one that finished first will be
					// the smaller
					if (a.info.FinishTime < b.info.FinishTime)
						return -1;
					else if (a.info.FinishTime > b.info.FinishTime)
						return 1;
				}
				else
					// One has finished the other has not finished
					// the one that has finished will be the smaller
					return -1;
			}
			else
			{
				if (b.info.HasFinished)
					// One has finished the other has not finished
					// the one that has finished will be the smaller
					return 1;
				else
				{
					// Nobody has finished, accumulated segments and spline
					// position will decide the value
					if (a.info.ActualAccumulatedSplinePosition < b.info.ActualAccumulatedSplinePosition)
						return 1;
					else if (a.info.ActualAccumulatedSplinePosition > b.info.ActualAccumulatedSplinePosition)
						return -1;
				}
			}

			return 0;
		}
		#endregion
		//#################################
		//#################################

		#region Virtual Protected Methods

		/// <summary>
		/// Driving class, all post physics car behaviours
		/// </summary>
		/// <param name="i_elapsedTime">Time elapsed from last frame</param>
		public virtual void UpdateGuidance(float i_elapsedTime)
		{
			// Empty the car actions
			carObject.vehicle.Turbo = 0.0f;
			carObject.vehicle.Handicap = 0.0f;

			// External turbos (turbo boxes)
			for (int i = 0; i < context.sceneContext.turboBoxes.Count; i++)
			{
				if (context.sceneContext.turboBoxes[i].Contains(
					carObject.modelInstance.aabb) !=
						ContainmentType.Disjoint)
				{
					info.RemainingForcedTurbo =
						Globals.gameManager.kExternalTurboDuration;

					if (turboArrowSoundEmitter != null &&
						!turboArrowSoundEmitter.IsPlaying)
					{
						turboArrowSoundEmitter.SetTransform(
							carObject.vehicle.Transform);
						turboArrowSoundEmitter.Play();
					}

					break;
				}
			}

			// Set the turbo
			if (info.RemainingForcedTurbo > 0.0f)
			{
				// Reduce forced turbo
				info.RemainingForcedTurbo = Math.Max(
					info.RemainingForcedTurbo - i_elapsedTime, 0.0f);

				// Apply the external turbo while wheels touch the floor
				if (carObject.vehicle.NumWheelsOnFloor > 0)
				{
					carObject.vehicle.Turbo +=
						Globals.gameManager.kExternalTurboIntensity;
				}
			}

			// External handicaps (position & terrain)
			if (info.RankHandicap != 0.0f)
			{
				carObject.vehicle.Handicap += info.RankHandicap;
			}
			if (info.OutsideTrackHandicap != 0.0f)
			{
				carObject.vehicle.Handicap += info.OutsideTrackHandicap;
			}

			// Recover internal turbo
			float nextTurboRecharge = Globals.gameManager.kTurboRechargeRate +
				info.Rank *
				Globals.gameManager.kTurboRechargeRankMultiplier;
			info.AvailableTurbo = MathHelper.Min(
				Definition.CarDefinition.MaxTurboDuration,
				info.AvailableTurbo + nextTurboRecharge * i_elapsedTime);
			info.Collided = false;
		}

		//#################################
		/// <summary>
		/// Update gloabal information of the player that doesnt
		/// depend upon player type (human or AI)
		/// </summary>
		public virtual void PreUpdate()
		{
			// Update lastRacePlace struct to special moments
			lastInfo = info;
			info.UsingTurbo = false;

			// Set the new time of the race
			info.time = context.time;
		}

		//#################################
		/// <summary>
		/// Update things that depends on player physic system
		/// </summary>
		public virtual void PostUpdate()
		{
			if (context.state == GameState.StartingGrid)
			{
				// If race is starting don´t respawn
				info.ShouldRespawn = false;
			}

			if (!info.IsRespawning)
			{
				// Collision status
				for (int i = 0; i < carObject.vehicle.CollisionCount; i++)
				{
					if (carObject.vehicle.CollidedSkins[i] !=
						context.sceneContext.physicsContext.Handle.CollisionSystem.CollisionSkins[0])
					{
						info.Collided = true;

						// Higher collision
						if (carObject.vehicle.Velocity.Length() >
							Globals.gameManager.kHiSpeedCollision)
						{
							info.HiSpeedCollision = true;
						}
						else
						{
							info.HiSpeedCollision = false;
						}

						// Get out of the loop, no more checks are needed
						break;
					}
				}

				// Wheel effects
				if (context.DebrisSystem != null)
				{
					bool emitDebris = true;

					// Debris for terrain type
					float debrisEmissionRate = MathHelper.Clamp(
						8.0f * carObject.vehicle.Velocity.Length(), 0, 30);
					if (debrisEmissionRate < 4.0f)
					{
						emitDebris = false;
					}
					for (int i = 0; i < context.sceneContext.noDebrisBoxes.Count; i++)
					{
						if (MathUtils.Intersects(
							context.sceneContext.noDebrisBoxes[i],
							carObject.Transform.Position))
						{
							emitDebris = false;
							break;
						}
					}

					// Debris on floor
					for (int i = 0; i < 4; i++)
					{
						if (emitDebris && carObject.vehicle.Wheels[i].OnFloor)
						{
							if (context.DebrisSystem != null)
							{
								carObject.DebrisEmitter[i].SetEmissionRate(
									debrisEmissionRate);
							}
						}
						else
						{
							if (context.DebrisSystem != null)
							{
								carObject.DebrisEmitter[i].SetEmissionRate(0.0f);
							}
						}
					}
				}
			}
		}

		//#################################
		//#################################
		/// <summary>
		/// Get player position, completed laps and other things related with
		/// race position. Controlls too if the player entered in respawn
		/// condition
		/// </summary>
		public void UpdateRacePosition()
		{
			// If should respawn call to begin respawning function
			if (info.ShouldRespawn)
			{
				BeginRespawning();
			}
			else
			{
				// Update things if it is respawning
				if (info.IsRespawning &&
					context.time >= info.RespawnTime + (Definition.IsHuman ?
						Globals.gameManager.kRespawnDelay :
						Globals.gameManager.kRespawnAiDelay))
				{
					EndRespawning();
				}
				else
				{
					// Update lap counter
					// It will work only if one lap is completed within one frame
					if (context.state < GameState.Finished)
					{
						if (lastInfo.ActualLap > lastInfo.CompletedLapsCounter + 1)
						{
							float lapTime = info.time - info.LastLapTime;
							info.BestLapTime = Math.Min(info.BestLapTime, lapTime);
							info.LastLapTime = info.time;
							info.CompletedLapsCounter = info.ActualLap - 1;

							// Check if race is over using completed laps
							if (!info.HasFinished &&
								info.CompletedLapsCounter == context.Definition.MaxLaps - 1)
							{
								info.HasFinished = true;
								info.FinishTime = context.time;
								context.finishedPlayers.Add(this);
								Globals.audioManager.PlaySound("sfx_raceOver");
							}
							else
							{
								Globals.audioManager.PlaySound("sfx_lapComplete");
							}
						}
					}

					// Last frame info if current frame is off the path
					if (lastInfo.IsOnPath)
					{
						lastInfoOnPath = lastInfo;
					}
				}
			}

			// Extract position info from spline class
			context.sceneContext.spline.NearestPointOnPath(
				carObject.Transform.Position,
				out info.NearestPointOnPathPosition,
				out info.NearestPointOnPathDistance,
				out info.NearestPointOnPathPathRadius,
				out info.NearestPointOnPathSegment,
				out info.NearestPointOnPathSegmentFraction);

			// If the table cell changed calculate new accumulated positions
			if (info.NearestPointOnPathSegment !=
				lastInfo.NearestPointOnPathSegment)
			{
				if (NeedToIncrementLap())
				{
					info.ActualLap++;
				}
				else if (NeedToDecrementLap())
				{
					info.ActualLap--;
				}

				info.ActualAccumulatedSplineSegment =
					context.sceneContext.spline.Segments.Length * info.ActualLap +
					info.NearestPointOnPathSegment;
			}

			// Check if player is on path
			info.IsOnPath = info.NearestPointOnPathDistance <
				info.NearestPointOnPathPathRadius;

			// Accumulated position
			info.ActualAccumulatedSplinePosition =
				info.ActualAccumulatedSplineSegment +
				info.NearestPointOnPathSegmentFraction;
		}
		
		private bool NeedToIncrementLap()
		{
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					if (info.NearestPointOnPathSegment == i &&
						lastInfo.NearestPointOnPathSegment ==
						context.sceneContext.spline.Segments.Length - j - 1)
					{
						return true;
					}
				}
			}

			return false;
		}

		private bool NeedToDecrementLap()
		{
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					if (info.NearestPointOnPathSegment ==
						context.sceneContext.spline.Segments.Length - i - 1 &&
						lastInfo.NearestPointOnPathSegment == j)
					{
						return true;
					}
				}
			}

			return false;
		}


		//#################################
		//#################################
		/// <summary>
		/// Sets a flag to respawn if any condition is met
		/// </summary>
		public virtual void CheckForRespawn()
		{
			CheckForCuts();
			CheckForSplineDistance();
			CheckForRespawnPrimitives();
			CheckForWrongWay();
		}
		
		//#################################
		/// <summary>
		/// Checks if the ai is stopped
		/// </summary>
		public void CheckForLowSpeedAi()
		{
			lastInfo.IsProbablyStopped = info.IsProbablyStopped;
			info.IsProbablyStopped = carObject.vehicle.Velocity.Length() < 1.0f;
			if (info.IsProbablyStopped && !lastInfo.IsProbablyStopped)
			{
				info.ProbablyStoppedInstant = context.time;
			}

			if (Globals.gameManager.kRespawnTimeSlowAi != 0.0f &&
				info.IsProbablyStopped &&
				context.time > info.ProbablyStoppedInstant +
					Globals.gameManager.kRespawnTimeSlowAi)
			{
				info.ShouldRespawn = true;
			}
		}

		//#################################
		/// <summary>
		/// Checks if the ai is upside down
		/// </summary>
		public void CheckForUpsideDownAi()
		{
			// dot(up, chassisUp) < -0.7
			info.IsUpsideDown = Vector3.Dot(
				Vector3.Up, carObject.vehicle.transform.Up) < -0.7f;

			if (info.IsUpsideDown && !lastInfo.IsUpsideDown)
			{
				info.upsideDownStartTime = context.time;
			}

			if (Globals.gameManager.kRespawnTimeUpsideDownAi != 0.0f &&
				info.IsUpsideDown &&
				context.time > (info.upsideDownStartTime +
					Globals.gameManager.kRespawnTimeUpsideDownAi))
			{
				info.ShouldRespawn = true;
			}
		}

		//#################################
		/// <summary>
		/// Check if the player has drived too fast using the cuts.
		/// </summary>
		private void CheckForCuts()
		{
			if (context.Definition.SceneDefinition.maxCutDistance != 0f &&
				info.IsOnPath && !lastInfo.IsOnPath)
			{
				// Going forwards
				if (info.ActualAccumulatedSplineSegment + info.NearestPointOnPathSegmentFraction >
					lastInfoOnPath.ActualAccumulatedSplineSegment + lastInfoOnPath.NearestPointOnPathSegmentFraction)
				{
					// Calculate distance with last control point
					float distance = context.sceneContext.spline.Distance(
						lastInfoOnPath.ActualAccumulatedSplineSegment,
						lastInfoOnPath.NearestPointOnPathSegmentFraction,
						info.ActualAccumulatedSplineSegment,
						info.NearestPointOnPathSegmentFraction);

					if (distance > context.Definition.SceneDefinition.maxCutDistance)
					{
						// Position is when we left the path, as is the last computed position
						info = lastInfoOnPath;
						info.ShouldRespawn = true;
					}
				}
			}
		}

		//#################################
		/// <summary>
		/// Check outside spline distance.
		/// </summary>
		private void CheckForSplineDistance()
		{
			if (context.Definition.SceneDefinition.splineRespawnDistance != 0f &&
				!info.IsOnPath)
			{
				float distance =
					info.NearestPointOnPathDistance -
					info.NearestPointOnPathPathRadius;
				float maxDistance = info.NearestPointOnPathPathRadius *
					context.Definition.SceneDefinition.splineRespawnDistance;
				if (distance > maxDistance)
				{
					info.ShouldRespawn = true;
				}
			}
		}

		//#################################
		/// <summary>
		/// Checks if a respawn box contains the player, or if the player is
		/// out of the outer bounding box
		/// </summary>
		private void CheckForRespawnPrimitives()
		{
			// Check if the players bb is contained on any respawn box
			for (int i = 0; i < context.sceneContext.respawnBoxes.Count; i++)
			{
				if (carObject.modelInstance.aabb.Contains(context.sceneContext.respawnBoxes[i]) !=
					ContainmentType.Disjoint)
				{
					info.ShouldRespawn = true;
					break;
				}
			}

			// Check if the player is outside track bounding box
			if (carObject.modelInstance.aabb.Contains(context.sceneContext.model.aabb) ==
					ContainmentType.Disjoint)
			{
				info.ShouldRespawn = true;
			}
		}

		//#################################
		/// <summary>
		/// Set the flag IsWrongWay.
		/// </summary>
		private void CheckForWrongWay()
		{
			if (info.IsWrongWay)
			{
				Vector3 velocity = carObject.vehicle.Velocity;
				if (velocity.Length() > 1.0f)
				{
					info.IsWrongWay = Vector3.Dot(
						Vector3.Normalize(carObject.vehicle.Velocity),
						context.sceneContext.spline.Segments[info.NearestPointOnPathSegment].normal) <
						-0.7f;
				}
			}
			else
			{
				info.IsWrongWay =
					carObject.vehicle.Velocity.Length() > 1.0f &&
					Vector3.Dot(
						Vector3.Normalize(carObject.vehicle.Velocity),
						context.sceneContext.spline.Segments[info.NearestPointOnPathSegment].normal) <
					-0.7f &&
					Vector3.Dot(
						carObject.vehicle.Transform.Forward,
						context.sceneContext.spline.Segments[info.NearestPointOnPathSegment].normal) <
					-0.7f;
			}

			if (info.IsWrongWay && !lastInfo.IsWrongWay)
			{
				info.wrongWayStartTime = context.time;
			}
		}
		
		//#################################
		//#################################
		/// <summary>
		/// Set the environment to respawn the player, and transport the player to
		/// the last point that was on the path
		/// </summary>
		public virtual void BeginRespawning()
		{
			// If is respawning return
			if (info.IsRespawning)
				return;

			// Restore info to last frame on path
			info.CompletedLapsCounter = lastInfoOnPath.CompletedLapsCounter;
			info.ActualLap = lastInfoOnPath.ActualLap;
			info.ActualAccumulatedSplineSegment =
				lastInfoOnPath.ActualAccumulatedSplineSegment;
			info.ActualAccumulatedSplinePosition =
				lastInfoOnPath.ActualAccumulatedSplinePosition;
			info.NearestPointOnPathPosition =
				lastInfoOnPath.NearestPointOnPathPosition;
			info.NearestPointOnPathDistance =
				lastInfoOnPath.NearestPointOnPathDistance;
			info.NearestPointOnPathPathRadius =
				lastInfoOnPath.NearestPointOnPathPathRadius;
			info.NearestPointOnPathSegment =
				lastInfoOnPath.NearestPointOnPathSegment;
			info.NearestPointOnPathSegmentFraction =
				lastInfoOnPath.NearestPointOnPathSegmentFraction;
			info.IsOnPath = true;
			info.HasFinished = lastInfoOnPath.HasFinished;
			info.FinishTime = lastInfoOnPath.FinishTime;
			info.RemainingForcedTurbo = 0;
			info.ShouldRespawn = false;
			info.IsRespawning = true;
			info.RespawnTime = context.time;

			// Calculate position to respawn
			// Check there is no position on respawn bounding boxes free
			bool collision = true;
			while (collision)
			{
				BoundingSphere bs = new BoundingSphere(info.NearestPointOnPathPosition, 1.0f);
				collision = false;
				if (!collision)
				{
					for (int i = 0; i < context.sceneContext.noRespawnBoxes.Count; i++)
					{
						if (context.sceneContext.noRespawnBoxes[i].Intersects(bs))
						{
							collision = true;
							break;
						}
					}
				}
				if (!collision)
				{
					for (int i = 0; i < context.players.Count; i++)
					{
						if (context.players[i] != this)
						{
							// Check that two players don´t respawn at the same time
							if (context.players[i].info.IsRespawning)
							{
								if (Vector3.Distance(
									info.NearestPointOnPathPosition,
									context.players[i].info.NearestPointOnPathPosition) <
									Globals.gameManager.kMinRespawnCarDistance)
								{
									collision = true;
									break;
								}
							}
						}
					}
				}
				if (collision)
				{
					// Move back 10% of the segment
					info.NearestPointOnPathSegmentFraction -= 0.1f;
					if (info.NearestPointOnPathSegmentFraction < 0)
					{
						info.NearestPointOnPathSegmentFraction += 1;
						info.NearestPointOnPathSegment--;
						if (info.NearestPointOnPathSegment < 0)
						{
							info.NearestPointOnPathSegment +=
								context.sceneContext.spline.Segments.Length;
							info.ActualLap--;
						}
					}
					info.NearestPointOnPathPosition =
						context.sceneContext.spline.PathPoint(
							info.NearestPointOnPathSegment,
							info.NearestPointOnPathSegmentFraction);
					info.ActualAccumulatedSplineSegment =
						context.sceneContext.spline.Segments.Length *
							info.ActualLap +
						info.NearestPointOnPathSegment;
					info.ActualAccumulatedSplinePosition =
						info.ActualAccumulatedSplineSegment +
						info.NearestPointOnPathSegmentFraction;
				}
			}
			info.NearestPointOnPathPosition +=
				Vector3.Up * Globals.gameManager.kRespawnHeight;

			// Set car 2 response time to avoid conflicts on respawn thats
			// reflecting on next PostUpdate
			lastInfo = info;

			// Transform car to correct position and orientation
			Vector3 initialPathPosition =
				context.sceneContext.spline.Points[
					info.NearestPointOnPathSegment].coord;
			Vector3 finalPathPosition =
				context.sceneContext.spline.Points[
					info.NearestPointOnPathSegment + 1].coord;
			finalPathPosition.Y = 0;
			initialPathPosition.Y = 0;
			Vector3 lookDirection = finalPathPosition - initialPathPosition;
			Quaternion orientation = Quaternion.CreateFromRotationMatrix(
				Matrix.CreateWorld(
					Vector3.Zero, lookDirection,
					MathUtils.PerpendicularVector(lookDirection)));
			carObject.SetTransform(new Transform(
				info.NearestPointOnPathPosition, orientation));
			carObject.vehicle.DisableCar();
		}

		//#################################
		/// <summary>
		/// Enables the car to move after respawning
		/// </summary>
		public virtual void EndRespawning()
		{
			carObject.vehicle.EnableCar();
			info.IsRespawning = false;
			lastInfoOnPath = info;
		}

		//#################################
		//#################################
		/// <summary>
		/// Extrapolate the physic data to the rendering representation.
		/// Create a respawning effect blinking.
		/// </summary>
		public virtual void Synchronize()
		{
			if (info.IsRespawning)
			{
				float respawnTime = context.time - info.RespawnTime;

				float period =
					5.0f + (15.0f * respawnTime / Globals.gameManager.kRespawnDelay);

				// A trick, to make it look "pretty", is to accelerate the
				// speed of the periodic function
				carObject.modelInstance.renderData.ColorMultiplierEnabled = true;
				carObject.modelInstance.renderData.ColorMultiplier =
					new Vector4(
						1.0f, 1.0f, 1.0f,
						0.5f + 0.5f * MathUtils.Cos(respawnTime * period)
					);
			}
			else
			{
				carObject.modelInstance.renderData.ColorMultiplierEnabled = false;
			}
		}
		#endregion
	}
}
