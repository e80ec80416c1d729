/*
 * Ties a model to an optional physics body, a render instance and AI obstacles. When a physics
 * context exists, the constructor builds a collision shape from the model's collision meshes.
 * Update then pulls the body's transform back into the object and pushes it to the AI obstacles and
 * the render instance. Synchronize moves the model's bounding sphere into world space, and
 * CheckVisibility culls with that sphere, so Synchronize must run first for culling to see the
 * current pose.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Game.PhysicsManagement;

namespace Game.SceneManagement
{
    using Game.AiManagement;
    using Game.SceneManagement.Objects;
    using Game.VideoManagement;

    public class RigidObject : SceneObject
    {
        Model model = null;
        RigidBody body = null;
        ModelInstance instance = null;
        AiObstacle[] aiObstacles = null;

        public Model Model
        {
            get { return model; }
        }

        public RigidBody Body
        {
            get { return body; }
        }

        public ModelInstance ModelInstance
        {
            get { return instance; }
        }

        public AiObstacle[] AiObstacles
        {
            get { return aiObstacles; }
        }

        public RigidObject(SceneContext i_scene, Transform i_transform, Model i_model, float i_mass)
            : base(i_scene)
        {
            // mark scene cache as out-of date, because for now, somebody could start
            // using this model.

            sceneContext.sceneRenderer.MustRebuildCache = true;

            // create model
            model = i_model;

            // inital setting
            transform = i_transform;

            // initialize physics body
            if (sceneContext.physicsContext != null && model.collisionMeshes != null && model.collisionMeshes.Length > 0)
            {
                // The shape gets i_mass. A mesh marked as a box adds its bounding box, and a mesh
                // marked as a sphere adds its bounding sphere. A mesh marked as both adds only the
                // box, and a mesh marked as neither adds nothing.
                CollisionShape shape = new CollisionShape(i_mass);

                foreach (Model.CollisionMesh mesh in model.collisionMeshes)
                {
                    // Create bounding box.
                    if (mesh.represent_box == true)
                    {
                        // Mesh defines bounding box.
                        shape.AddBox(mesh.boundingBox.Min, mesh.boundingBox.Max, mesh.matrix, 0.0f, 1.0f, 1.0f);
                    }

                    // Create bounding sphere.
                    else if (mesh.represent_sphere == true)
                        shape.AddSphere(mesh.boundingSphere.Radius, mesh.matrix, 0.0f, 1.0f, 1.0f);
                }

                // create rigid body
                body = new RigidBody(sceneContext.physicsContext, shape);
                // Seeds the body with the starting transform, which Update later reads back from
                // the body.
                body.SetTransform(ref transform);
            }

            // The instance is created whether or not a body exists, so ModelInstance is set after
            // construction while Body may stay null.
            instance = sceneContext.sceneRenderer.CreateModelInstance(model);
            instance.renderData.worldMatrix = transform.WorldMatrix;

            // create obstacle spheres
            if (sceneContext.aiContext != null)
            {
                // A new obstacle is created for each sphere, and all of them follow the object.
                aiObstacles = new AiObstacle[model.aiObstacleSpheres.Length];
                for (int i = 0; i < model.aiObstacleSpheres.Length; i++)
                {
                    aiObstacles[i] = new AiObstacle(sceneContext.aiContext);
                    aiObstacles[i].SetSphereShape(model.aiObstacleSpheres[i]);
                }
            }
        }

        public override void Synchronize()
        {
            instance.renderData.worldMatrix = transform.WorldMatrix;
            // Uses the world matrix copied just above, so the culling sphere and the render matrix
            // come from the same pose.
            MathUtils.TransformBoundingSphere(ref instance.renderData.worldMatrix, ref model.aabs, out instance.renderData.aabs);
        }

        public override void CheckVisibility(CameraObject i_camera)
        {
            // test frustum/aabs culling
            if (i_camera.renderData.frustum.Contains(instance.renderData.aabs) == ContainmentType.Disjoint)
            {
                // The object is flagged rather than removed, so the test runs again on the next
                // call.
                instance.renderData.VisibilityTestFailed = true;
                return;
            }

            instance.renderData.VisibilityTestFailed = false;

            // accumulate camera's visible box
            i_camera.renderData.visibleBox = BoundingBox.CreateMerged(i_camera.renderData.visibleBox, BoundingBox.CreateFromSphere(instance.renderData.aabs));
        }

        public override void Update(float i_elapsedTime)
        {
            // Runs the dependency pass. The body, obstacle and instance steps below run on every
            // call, even when the base returned early because this tick was already stamped.
            base.Update(i_elapsedTime);

            // update world transform with body's transform
            if (body != null)
            {
                // When a body exists, physics owns the pose, and the transform field is
                // overwritten with the body's transform on every update.
                body.GetTransform(out transform);
            }

            // update transform of AI obstacles
            if (aiObstacles != null)
            {
                foreach (AiObstacle aiObstacle in aiObstacles)
                    aiObstacle.SetTransform(transform);
            }

            // update render data
            instance.SetTransform(transform);
        }

    }

}
