/*
 * Places a model in the scene and keeps its render instance and optional AI obstacles in step with
 * its transform. The constructor creates the instance through the scene renderer and marks the
 * renderer's cache for rebuilding. Update pushes the transform to both the obstacles and the
 * instance, and Synchronize refreshes the world matrix and the transformed bounding sphere.
 * CheckVisibility then tests that sphere against a camera frustum.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Game.AiManagement;
using Game.VideoManagement;
using Game.SceneManagement.Objects;

namespace Game.SceneManagement
{
    public class DynamicObject : SceneObject
    {
        public Model model = null;
        public ModelInstance modelInstance = null;

        public AiObstacle[] aiObstacles = null;

        public DynamicObject(SceneContext i_scene, Transform i_transform, Model i_model)
            : base(i_scene)
        {
            // Marks the renderer's cache so it is rebuilt to include the new object.
            sceneContext.sceneRenderer.MustRebuildCache = true;

            model = i_model;

            transform = i_transform;
            
            modelInstance = sceneContext.sceneRenderer.CreateModelInstance(model);
            modelInstance.renderData.worldMatrix = transform.WorldMatrix;

            // Obstacles are made only when the scene has an AI context, one for each obstacle
            // sphere. aiObstacles stays null if there is no context, and Update then skips it.
            if (sceneContext.aiContext != null)
            {
                aiObstacles = new AiObstacle[model.aiObstacleSpheres.Length];
                for (int i = 0; i < model.aiObstacleSpheres.Length; ++i)
                {
                    aiObstacles[i] = new AiObstacle(sceneContext.aiContext);
                    aiObstacles[i].SetSphereShape(model.aiObstacleSpheres[i]);
                }
            }
        }

        public override void Synchronize()
        {
            modelInstance.renderData.worldMatrix = transform.WorldMatrix;

            // The bounding sphere is recomputed from the new world matrix, so CheckVisibility
            // tests the position from the last Synchronize.
            MathUtils.TransformBoundingSphere(ref modelInstance.renderData.worldMatrix, ref model.aabs, out modelInstance.renderData.aabs);
        }

        public override void CheckVisibility(CameraObject i_camera)
        {
            // A sphere entirely outside the frustum marks the instance as failed and leaves the
            // camera's visible box unchanged. A sphere that intersects or lies inside the frustum
            // grows that box by the sphere's bounding box.
            if (i_camera.renderData.frustum.Contains(modelInstance.renderData.aabs) == ContainmentType.Disjoint)
            {
                modelInstance.renderData.VisibilityTestFailed = true;
                return;
            }

            modelInstance.renderData.VisibilityTestFailed = false;

            i_camera.renderData.visibleBox = BoundingBox.CreateMerged(i_camera.renderData.visibleBox, BoundingBox.CreateFromSphere(modelInstance.renderData.aabs));
        }


        public override void Update(float i_elapsedTime)
        {
            base.Update(i_elapsedTime);

            if (aiObstacles != null)
            {
                foreach (AiObstacle aiObstacle in aiObstacles)
                    aiObstacle.SetTransform(transform);
            }

            modelInstance.SetTransform(transform);
        }

        /// <summary>
        /// Only replaces the transform; the render and AI data take it up on the next Update or
        /// Synchronize.
        /// </summary>
        public void SetTransform(Transform i_transform)
        {
            transform = i_transform;
        }
    }
}
