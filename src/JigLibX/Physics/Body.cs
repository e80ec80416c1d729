/*
 * A rigid body: its pose (Transform.Position is the centre of mass), linear and angular
 * velocity, mass and inertia about the centre of mass in the body's frame, and the forces and
 * torques gathered during a step. An enabled body is stepped by its PhysicsSystem and its skin is
 * registered with the collision system; a disabled one is left alone but can still be moved with
 * MoveTo. An active body is simulated; an inactive (frozen) one keeps still until something wakes
 * it. An immovable body never moves and acts like static scenery.
 */
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Math;

namespace JigLibX.Physics
{
    public class Body
    {
        /// <summary>
        /// Below these speeds (m/s, rad/s) a body is still and may be frozen.
        /// </summary>
        private const float StillVelocity = 0.1f;
        private const float StillAngularVelocity = 0.1f;

        private PhysicsSystem system;
        private CollisionSkin collSkin;
        private Transform transform = Transform.Identity;
        private Transform oldTransform = Transform.Identity;
        private TransformRate transformRate;
        private TransformRate oldTransformRate;
        private float mass = 1.0f, invMass = 1.0f;
        private Matrix bodyInertia = Matrix.Identity, bodyInvInertia = Matrix.Identity;
        private Matrix worldInvInertia = Matrix.Identity;
        private Vector3 force, torque;
        private bool immovable;
        private bool bodyEnabled;
        private bool isActive = true;
        private float stillTime;

        public Body(PhysicsSystem system)
        {
            this.system = system;
        }

        internal PhysicsSystem PhysicsSystem { get { return system; } }

        public CollisionSkin CollisionSkin
        {
            get { return collSkin; }
            set
            {
                collSkin = value;
                if (collSkin != null)
                    collSkin.UpdateWorld();
            }
        }

        /// <summary>
        /// Inertia tensor about the centre of mass, in the body's frame.
        /// </summary>
        public Matrix BodyInertia
        {
            get { return bodyInertia; }
            set
            {
                bodyInertia = value;
                bodyInertia.M44 = 1;
                bodyInvInertia = bodyInertia.M11 > 0 && bodyInertia.M22 > 0 && bodyInertia.M33 > 0
                    ? Matrix.Invert(bodyInertia) : new Matrix();
                UpdateWorldInertia();
            }
        }

        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                invMass = mass > 0 && mass < float.MaxValue ? 1.0f / mass : 0.0f;
            }
        }

        public bool Immovable
        {
            get { return immovable; }
            set { immovable = value; }
        }

        public Transform Transform { get { return transform; } }

        public Vector3 Position { get { return transform.Position; } }

        /// <summary>
        /// Position at the start of the current (or last) step.
        /// </summary>
        public Vector3 OldPosition { get { return oldTransform.Position; } }

        public Vector3 Velocity
        {
            get { return transformRate.Velocity; }
            set
            {
                transformRate.Velocity = value;
                SetActive();
            }
        }

        /// <summary>
        /// Velocity at the start of the current (or last) step.
        /// </summary>
        public Vector3 OldVelocity { get { return oldTransformRate.Velocity; } }

        internal Vector3 AngularVelocity
        {
            get { return transformRate.AngularVelocity; }
            set { transformRate.AngularVelocity = value; }
        }

        internal void SetVelocities(Vector3 velocity, Vector3 angularVelocity)
        {
            transformRate.Velocity = velocity;
            transformRate.AngularVelocity = angularVelocity;
        }

        /// <summary>
        /// Inverse mass and world inverse inertia as the solver sees them: zero for a body that
        /// cannot move now.
        /// </summary>
        internal float InvMass { get { return immovable || !isActive ? 0.0f : invMass; } }

        internal Matrix WorldInvInertia { get { return immovable || !isActive ? new Matrix() : worldInvInertia; } }

        public bool IsBodyEnabled { get { return bodyEnabled; } }

        public bool IsActive { get { return isActive; } }

        public void EnableBody()
        {
            if (bodyEnabled)
                return;
            bodyEnabled = true;
            system.AddBody(this);
            if (collSkin != null && system.CollisionSystem != null)
                system.CollisionSystem.AddCollisionSkin(collSkin);
            SetActive();
        }

        public void DisableBody()
        {
            if (!bodyEnabled)
                return;
            bodyEnabled = false;
            system.RemoveBody(this);
            if (collSkin != null && system.CollisionSystem != null)
                system.CollisionSystem.RemoveCollisionSkin(collSkin);
        }

        public void SetActive()
        {
            isActive = true;
            stillTime = 0;
        }

        public void SetInactive()
        {
            isActive = false;
            transformRate = TransformRate.Zero;
        }

        /// <summary>
        /// Whether the body is moving fast enough that it should not be frozen.
        /// </summary>
        public bool GetShouldBeActive()
        {
            return transformRate.Velocity.LengthSquared() > StillVelocity * StillVelocity ||
                   transformRate.AngularVelocity.LengthSquared() > StillAngularVelocity * StillAngularVelocity;
        }

        /// <summary>
        /// Puts the centre of mass at pos with the given orientation, at rest, and wakes the body;
        /// works on a disabled body too.
        /// </summary>
        public void MoveTo(Vector3 pos, Quaternion orientation)
        {
            transform = new Transform(pos, orientation);
            oldTransform = transform;
            transformRate = TransformRate.Zero;
            oldTransformRate = TransformRate.Zero;
            force = torque = Vector3.Zero;
            UpdateWorldInertia();
            if (collSkin != null)
                collSkin.SetTransform(ref transform, ref transform);
            SetActive();
        }

        /// <summary>
        /// Velocity of the point at offset relPos (world axes) from the centre of mass.
        /// </summary>
        internal Vector3 GetVelocity(Vector3 relPos)
        {
            return transformRate.Velocity + Vector3.Cross(transformRate.AngularVelocity, relPos);
        }

        internal void AddWorldForce(Vector3 f)
        {
            force += f;
        }

        internal void AddWorldForce(Vector3 f, Vector3 pos)
        {
            force += f;
            torque += Vector3.Cross(pos - transform.Position, f);
        }

        /// <summary>
        /// Applies an impulse at offset relPos from the centre of mass.
        /// </summary>
        internal void ApplyWorldImpulse(Vector3 impulse, Vector3 relPos)
        {
            if (immovable || !isActive)
                return;
            transformRate.Velocity += impulse * invMass;
            transformRate.AngularVelocity += Vector3.TransformNormal(Vector3.Cross(relPos, impulse), worldInvInertia);
        }

        internal void CopyCurrentStateToOld()
        {
            oldTransform = transform;
            oldTransformRate = transformRate;
            UpdateWorldInertia();
        }

        internal virtual void PrePhysics(float dt)
        {
        }

        internal void ClearForces()
        {
            force = torque = Vector3.Zero;
        }

        /// <summary>
        /// Adds gravity; derived bodies add their own forces.
        /// </summary>
        internal virtual void AddExternalForces(float dt)
        {
            if (!immovable)
                force += mass * system.Gravity;
        }

        internal virtual void PostPhysics(float dt)
        {
        }

        internal void UpdateVelocity(float dt)
        {
            if (immovable || !isActive)
                return;
            transformRate.Velocity += force * (invMass * dt);
            transformRate.AngularVelocity += Vector3.TransformNormal(torque, worldInvInertia) * dt;
        }

        internal void UpdatePosition(float dt)
        {
            if (immovable || !isActive)
                return;
            transform.ApplyTransformRate(ref transformRate, dt);
            transform.Rotation.Normalize();
            transform.UpdateOrientationMatrix();
            UpdateWorldInertia();
            if (collSkin != null)
                collSkin.SetTransform(ref transform, ref transform);
        }

        /// <summary>
        /// Freezes the body once it has stayed still for half a second.
        /// </summary>
        internal void UpdateFreezing(float dt)
        {
            if (immovable || !isActive)
                return;
            stillTime = GetShouldBeActive() ? 0 : stillTime + dt;
            if (stillTime > 0.5f)
                SetInactive();
        }

        private void UpdateWorldInertia()
        {
            Matrix r = transform.Orientation;
            worldInvInertia = Matrix.Transpose(r) * bodyInvInertia * r;
        }
    }
}
