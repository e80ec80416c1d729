/*
 * The time-attack ghost: a player whose car replays the keyframes of a saved run. The car's body
 * stays disabled, so the ghost drives through the other cars, and it is placed each frame at the
 * transform the run had at the current race time, interpolated between the two keyframes around
 * it. Before the start it waits on the first keyframe and after the end it stays on the last one.
 * Laps and ranks are counted for it as for any player.
 */
using System;
using Microsoft.Xna.Framework;
using Game.GameManagement.SceneObjects;
using Game.SceneManagement;

namespace Game.GameManagement
{
    public sealed class GhostPlayer : Player
    {
        private GhostSaveItem ghost;

        /// <summary>
        /// Index of the keyframe at or before the current time.
        /// </summary>
        private int keyframe;

        public GhostPlayer(RaceContext i_context,
                           PlayerDefinition i_definition,
                           CarObject i_carObject,
                           GhostSaveItem i_ghost)
            : base(i_context, i_definition, i_carObject)
        {
            ghost = i_ghost;
            carObject.SetTransform(ghost.Transforms[0]);
        }

        public override void UpdateGuidance(float i_elapsedTime)
        {
            carObject.vehicle.Chassis.Body.DisableBody();

            float time = context.state == GameState.StartingGrid ? ghost.Time[0] : context.time;

            while (keyframe < ghost.Time.Length - 1 && ghost.Time[keyframe + 1] <= time)
                keyframe++;

            Transform transform = ghost.Transforms[keyframe];
            if (keyframe < ghost.Time.Length - 1 && time > ghost.Time[keyframe])
            {
                Transform next = ghost.Transforms[keyframe + 1];
                float t = (time - ghost.Time[keyframe]) / (ghost.Time[keyframe + 1] - ghost.Time[keyframe]);
                transform = new Transform(Vector3.Lerp(transform.Position, next.Position, t),
                                          Quaternion.Slerp(transform.Rotation, next.Rotation, t));
            }

            carObject.SetTransform(transform);
        }

        /// <summary>
        /// A replay never leaves its own path, so it is never respawned.
        /// </summary>
        public override void CheckForRespawn()
        {
        }
    }
}
