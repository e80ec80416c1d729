#region Using Statements
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.SceneManagement;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Utils;
#endregion

namespace Game.PhysicsManagement
{
    /// <summary>
    /// physics objects instantiated from RigidBody can participate
    /// in the rigid body dynamics simulation
    /// any type of CollisionShape can be used to instantiate a RigidBody
    /// </summary>
    public class RigidBody
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RigidBody(PhysicsContext i_context, CollisionShape i_shape)
        {
            context = i_context;
            shape = i_shape;
            shape.Update();
            if (shape.mass != float.MaxValue)
            {
                jbody = new JigLibX.Physics.Body(context.Handle);

                shape.SetOwner(jbody);

                jbody.BodyInertia = shape.inertiaTensorCenterOfMass;
                jbody.Mass = shape.mass;
                jbody.EnableBody();
            }
            else
            {
                context.Handle.CollisionSystem.AddCollisionSkin(shape.Handle);
            }
        }

        /// <summary>
        /// change rigid body transform
        /// </summary>
        public void SetTransform(ref Transform i_transform)
        {
            // this will move the actual jLib object
            jbody.MoveTo(i_transform.Position + Vector3.Transform(
                    shape.centerOfMass, i_transform.Rotation), i_transform.Rotation);
        }

        /// <summary>
        /// get the physics engine transform for the rigid body's center of gravity
        /// </summary>
        public void GetTransform(out Transform i_transform)
        {
            // this will move the offset based upon local center of mass
            i_transform = new Transform(
                jbody.Transform.Position - Vector3.Transform(
                shape.centerOfMass, jbody.Transform.Rotation),
                jbody.Transform.Rotation);
        }

        /// <summary>
        /// set the velocity (meters / second) of the rigid body's center of gravity
        /// </summary>
        public Vector3 Velocity
        {
            set { jbody.Velocity = value; }
            get { return jbody.Velocity; }
        }

        /// <summary>
        /// get the physics engine collision shape
        /// </summary>
        public CollisionShape CollisionShape
        {
            get { return shape; }
        }

        /// <summary>
        /// gets the physics engine's rigid body
        /// </summary>
        public JigLibX.Physics.Body Handle
        {
            get { return jbody; }
        }

        // member variables

        PhysicsContext context;
        CollisionShape shape;
        JigLibX.Physics.Body jbody;

    }
}
