/*
 * Drives a computer-controlled car by copying its world pose and forward speed into an AiDriver on
 * each guidance update, then turning the driver's total force into accelerator and steering inputs
 * on the vehicle. The force's component along the car's forward axis becomes acceleration, and its
 * component along the right axis becomes steering. GetActiveCamera returns null until
 * InitializeCameras has run. In attract mode a sound listener follows that camera on each
 * Synchronize. Respawn checks add an AI-specific time-off-path test to the base checks.
 */
using System;
using Game.GameManagement.SceneObjects;
using Game.SceneManagement;
using Game.AiManagement.Driver;
using Microsoft.Xna.Framework;
using Game.AudioManagement;
using Game.SceneManagement.Objects;

namespace Game.GameManagement
{
    public sealed class CpuPlayer : Player
    {
        private AiDriver _driver;
        private ChaseCamera camera = null;
        private SoundListener listener = null;

        public CpuPlayer(RaceContext i_context,
                         PlayerDefinition i_definition,
                         CarObject i_carObject)
            : base(i_context, i_definition, i_carObject)
        {
            _driver = new AiDriver(i_context.sceneContext.aiContext,
                i_carObject.Width,
                i_carObject.Length,
                i_definition.CarDefinition.MaxSpeed);

            i_carObject.vehicle.acceleratorSpeed = 2;
            i_carObject.vehicle.steerSpeed = 2;

            // The listener exists only in attract mode; in every other mode it stays null and
            // Synchronize skips it.
            if (i_context.GameContext.Definition.GameMode == GameMode.Attract)
            {
                listener = new SoundListener(i_context.sceneContext.soundContext);
            }
        }

        public override void InitializeCameras(float aspect)
        {
            camera = new ChaseCamera(context.sceneContext);
            camera.SetPerspective(45, aspect, 0.1f, 5000);
            camera.DesiredPositionOffset = Vector3.Up * 1.0f + Vector3.Backward * 3.0f;
            camera.LookAtOffset = 1.0f * Vector3.Up;
            // The chase camera sits 1 unit up and 3 units behind the bound car and looks at a
            // point 1 unit above it.
            camera.BindSceneObject(carObject);
        }

        public override CameraObject GetActiveCamera()
        {
            return camera;
        }

        public override void UpdateGuidance(float i_elapsedTime)
        {
            base.UpdateGuidance(i_elapsedTime);
            Matrix worldTransform = carObject.Transform.WorldMatrix;
            _driver.Position = worldTransform.Translation;
            _driver.Forward = Vector3.Normalize(worldTransform.Forward);
            _driver.Up = Vector3.Normalize(worldTransform.Up);
            _driver.Side = Vector3.Normalize(worldTransform.Right);
            // Speed is the chassis velocity projected on the car's forward axis, so it is negative
            // while the car moves backwards.
            _driver.Speed = Vector3.Dot(_driver.Forward, carObject.vehicle.Chassis.Body.Velocity);
            _driver.MeasurePathCurvature(i_elapsedTime);
            // The horn sounds only while playing and only when the rank value has grown since the
            // previous info snapshot.
            if (context.state == GameState.Playing && lastInfo.Rank < info.Rank)
            {
                carObject.PlayHorn();
            }
            // With no spline, on the starting grid or while respawning, the driver is not updated
            // and the vehicle keeps its last inputs.
            if (context.sceneContext.spline != null
                    && context.state != GameState.StartingGrid
                    && !info.IsRespawning)
            {
                _driver.Update(0.0F, i_elapsedTime);

                Vector3 totalForce = _driver.TotalForce;
                Vector3 ahead = _driver.Forward;
                Vector3 side = _driver.Side;

                float acceleration = Vector3.Dot(totalForce, ahead);
                // Steering is the negated sideways force scaled by MaxSteerAngle/90. For example,
                // a side component of 0.5 with MaxSteerAngle 30 gives -(0.5*30/90) ≈ -0.167.
                float steering = -(totalForce == Vector3.Zero ? 0 : Vector3.Dot(totalForce, side)) * carObject.Definition.MaxSteerAngle / 90.0F;
                carObject.vehicle.SetAcceleration(acceleration);
                carObject.vehicle.SetSteer(steering);

                // While turbo is in use or forced turbo time remains, the handicap is cleared and
                // the physics body is woken.
                if (info.UsingTurbo || info.RemainingForcedTurbo > 0.0F)
                {
                    carObject.vehicle.Handicap = 0.0F;
                    carObject.vehicle.Chassis.Body.SetActive();
                }
                // Each slow-down sector whose box contains the car adds its factor, so overlapping
                // sectors stack.
                for (int i = 0; i < context.sceneContext.slowDownSectors.Count; i++)
                {
                    SlowDownSector s = context.sceneContext.slowDownSectors[i];
                    if (MathUtils.Intersects(s.box, carObject.vehicle.transform.Position))
                    {
                        carObject.vehicle.Handicap += s.factor;
                    }
                }
            }
        }

        public void CheckForTimeOutside()
        {
            // A limit of zero turns this check off. Otherwise, with a limit of 5 and a last
            // on-path time of 10, respawn is requested once the time passes 15.
            if (Globals.gameManager.kRespawnTimeOutsideAi != 0 &&
                context.time > lastInfoOnPath.time + Globals.gameManager.kRespawnTimeOutsideAi)
            {
                info.ShouldRespawn = true;
            }
        }

        public override void CheckForRespawn()
        {
            base.CheckForRespawn();
            CheckForLowSpeedAi();
            CheckForUpsideDownAi();
            CheckForTimeOutside();
            // Once a respawn is requested, the probably-stopped flag is cleared.
            if (info.ShouldRespawn)
            {
                info.IsProbablyStopped = false;
            }
        }

        public override void Synchronize()
        {
            base.Synchronize();
            if (listener != null && GetActiveCamera() != null)
            {
                listener.SetTransform(GetActiveCamera().Transform);
            }
        }
    }
}
