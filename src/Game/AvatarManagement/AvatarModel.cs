/*
 * Wraps an avatar description with its renderer and a bounding sphere. Draw copies the camera
 * matrices and the light values into the renderer, then draws with the supplied bone transforms
 * and expression. After Dispose, or before the renderer has loaded, Draw does nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Game.SceneManagement.Objects;

namespace Game.AvatarManagement
{
    public class AvatarModel : IDisposable
    {
        public AvatarDescription description;
        public AvatarRenderer renderer;
        public BoundingSphere boundingSphere;

        #region Initialization

        public AvatarModel(AvatarDescription i_description)
        {
            description = i_description;
            renderer = new AvatarRenderer(description);
            // The sphere spans y from 0 to Height. For example, a height of 1.8 gives a centre y
            // of 0.9 and a radius of 0.9.
            boundingSphere = new BoundingSphere(new Vector3(0, description.Height / 2f, 0), description.Height / 2f);
        }

        #endregion
        /// <summary>
        /// Disposes the avatar renderer.
        /// </summary>
        public void Dispose()
        {
            renderer.Dispose();
        }

        #region Draw
        public void Draw(CameraObject i_camera, LightObject i_light, ref Matrix i_worldMatrix, List<Matrix> boneTransforms, AvatarExpression expression)
        {

            // Returning early avoids drawing with a renderer that is not loaded yet or has been
            // disposed.
            if ((description == null) || renderer.IsDisposed || !renderer.IsLoaded)
                return;
            // Set the avatar renderer transforms.
            renderer.World = i_worldMatrix;
            renderer.View = i_camera.renderData.viewMatrix;
            renderer.Projection = i_camera.renderData.projectionMatrix;

            if (i_light == null)
            {
                // With no light, the directional colour and direction are zero, and the ambient
                // colour is set to -1000 on each channel.
                renderer.LightColor = Vector3.Zero;
                renderer.AmbientLightColor = Vector3.One * -1000;
                renderer.LightDirection = Vector3.Zero;
            }
            else
            {
                renderer.LightColor = i_light.renderData.Color;
                renderer.AmbientLightColor = i_light.renderData.AmbientColor;
                // The direction comes from the Forward vector of the light's world matrix, so
                // rotating the light object turns the lighting.
                renderer.LightDirection = i_light.renderData.worldMatrix.Forward;
            }
            try
            {
                renderer.Draw(boneTransforms, expression);
            }
            catch (Exception)
            {
                // Sometimes the avatar renderer fails to draw; the frame is skipped.
            }

        }

        #endregion

    }
}
