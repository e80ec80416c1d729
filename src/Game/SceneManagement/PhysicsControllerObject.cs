/*
 * Two classes are defined here. SimpleTransformController attaches constraints to a rigid body so
 * that it spins at a fixed angular velocity. PhysicsControllerObject is a scene object built from
 * a model: it makes a rigid body from the model's box and sphere collision meshes, a render
 * instance and, when the scene has AI, obstacle spheres. Each Update copies the body's transform
 * to the obstacles and the instance. Synchronize refreshes the world matrix and bounding sphere
 * that CheckVisibility then tests against a camera frustum.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using JigLibX.Physics;

using Game.AiManagement;
using Game.PhysicsManagement;
using Game.VideoManagement;
using Game.SceneManagement.Objects;

namespace Game.SceneManagement
{
	public class SimpleTransformController
	{
		private Vector3 AngularVelocity;
		private Vector3 LinearVelocity;
		
	    /// <summary>
	    /// The velocity constraint, in the body's frame with no linear part, drives the angular
	    /// velocity. The two world-point constraints pin the body origin and a point one unit above
	    /// it to their current world positions, which keeps the body in place with its up axis
	    /// fixed.
	    /// </summary>
	    public SimpleTransformController(SceneContext i_scene, RigidBody Body, Vector3 LinearVelocity, Vector3 AngularVelocity)
	    {
	        this.AngularVelocity = AngularVelocity;
	        this.LinearVelocity = LinearVelocity;

	        ConstraintVelocity velocityConstraint = new ConstraintVelocity(
	            i_scene.physicsContext.Handle,
	            Body.Handle,
	            ConstraintVelocity.ReferenceFrame.Body,
	            null,
	            AngularVelocity);
	        
	        velocityConstraint.EnableConstraint();

	        ConstraintWorldPoint point = new ConstraintWorldPoint(
	            i_scene.physicsContext.Handle,
	            Body.Handle,
	            Vector3.Zero,
	            Body.Handle.Position);
	        
	        point.EnableConstraint();

	        ConstraintWorldPoint point2 = new ConstraintWorldPoint(
	            i_scene.physicsContext.Handle,
	            Body.Handle,
	            Vector3.Zero + Vector3.Up,
	            Body.Handle.Position + Vector3.Up);
	        
	        point2.EnableConstraint();
	    }

	}

	public class PhysicsControllerObject : SceneObject
	{
	    /* Model data */
	    private Model model;
	    private RigidBody body;
	    
        private ModelInstance instance;
        private AiObstacle[] aiObstacles;
        
        public Model Model
        {
            get { return model; }
        }
        
        public RigidBody Body
        {
            get { return body; }
        }
        
        public VideoManagement.ModelInstance ModelInstance
        {
            get { return instance; }
        }

        public AiObstacle[] AiObstacles
        {
            get { return aiObstacles; }
        }
        
        public PhysicsControllerObject(SceneContext i_scene, Transform i_transform, Model i_model, float i_mass, Controller controller) : base(i_scene)
        {
            // A new model instance is added below, so the renderer's cache is flagged for
            // rebuilding.
            sceneContext.sceneRenderer.MustRebuildCache = true;
            model = i_model;
            transform = i_transform;
            
            // A body is built only when there is a physics context and at least one collision
            // mesh; otherwise body stays null, and Update leaves transform as it is.
            if(sceneContext.physicsContext != null && model.collisionMeshes != null && model.collisionMeshes.Length > 0)
            {
                CollisionShape shape = new CollisionShape(i_mass);
                
                foreach(Model.CollisionMesh collisionMesh in model.collisionMeshes)
                {
                    // Meshes marked neither as a box nor as a sphere add nothing to the shape.
                    if(collisionMesh.represent_box)
                    {
                        shape.AddBox(collisionMesh.boundingBox.Min, collisionMesh.boundingBox.Max, collisionMesh.matrix, 0, 1, 1);
                    }
                    else if(collisionMesh.represent_sphere)
                    {
                        shape.AddSphere(collisionMesh.boundingSphere.Radius, collisionMesh.matrix, 0, 1, 1);
                    }
                }

                body = new RigidBody(sceneContext.physicsContext, shape);
                // The body starts at the object's initial transform.
                body.SetTransform(ref transform);
            }
            
            instance = sceneContext.sceneRenderer.CreateModelInstance(model);
            instance.renderData.worldMatrix = transform.WorldMatrix;
            
            // Obstacles exist only when the scene has an AI context, with one per AI obstacle
            // sphere of the model; otherwise aiObstacles stays null.
            if(sceneContext.aiContext != null)
            {
                aiObstacles = new AiObstacle[model.aiObstacleSpheres.Length];
                for(int i = 0; i < model.aiObstacleSpheres.Length; i++)
                {
                    aiObstacles[i] = new AiObstacle(sceneContext.aiContext);
                    aiObstacles[i].SetSphereShape(model.aiObstacleSpheres[i]);
                }
            }
        }

        /// <summary>
        /// Sets the render matrix from transform and moves the model's local bounding sphere into
        /// world space, where CheckVisibility uses it.
        /// </summary>
        public override void Synchronize()
        {
            instance.renderData.worldMatrix = transform.WorldMatrix;
            MathUtils.TransformBoundingSphere(ref instance.renderData.worldMatrix, ref model.aabs, out instance.renderData.aabs);
        }

        /// <summary>
        /// A sphere that lies wholly outside the frustum marks the instance as not visible. Any
        /// overlap clears the flag and grows the camera's visible box to include the sphere's
        /// bounding box.
        /// </summary>
        public override void CheckVisibility(CameraObject i_camera)
        {
            if(i_camera.renderData.frustum.Contains(instance.renderData.aabs) == ContainmentType.Disjoint)
            {
                instance.renderData.VisibilityTestFailed = true;
            }
            else
            {
                instance.renderData.VisibilityTestFailed = false;
                i_camera.renderData.visibleBox = BoundingBox.CreateMerged(i_camera.renderData.visibleBox, BoundingBox.CreateFromSphere(instance.renderData.aabs));
            }
        }

        /// <summary>
        /// The physics body sets the transform, and the AI obstacles and render instance then
        /// follow it.
        /// </summary>
        public override void Update(float i_elapsedTime)
        {
            base.Update(i_elapsedTime);
            if(body != null)
            {
                body.GetTransform(out transform);
            }
            
            if(aiObstacles != null)
            {
                foreach(AiObstacle aiObstacle in aiObstacles)
                    aiObstacle.SetTransform(transform);
            }
            
            instance.SetTransform(transform);
        }
	}
}
