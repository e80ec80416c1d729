/*
 * Places an animated avatar at a fixed point on the track, optionally turning it each update to
 * face a target object. Update sets the pose, and Synchronize copies the pose, bounds and
 * animation bones into renderData. Draw culls by distance and frustum, then draws the model from
 * that snapshot. When the scene has an AI context, the avatar also registers a static obstacle
 * sphere.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Game.AvatarManagement;

namespace Game.SceneManagement.Objects
{
    public class AvatarObject : SceneObject
    {
        public AvatarModel model;
        public Microsoft.Xna.Framework.GamerServices.AvatarAnimation animation;

        public bool DarkMode;

        const float kMaxVisibleDistance = 100f;


        public Game.AiManagement.AiObstacle aiObstacle;

        Vector3 position;
        float scale;
        SceneObject target;

        public AvatarRenderData renderData;

        public AvatarObject(SceneContext i_scene, Vector3 i_position, float i_scale, AvatarModel i_model)
            : base(i_scene)
        {
            position = i_position;

            scale = i_scale;

            model = i_model;

            transform.Position = position;
            transform.Rotation = Quaternion.Identity;


            // One slot per avatar bone, pre-filled with identity so that Synchronize can assign by
            // index; the animation must not supply more than 71 bones.
            renderData.BoneTransforms = new System.Collections.Generic.List<Matrix>(71);
            for (int i = 0; i < 71; i++)
            {
                renderData.BoneTransforms.Add(Matrix.Identity);
            }


            if (i_scene.aiContext != null)
            {
                aiObstacle = new Game.AiManagement.AiObstacle(i_scene.aiContext);
                // Placed once from the construction position and the scaled centre and radius,
                // since the avatar always stays at position.
                aiObstacle.SetSphereShape(new BoundingSphere(i_position + model.boundingSphere.Center * scale, model.boundingSphere.Radius * scale));
            }



        }

        public void SetTarget(SceneObject i_target)
        {
            target = i_target;
            if (target != null) 
                AddDependency(target);
        }


        /// <summary>
        /// Left empty because Draw performs its own distance and frustum checks.
        /// </summary>
        public override void CheckVisibility(CameraObject i_camera)
        {
        }

        public override void Synchronize()
        {


            // Scale is applied before rotation and translation. Example: scale 2, a model sphere
            // centred at (0,1,0) with radius 1, and the avatar at (10,0,0) with no rotation give a
            // sphere at (10,2,0) with radius 2.
            renderData.worldMatrix = Matrix.CreateScale(scale, scale, scale) * transform.WorldMatrix;
            renderData.boundingSphere.Center = Vector3.Transform(model.boundingSphere.Center, renderData.worldMatrix);
            renderData.boundingSphere.Radius = model.boundingSphere.Radius * scale;

            if (animation != null)
            {
                System.Collections.ObjectModel.ReadOnlyCollection<Matrix> boneTransforms =  animation.BoneTransforms; 
                for (int i = 0; i < boneTransforms.Count; ++i)
                {
                    renderData.BoneTransforms[i] = boneTransforms[i];
                }
            }
        }


        public override void Update(float i_elapsedTime)
        {
            base.Update(i_elapsedTime);

            if (target != null)
            {
                // Y is zeroed so the avatar only turns about the vertical axis and stays upright
                // whatever the target's height.
                Vector3 forward = Vector3.Normalize(new Vector3(target.Transform.Position.X - position.X, 0, target.Transform.Position.Z - position.Z));
                    
                Matrix worldMatrix = Matrix.CreateWorld(position, forward, Vector3.Up);
                transform.Position = position;
                transform.Rotation = Quaternion.CreateFromRotationMatrix(worldMatrix);
            }
        }

        public override void Draw(DrawPass i_pass, CameraObject i_camera, LightObject i_light)
        {
            if (Vector3.Distance(i_camera.renderData.worldMatrix.Translation, renderData.worldMatrix.Translation) > kMaxVisibleDistance)
                return;

            if (!MathUtils.Intersects(ref i_camera.renderData.frustum, ref renderData.boundingSphere))
                return;

            // DarkMode passes no light. Unlike Synchronize, this line reads animation.Expression,
            // so animation must be set before the avatar is drawn.
            if (DarkMode)
                model.Draw(i_camera, null, ref renderData.worldMatrix, renderData.BoneTransforms, animation.Expression);
            else
                model.Draw(i_camera, i_light, ref renderData.worldMatrix, renderData.BoneTransforms, animation.Expression);
        }
    }
}
