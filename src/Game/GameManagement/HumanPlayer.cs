/*
 * Turns one gamepad's input into throttle, steering, turbo and respawn requests for a car each
 * frame. Once the race is over, it hands the car to an embedded AI driver and converts that
 * driver's steering force into the same inputs. UpdateGuidance does the driving. CheckForRespawn
 * switches autopilot on and handles AI respawns. PostUpdate places the cockpit camera and sets the
 * chase cameras' field of view. Synchronize moves the sound listener to the active camera and sets
 * pad vibration. InitializeCameras must run first, because the other camera methods index the list
 * it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.AudioManagement;
using Game.GameManagement.SceneObjects;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.GameManagement
{
    public sealed class HumanPlayer : Player
    {
        // only used for 3d sound listener position
        private SoundListener listener;

        // used in autopilot mode only
	    private Game.AiManagement.Driver.AiDriver aiDriver;

        /// <summary>
        /// Filled in order by InitializeCameras: index 0 is the far chase camera, 1 the near chase
        /// camera, 2 the cockpit camera; finishedCamera is kept outside the list so cycling with Y
        /// never reaches it.
        /// </summary>
        public List<CameraObject> cameras = new List<CameraObject>();
        private ChaseCamera finishedCamera;
        private ChaseCamera camera0;
        private ChaseCamera camera1;
        private CameraObject camera2;

        public int HumanIndex;
        public int activeCameraIndex;

        /// <summary>
        /// When true, UpdateGuidance ignores the pad and drives from aiDriver; CheckForRespawn sets
        /// it and nothing here clears it.
        /// </summary>
        public bool AutoPilotEnabled;

        public SoundEmitter noMoreTurboSoundEmitter;

        public HumanPlayer(RaceContext i_context, PlayerDefinition i_definition, CarObject i_carObject, int i_humanIndex)
            : base(i_context, i_definition, i_carObject)
        {
            // human driver controls have to be more responsive than ai driver
			carObject.vehicle.acceleratorSpeed = 4.0f;
			carObject.vehicle.steerSpeed = 4.0f;

            // Level 2 gives the widest steering angles, level 1 a middle setting, and any other
            // value the narrowest (18 at maximum speed, 10 otherwise).
            if (Globals.gameManager.SavedGame.SensibilityLevel == 2)
            {
                carObject.vehicle.maxSteerAngleAtMaximumSpeed = 30.0f;
                carObject.vehicle.maxSteerAngle = 20.0f;
            }
            else if (Globals.gameManager.SavedGame.SensibilityLevel == 1)
            {
                carObject.vehicle.maxSteerAngleAtMaximumSpeed = 25.0f;
                carObject.vehicle.maxSteerAngle = 20.0f;
            }
            else
            {
                carObject.vehicle.maxSteerAngleAtMaximumSpeed = 18.0f;
                carObject.vehicle.maxSteerAngle = 10.0f;
            }

            listener = new SoundListener(i_context.sceneContext.soundContext);

            // Created up front, sized from the car's width, length and top speed, so it can take
            // over at any moment without further setup.
            aiDriver = new Game.AiManagement.Driver.AiDriver(i_context.sceneContext.aiContext, carObject.Width, carObject.Length, i_definition.CarDefinition.MaxSpeed);
            
            HumanIndex = i_humanIndex;
            noMoreTurboSoundEmitter = new SoundEmitter(context.sceneContext.soundContext, "sfx_noMoreTurbo");
        }

        public override void InitializeCameras(float aspect)
        {
            // Placed ahead of and above the car, with collision testing off, for the view shown
            // after finishing under autopilot.
            finishedCamera = new ChaseCamera(context.sceneContext);
            finishedCamera.CollisionTest = false;
            finishedCamera.SetPerspective(45.0f, aspect, 0.1f, 5000.0f);
            finishedCamera.DesiredPositionOffset = Vector3.Forward * 2.0f + Vector3.Up * 1.0f;
            finishedCamera.BindSceneObject(carObject);

            camera0 = new ChaseCamera(context.sceneContext);
            camera0.SetPerspective(45.0f, aspect, 0.1f, 5000.0f);
            camera0.DesiredPositionOffset = Vector3.Up * 1.0f + Vector3.Backward * 3.0f;
            camera0.LookAtOffset = 1.0f * Vector3.Up;
            camera0.BindSceneObject(carObject);
            cameras.Add(camera0);

            camera1 = new ChaseCamera(context.sceneContext);
            camera1.SetPerspective(45.0f, aspect, 0.1f, 5000.0f);
            camera1.DesiredPositionOffset = Vector3.Up * 0.75f + Vector3.Backward * 1.75f;
            camera1.LookAtOffset = 0.25f * Vector3.Up;
            camera1.BindSceneObject(carObject);
            cameras.Add(camera1);


            camera2 = new CameraObject(context.sceneContext);
            camera2.SetPerspective(45.0f, aspect, 0.1f, 5000.0f);
            cameras.Add(camera2);

            // Restores the camera saved in the player definition; SetActiveCamera wraps the index
            // into range.
            SetActiveCamera(Definition.LastUsedCamera);
        }

        public override CameraObject GetActiveCamera()
        {
            // Both conditions are needed: autopilot can also start when the race state reaches
            // Finish before this player has finished, and then the chosen camera stays in use.
            if (AutoPilotEnabled && info.HasFinished)
            {
                return finishedCamera;
            }

            return cameras[activeCameraIndex];
        }

        public void SetActiveCamera(int i_index)
        {
            if (activeCameraIndex != -1)
            {
                cameras[activeCameraIndex].Deactivate();
            }
            
            // Wraps the index, so pressing Y on the cockpit camera (index 2) gives 3 % 3 = 0, back
            // to the far chase camera; the choice is also saved for later races.
            activeCameraIndex = i_index % cameras.Count;
            cameras[activeCameraIndex].Activate();
            Definition.LastUsedCamera = activeCameraIndex;
        }

        public override void UpdateGuidance(float i_elapsedTime)
        {
            base.UpdateGuidance(i_elapsedTime);

            float acceleration = 0.0f;
            float steer = 0.0f;
            bool braking = false;
            bool turboActivated = false;

            // The AI driver's pose and speed are refreshed every frame, even under human control,
            // so its path measurement stays current for a takeover. Speed is the forward component
            // of the chassis velocity, so it is negative when reversing.
            Matrix worldTransform = carObject.Transform.WorldMatrix;
            aiDriver.Position = worldTransform.Translation;
            aiDriver.Forward = Vector3.Normalize(worldTransform.Forward);
            aiDriver.Up = Vector3.Normalize(worldTransform.Up);
            aiDriver.Side = Vector3.Normalize(worldTransform.Right);
            aiDriver.Speed = Vector3.Dot(aiDriver.Forward, carObject.vehicle.Chassis.Body.Velocity);
            aiDriver.MeasurePathCurvature(i_elapsedTime);

            if (!AutoPilotEnabled)
			{
			    // With the pad disconnected, acceleration and steer stay at zero and the car
			    // coasts.
			    if (Globals.inputManager.pad[Definition.PadIndex].IsConnected)
			    {
                    if (Globals.inputManager.pad[Definition.PadIndex].IsJustPressed(Buttons.Y))
					{
						SetActiveCamera(activeCameraIndex + 1);
					}

					if (Globals.inputManager.pad[Definition.PadIndex].IsPressed(Buttons.B))
					{
						carObject.PlayHorn();
					}

                    // On the starting grid or while respawning, camera switching and horn still
                    // work but no driving input is applied.
                    if (context.state != GameState.StartingGrid && ! info.IsRespawning)
                    {
                        // Right trigger minus left trigger: both fully held cancel to zero, and
                        // the left trigger alone reverses or brakes.
                        acceleration += Globals.inputManager.pad[Definition.PadIndex].RightTrigger;
                        acceleration -= Globals.inputManager.pad[Definition.PadIndex].LeftTrigger;

                        float stickSteer;
                        // A wheel is amplified three times then clamped, so 0.2 gives 0.6 and
                        // anything from about 0.34 gives full lock. A stick is cubed, which keeps
                        // the sign and softens the centre: 0.5 gives 0.125 while 1 stays 1.
                        if (Globals.inputManager.pad[Definition.PadIndex].caps.GamePadType == GamePadType.Wheel)
                        {
                            // reduce the overall impact of the steering device... no more edge
                            stickSteer = Globals.inputManager.pad[Definition.PadIndex].LeftStickPosition.X;
                            stickSteer = MathHelper.Clamp(stickSteer * 3.0f, -1.0f, 1.0f);
                        }
                        else
                        {
                            stickSteer = Globals.inputManager.pad[Definition.PadIndex].LeftStickPosition.X;
                            stickSteer = stickSteer * stickSteer * stickSteer;
                        }
                        // Subtracted, so pushing right (positive X) produces a negative steer
                        // value for SetSteer.
                        steer -= stickSteer;

                        if (Globals.inputManager.pad[Definition.PadIndex].IsPressed(Buttons.A) && ! info.IsRespawning && context.state != GameState.StartingGrid)
					    {
                            turboActivated = true;
					    }

                        // Respawn
                        if (Globals.inputManager.pad[Definition.PadIndex].IsJustPressed(Buttons.X))
                        {
                            // Respawn is allowed when at least one wheel touches the ground or the
                            // car's up vector is horizontal or pointing down; an upright car in
                            // the air cannot respawn.
                            if (carObject.vehicle.NumWheelsOnFloor != 0 || Vector3.Dot(carObject.vehicle.Transform.Up, Vector3.Up) <= 0.0f)
                            {
                                info.ShouldRespawn = true;
                            }
                        }
                    }
			    }
			}
			else
			{
                if (context.state != GameState.StartingGrid && ! info.IsRespawning)
			    {
				    // AI steering force is split into the car's own axes to produce the same
				    // throttle and steer values a human would give.
				    aiDriver.Update(0.0f, i_elapsedTime);

				    Vector3 force = aiDriver.TotalForce;
				    Vector3 forward = aiDriver.Forward;
				    Vector3 side = aiDriver.Side;

                    acceleration = Vector3.Dot(force, forward);
					// The side component is scaled by MaxSteerAngle / 90; for example a side
					// component of 0.5 with MaxSteerAngle 30 gives steer -0.5 * 30 / 90 ≈ -0.167.
					steer = -((force == Vector3.Zero) ? 0.0f : Vector3.Dot(force, side)) * carObject.Definition.MaxSteerAngle / 90.0f;
			    }
			}

			carObject.vehicle.SetAcceleration(acceleration);
			carObject.vehicle.SetSteer(steer);
			carObject.vehicle.HBrake = braking ? 1.0f : 0.0f;

            if (turboActivated)
            {
                // Turbo drains by elapsed seconds, so one unit lasts one second of holding A; with
                // 0.5 left and a 0.016 s frame, 0.484 remains. With less than one frame's worth
                // left, nothing is spent and the out-of-turbo cue plays instead, without
                // restarting while it is still playing. In the air, nothing is spent and no boost
                // is added.
                float turboSpeedDecrease = i_elapsedTime;
                if (info.AvailableTurbo >= turboSpeedDecrease)
                {
                    if (carObject.vehicle.NumWheelsOnFloor != 0)
                    {
                        info.AvailableTurbo -= turboSpeedDecrease;
                        // Added every frame the button is held.
                        carObject.vehicle.Turbo += Globals.gameManager.kNitroIntensity;
                        info.UsingTurbo = true;
                    }
                }
                else
                {
                    if (noMoreTurboSoundEmitter != null && ! noMoreTurboSoundEmitter.IsPlaying)
                    {
                        noMoreTurboSoundEmitter.SetTransform(carObject.vehicle.Transform);
                        noMoreTurboSoundEmitter.Play();
                    }
                }

            }

			if (info.UsingTurbo || info.RemainingForcedTurbo > 0.0f)
			{
                // cancel ai-driver handicap if human turbo is used
                // (the effect of handicap on acceleration is scalar-product-based... can't scale it)
                carObject.vehicle.Handicap = 0.0f;
                carObject.vehicle.Chassis.Body.SetActive();// force collision with opponent cars... to prevent from wrong behaviour
			}
        }

        public override void CheckForRespawn()
        {
            base.CheckForRespawn();
            
            // automatic AI takeover
			if (info.HasFinished || context.state >= GameState.Finished)
			{
				AutoPilotEnabled = true;
            }
			if (AutoPilotEnabled)
			{
                CheckForLowSpeedAi();
                
                // Check again that the car is upside down before Ai driver respawns it (to avoid odd behaviour)
				if (info.IsUpsideDown && context.time > info.upsideDownStartTime + 2.0f)
				{
					info.ShouldRespawn = true;
				}

                // Now that the car is managed by Ai, reset its low speed detection timer
                // This timer will be reactivated when the car is respawned
                if (info.ShouldRespawn)
                {
                    info.IsProbablyStopped = false;
                }
			}
        }

        public void Draw()
        {
        }

        public override void Synchronize()
        {
            base.Synchronize();
            // The listener follows whichever camera is shown, so 3D sound is heard from the
            // viewpoint, including from the cockpit.
            listener.SetTransform(GetActiveCamera().Transform);
            UpdatePadVibration();
        }

        private void UpdatePadVibration()
        {
            // Turbo, off-path speed, skidding and collision terms are summed and clamped to 0..1,
            // and the same value drives both motors. After finishing the value stays 0, which
            // stops the motors.
            float vibration = 0.0f;

            // as soon as car has crossed finish line, no more vibration
            if (! info.HasFinished)
            {
                // Turbo => vibration
			    if (info.RemainingForcedTurbo > 0 || info.UsingTurbo)
			    {
				    vibration += Globals.gameManager.kNitroVibration;
                }

                // Higher velocity => higher vibration
                if (! info.IsOnPath && context.Definition.SceneDefinition.enableSlowDownOutsideSpline)
                {
                    // Only off the path when slow-down outside the spline is enabled, scaled by
                    // current speed.
                    vibration += carObject.vehicle.Velocity.Length() * Globals.gameManager.kVibrationIntensity;
                }

                // Higher skidding => higher vibration
                if (carObject.vehicle.MaxSkidding > Globals.gameManager.kSkiddingThreshold)
                {
                    vibration += carObject.vehicle.MaxSkidding * Globals.gameManager.kSkidVibrationIntensity;
                }

                // Vibration on collisions
                if (info.Collided)
                {
                    Vector3 v = carObject.vehicle.Velocity;

                    // Vibrate only when collisions are hiest than a certain speed
                    // That to avoid too much vibration while riding on track walls.
                    if (v.Length() > Globals.gameManager.kHiSpeedCollision)
                    {
                        vibration += Globals.gameManager.kVibrationForHiSpeedCollision;
                    }

                    if (carObject.vehicle.Velocity.Length() <= Globals.gameManager.kHiSpeedCollision)
                    {
                        vibration += Globals.gameManager.kVibrationForLowSpeedCollision;
                    }
                }

                vibration = MathHelper.Clamp(vibration, 0.0f, 1.0f);
            }//if   ! info.HasFinished)

            Globals.inputManager.pad[Definition.PadIndex].SetVibration(vibration, vibration);
        }

        public override void BeginRespawning() 
        { 
            base.BeginRespawning();

            // Only chase cameras are flagged for reset; the cockpit camera is not a ChaseCamera,
            // so the cast yields null and it is skipped.
            foreach (CameraObject camera in cameras)
            {
                ChaseCamera chaseCam = camera as ChaseCamera;
                if (chaseCam != null)
                    chaseCam.need_reset = true;
            }
        }

        public override void PostUpdate()
        {
            base.PostUpdate();

            Vector3 onboardCameraOffset = Definition.CarDefinition.CameraCockpitPosition;
            // The cockpit offset is rotated into the car's frame and added to its position, and
            // the car's rotation is copied, so the camera rides with the car.
            camera2.SetTransform(new Transform(carObject.vehicle.Transform.Position + carObject.vehicle.transform.TransformVector(onboardCameraOffset), carObject.vehicle.transform.Rotation));


            float minFOV = 45.0f;
			float maxFOV = 55.0f;
			float deltaFOV = 45.0f;
			float startFOV = 0.0f;

			// Compute car velocity...
			float currentSpeedRatio = carObject.vehicle.Velocity.Length() / Definition.CarDefinition.MaxSpeed;

			// ... and adjust the Field Of Vue of the camera accordingly
			float FOV = MathHelper.Clamp(deltaFOV * (currentSpeedRatio - startFOV), minFOV, maxFOV);
			camera0.FieldOfView = FOV;
			camera1.FieldOfView = FOV;


            // Bound cameras to be independant from world in order to compensate jetpaks effect
            // This, of course, will not work when cars land on their side....
            if (carObject.vehicle.NumWheelsOnFloor == 0)
            {
                camera0.BindDirectionWithWorld = true;
                camera1.BindDirectionWithWorld = true;
            }
            else
            {
                camera0.BindDirectionWithWorld = false;
                camera1.BindDirectionWithWorld = false;
            }
        }
    }
}
