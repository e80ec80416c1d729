/*
 * Places a loaded model in the scene at a transform and keeps its render instance, its culling
 * sphere and an optional AI obstacle in step with that transform. The constructor loads the model
 * by content name and registers a render instance. Synchronize turns the model's local bounding
 * sphere into world space. CheckVisibility tests that world sphere against the camera frustum, so
 * it relies on Synchronize having run first. Update pushes the current transform to the AI
 * obstacle and the render instance.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Game.VideoManagement;
using Game.AiManagement;
using Game.SceneManagement.Objects;
namespace Game.SceneManagement
{
    public class StaticObject : SceneObject
    {
        #region Fields
        public Model model;
        public ModelInstance instance;
        public AiObstacle aiObstacle;
        #endregion

        #region Initialization
        public StaticObject(SceneContext i_scene, Transform i_transform, String i_model, bool i_aiObstacle) : base(i_scene)
        {
            model = Globals.contentManager.Load<Model>(i_model);
            transform = i_transform;
            instance = sceneContext.sceneRenderer.CreateModelInstance(model);
            instance.renderData.worldMatrix = transform.WorldMatrix;
            if (i_aiObstacle == true)
            {
                aiObstacle = new Game.AiManagement.AiObstacle(sceneContext.aiContext);
                // The obstacle is a sphere centred on the object's local origin, with the radius
                // of the model's bounding sphere.
                aiObstacle.SetSphereShape(Vector3.Zero, model.aabs.Radius);
            }
        }
        #endregion

        #region Update
        public override void Synchronize()
        {
            instance.renderData.worldMatrix = transform.WorldMatrix;
            // The world bounding sphere is derived from the current world matrix. CheckVisibility
            // reads this value.
            MathUtils.TransformBoundingSphere(ref instance.renderData.worldMatrix, ref model.aabs, out instance.renderData.aabs);
        }

        public override void CheckVisibility(CameraObject i_camera)
        {
            // A sphere fully outside the frustum marks the instance as failed and leaves the
            // camera's visible box unchanged.
            if (i_camera.renderData.frustum.Contains(this.instance.renderData.aabs) == ContainmentType.Disjoint)
            {
                this.instance.renderData.VisibilityTestFailed = true;
                return;
            }
            this.instance.renderData.VisibilityTestFailed = false;
            // Each visible object enlarges the camera's visible box by the box around its sphere,
            // so after every object is checked the box encloses all visible objects.
            i_camera.renderData.visibleBox = BoundingBox.CreateMerged(i_camera.renderData.visibleBox, BoundingBox.CreateFromSphere(this.instance.renderData.aabs));
        }

        public override void Update(float i_elapsedTime)
        {
            base.Update(i_elapsedTime);
            if (aiObstacle != null)
            {
                aiObstacle.SetTransform(this.transform);
            }
            instance.SetTransform(this.transform);
        }
        #endregion
    }
}
