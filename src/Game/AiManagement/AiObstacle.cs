/*
 * Gives computer-driven cars a shape to steer around by wrapping a steering-library obstacle. Each
 * Set*Shape call builds the sphere or capsule and hands it to the AiContext, which queues this
 * wrapper once and copies its obstacle field into its steering list on the next Synchronize, or
 * swaps the new shape in if the wrapper is already there. SetTransform moves only spheres: it maps
 * the centre out of the old transform and into the new one.
 */
using System;
using Solletix.AI.Steering;
using Game.SceneManagement;
using Microsoft.Xna.Framework;

namespace Game.AiManagement
{
    ///<summary>
    /// An AiObstacle is an object that AI can avoid. Currently
    /// it supports only simple geometric shapes: spheres and capsules.
    /// </summary>
    public class AiObstacle
    {
        /// <summary>
        /// The context receives the wrapper from every Set*Shape call.
        /// </summary>
        protected AiContext context;
        public Transform transform;

        /// <summary>
        /// A handle to AiObstacle in the internal steering collision management system.
        /// </summary>
        public IObstacle obstacle;

        public AiObstacle(AiContext i_context)
        {
            context = i_context;
        }

        /// <summary>
        /// Set shape for this AiObstacle to a sphere
        /// </summary>
        /// <param name="center">Center of the obstacle</param>
        /// <param name="radius">Obstacle's sphere radius</param>
        public void SetSphereShape(Vector3 center, float radius)
        {
            // Each call builds a new shape object and hands it to the context.
            obstacle = new SphericalObstacle(radius, center);
            // Before the wrapper's first Synchronize the context reads the obstacle field then,
            // so the shape set last is the one handed to the steering list; after it, the new
            // shape replaces the old one there.
            context.RegisterObstacle(this, obstacle);
        }
        /// <summary>
        /// Convert a simple XNA sphere into internal AiObstacle representation
        /// </summary>
        /// <param name="sphere">A simple sphere</param>
        public void SetSphereShape(BoundingSphere sphere)
        {
            obstacle = new SphericalObstacle(sphere.Radius, sphere.Center);
            context.RegisterObstacle(this, obstacle);
        }
        /// <summary>
        /// Set shape for this AiObstacle to capsule: a cylinder and
        /// two hemispheres at its end.
        /// </summary>
        /// <param name="a">One end of a capsule</param>
        /// <param name="b">Second end of a capsule</param>
        /// <param name="radius">Capsule radius</param>
        public void SetCapsuleShape(Vector3 a,Vector3 b, float radius)
        {
        	// The steering constructor takes the radius first, then the two end points.
        	obstacle = new CapsuleObstacle(radius,a,b);
            context.RegisterObstacle(this, obstacle);
        }
        
        
        /// <summary>
        /// Update Obstacle transform. In the current implementation,
        /// the obstacle is set into the same transform as the one from GameObject.
        /// An artist should position a capsule or a sphere around an object
        /// in a more or less exact way.
        /// </summary>
        /// <param name="i_transform"></param>
        public void SetTransform(Transform i_transform)
        {
            // Capsules fall through unchanged, so only spherical obstacles follow the transform.
            if (obstacle is SphericalObstacle)
            {
                var sphericalObstacle = (obstacle as SphericalObstacle);
                // The transform field must already hold the previous transform, because it is used
                // before being replaced. For a translation-only move, a centre at x=12 under a
                // transform at x=10 becomes local x=2, and under a new transform at x=20 it
                // becomes x=22.
                sphericalObstacle.Center = transform.TransformInvPoint(sphericalObstacle.Center);
                sphericalObstacle.Center = i_transform.TransformPoint(sphericalObstacle.Center);
                transform = i_transform;
            }
        }
    }
}
