/*
 * Spawns physics objects from a fixed transform at a steady rate and can play a sound with each
 * spawn. The constructor turns the frequency into a period. Update adds up elapsed time and emits
 * once for every full period that has passed. Each emission creates a RigidObject at the emitter's
 * transform with a velocity of direction times speed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.VideoManagement;
using Game.AudioManagement;
using Game.AiManagement;
using Game.SceneManagement.Objects;
namespace Game.SceneManagement.Objects
{
    public class ObjectEmitter : SceneObject
    {
        #region Fields
        private Model objModel;
        private float frequency;
        private Vector3 direction;
        private float speed;
        private float mass;
        private bool aiObstacle;
        /// <summary>
        /// Seconds per emission, the reciprocal of frequency. For example, a frequency of 4 gives
        /// 0.25.
        /// </summary>
        private float timeBetweenEmissions;
        /// <summary>
        /// Time since the last emission, carried between frames. Only the part beyond whole periods
        /// is kept.
        /// </summary>
        public float timeWithoutEmissions;
        private SoundEmitter soundEmitter;
        #endregion

        #region Initialization
        public ObjectEmitter(SceneContext i_scene, Model i_objModel, float i_frequency, Transform i_transform, Vector3 i_direction, float i_mass, float i_speed, bool i_aiObstacle, String soundName) : base(i_scene)
        {
            this.objModel = i_objModel;
            this.frequency = i_frequency;
            this.transform = i_transform;
            this.direction = i_direction;
            this.mass = i_mass;
            this.speed = i_speed;
            this.aiObstacle = i_aiObstacle;
            this.timeBetweenEmissions = 1.0f / i_frequency;
            // A sound emitter is created only when a sound name is given and the scene has a sound
            // context. EmitObject checks for null before playing it.
            if (soundName != null && sceneContext.soundContext != null)
            {
                soundEmitter = new SoundEmitter(sceneContext.soundContext, soundName);
                soundEmitter.SetTransform(transform);
            }
        }
        #endregion

        #region Update
        public override void Update(float i_elapsedTime)
        {
            base.Update(i_elapsedTime);
            // A frequency of zero or less turns emission off. This also keeps a frequency of zero,
            // whose period is infinite, from being used.
            if (this.frequency > 0.0f)
            {
                this.timeWithoutEmissions += i_elapsedTime;
                // The loop emits several objects in one frame when the frame is long. For example,
                // with a 0.25 s period and 0.6 s accumulated, it emits twice and leaves 0.1.
                // Because the comparison is strict, an exact 0.25 waits until the next frame.
                while (this.timeWithoutEmissions > this.timeBetweenEmissions)
                {
                    this.EmitObject();
                    this.timeWithoutEmissions -= this.timeBetweenEmissions;
                }
            }
        }

        private void EmitObject()
        {
            RigidObject rigidObject = new RigidObject(this.sceneContext, this.transform, this.objModel, this.mass);
            // The direction is not normalized here, so its length scales the launch speed.
            rigidObject.Body.Velocity = this.direction*this.speed;
            if (soundEmitter != null)
            {
                soundEmitter.Play();
            }
        }
        #endregion
    }
}
