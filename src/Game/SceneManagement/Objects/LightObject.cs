/*
 * Holds a scene light and copies its transform and colour into its render data block on each
 * Synchronize. SetDirection builds that transform from a direction so the light's forward axis
 * points along it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.VideoManagement;
using Game.SceneManagement;

namespace Game.SceneManagement.Objects
{
    public class LightObject : SceneObject
    {
        #region Information
        public enum LightType
        {
            Directional,
            Point
        }
        #endregion

        #region Fields and Properties
        public LightType type;
        public LightRenderData renderData;
        public Vector3 Color;
        #endregion

        #region Initialization
        public LightObject(SceneContext i_scene, LightType i_type)
            : base(i_scene)
        {
            type = i_type;
            renderData.frustum = new BoundingFrustum(Matrix.Identity);
        }

        /// <summary>
        /// Places the light 1000 units back along the given direction, scaled by its length since
        /// it is not normalized for this, and aims along the normalized direction with any
        /// perpendicular vector as up.
        /// </summary>
        public void SetDirection(Vector3 i_direction)
        {
            Vector3 position = -1000.0f * i_direction;
            Vector3 forward = Vector3.Normalize(i_direction);

            Matrix world = Matrix.CreateWorld(position, forward, MathUtils.PerpendicularVector(forward));
            transform = new Transform(world);
        }
        #endregion

        #region Sync
        public override void Synchronize()
        {
            renderData.worldMatrix = transform.WorldMatrix;
            renderData.worldMatrixInv = transform.InvWorldMatrix;
            renderData.Color = Color;
            // Ambient is a per-channel floor of 0.35 over 20% of the colour; e.g. Color (1, 0.5,
            // 0) gives (0.35, 0.35, 0.35) and (2, 2, 2) gives (0.4, 0.4, 0.4).
            renderData.AmbientColor = Vector3.Max(Color * 0.2f, Vector3.One * 0.35f);
            // Taken from the world matrix, so after SetDirection it equals the normalized
            // direction passed in.
            renderData.Direction = renderData.worldMatrix.Forward;
        }
        #endregion
    }
}
