/*
 * Follows a bound scene object with a damped spring. Each Update reads the object's position and
 * forward direction, turns the offsets into a desired world position and look-at point, optionally
 * pulls the desired position in front of static scenery found on a ray from the look-at point,
 * then integrates the spring into velocity and position and clamps the distance before setting the
 * view. BindSceneObject must run before the first Update, and need_reset makes the next Update
 * snap straight to the desired position instead of springing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using JigLibX.Collision;
using JigLibX.Geometry;

namespace Game.GameManagement.SceneObjects
{
    public class ChaseCamera : CameraObject
    {
        public ChaseCamera(SceneContext i_scene) : base(i_scene)
        {
        }

        /// <summary>
        /// Update forces this back to world up every frame, so a value set through Up only affects
        /// DesiredPosition and LookAt reads until then.
        /// </summary>
        private Vector3 up = Vector3.Up;

        // Desired position in world coordinates
        private Vector3 desiredPositionOffset = new Vector3(0.0f, 2.0f, 2.0f);

        // Desired look - at point in world coordates
        private Vector3 lookAtOffset = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Both are overwritten from the bound object on every Update.
        /// </summary>
        private Vector3 chaseDirection;
        private Vector3 chasePosition;

        /// <summary>
        /// Derived by UpdateWorldPositions; during Update desiredPosition may then be shortened by
        /// CheckCollisions.
        /// </summary>
        private Vector3 desiredPosition;
        private Vector3 lookAt;

        // Position and velocity of camera in world coordinates
        private Vector3 position;
        private Vector3 velocity;

        /// <summary>
        /// With the defaults the spring's natural frequency is sqrt(25000 / 50), about 22.4 rad/s,
        /// and the damping ratio is 5000 / (2 * sqrt(25000 * 50)), about 2.2, so the camera settles
        /// without bouncing.
        /// </summary>
        private float stiffness = 25000.0f;
        private float damping = 5000.0f;
        private float mass = 50f;
        public bool need_reset = true;

        private SceneObject bindedNode;
        public bool BindDirectionWithWorld = false;

        public float BindDirectionWithWorldDuration;
        public bool CollisionTest = true;

        /// <summary>
        /// Binding the same node again does nothing; a new node is registered as a dependency and
        /// makes the next Update snap.
        /// </summary>
        public void BindSceneObject(SceneObject i_node)
        {
            if (bindedNode != i_node)
            {
                bindedNode = i_node;
                AddDependency(i_node);
                need_reset = true;
            }

        }

        public Vector3 ChasePosition
        {
            get { return chasePosition; }
            set { chasePosition = value; }
        }


        public Vector3 ChaseDirection
        {
            get { return chaseDirection; }
            set { chaseDirection = value; }
        }

        /// <summary>
        /// Gets or sets the direction that is "up" from the camera's point of view.
        /// </summary>
        public Vector3 Up
        {
            get { return up; }
            set { up = value; }
        }


        public Vector3 DesiredPositionOffset
        {
            get { return desiredPositionOffset; }
            set { desiredPositionOffset = value; }
        }

        /// <summary>
        /// Reading this or LookAt recomputes from the current chase values, replacing any
        /// collision-shortened desired position.
        /// </summary>
        public Vector3 DesiredPosition
        {
            get
            {
                UpdateWorldPositions();
                return desiredPosition;
            }
        }


        public Vector3 LookAtOffset
        {
            get { return lookAtOffset; }
            set { lookAtOffset = value; }
        }

        public Vector3 LookAt
        {
            get
            {
                UpdateWorldPositions();
                return lookAt;
            }
        }


        public float Stiffness
        {
            get { return stiffness; }
            set { stiffness = value; }
        }


        public float Damping
        {
            get { return damping; }
            set { damping = value; }
        }


        public float Mass
        {
            get { return mass; }
            set { mass = value; }
        }


        public Vector3 Position
        {
            get { return position; }
        }


        public Vector3 Velocity
        {
            get { return velocity; }
        }

        /// <summary>
        /// Only skins without an owner body are tested, so cars and other bodies never pull the
        /// camera in; only ownerless scenery does.
        /// </summary>
        private class CameraPredicate : CollisionSkinPredicate1
        {
            public override bool ConsiderSkin(CollisionSkin skin)
            {
                return skin.Owner == null;
            }
        };

        private CameraPredicate pred = new CameraPredicate();

        /// <summary>
        /// Calculates the world-absolute camera target and camera position based
        /// on the chasePosition and chaseDirection vectors and the desiredPositionOffset
        /// and lookAtOffset vectors.
        /// </summary>
        private void UpdateWorldPositions()
        {
            // Construct a matrix to transform from object space to worldspace
            Matrix transform = Matrix.Identity;
            // Right is Up crossed with the backward direction; with forward -Z and up +Y this
            // gives +X, and the default offset (0, 2, 2) lands 2 above and 2 behind the target.
            transform.Forward = ChaseDirection;
            transform.Up = Up;
            transform.Right = Vector3.Cross(Up, -ChaseDirection);

            // Calculate desired camera properties in world space
            desiredPosition = ChasePosition + 
                Vector3.TransformNormal(DesiredPositionOffset, transform);
            lookAt = ChasePosition + 
                Vector3.TransformNormal(LookAtOffset, transform);
        }

        /// <summary>
        /// Updates the camera's View and Projection matrices.
        /// </summary>
        private void UpdateMatrices()
        {
            // The view uses the sprung position, not the desired one, so the camera lags behind
            // target movement.
            SetLookAt(Position, LookAt, Up);
        }

        /// <summary>
        /// Snaps to the desired position with zero velocity so no spring motion carries over from
        /// the old target.
        /// </summary>
        public void ResetTarget()
        {
            UpdateWorldPositions();
            velocity = Vector3.Zero;
            // Set the camera at the desired position.
            position = desiredPosition;
            // Set up the remaining properties of the camera.
            UpdateMatrices();
        }

        private void CheckCollisions()
        {
            float frac;
            CollisionSkin skin;
            Vector3 pos, norm;

            // The ray runs from the look-at point toward the desired position but stops at 90% of
            // the way, so a hit moves the desired position onto the blocking surface between
            // camera and target.
            Segment sg = new Segment(lookAt,( desiredPosition - lookAt) * 0.9f);

           bool hit = sceneContext.physicsContext.Handle.CollisionSystem.SegmentIntersect(out frac, out skin,
                out pos, out norm, sg, pred);

           if (hit)
           {
               desiredPosition = pos;
           }
        }

        /// <summary>
        /// Rotates and moves the camera based on the motion of the object being chased
        /// </summary>
        public override void Update(float i_elapsedTime)
        {

            base.Update(i_elapsedTime);

            // get the latest value from the binded object.
            chasePosition = bindedNode.Transform.Position;

            // bindedNode must already be set, or the read above throws.
            if (BindDirectionWithWorld)
            {
                // actually lerp between the tank direction and the world direction
                Vector3 dest = new Vector3(bindedNode.Transform.Forward.X, 0, bindedNode.Transform.Forward.Z);
                // A forward pointing straight up or down flattens to zero, so the unflattened
                // forward is used instead.
                if (dest == Vector3.Zero)
                    dest = bindedNode.Transform.Forward;
                
                // Blends from the real forward to its horizontal projection over one second in
                // this mode: after 0.5 s it is halfway, and from 1 s on it is fully flat; the
                // blend is not renormalised.
                chaseDirection = Vector3.Lerp(bindedNode.Transform.Forward, dest, Math.Min(BindDirectionWithWorldDuration / 1.0f, 1));
                // Grows without bound while the mode stays on, but the Min above caps the blend at
                // 1; switching the mode off resets it so the blend restarts.
                BindDirectionWithWorldDuration += i_elapsedTime;
            }
            else
            {
                chaseDirection = bindedNode.Transform.Forward;
                BindDirectionWithWorldDuration = 0;
            }

            Up = Vector3.Up; // do not tilt camera
            // A long frame is integrated as at most 0.1 s, so a 0.5 s hitch moves the spring only
            // as far as a 0.1 s step.
            float elapsed = Math.Min(i_elapsedTime, 0.1f);
            
            // Returns before the spring runs, so this frame shows the snapped view.
            if (need_reset)
            {
                ResetTarget();
                need_reset = false;
                return;
            }
            

            UpdateWorldPositions();


            // check if we will clip on something
            if (CollisionTest)
                CheckCollisions();

            // Spring
            Vector3 stretch = position - desiredPosition;
            // Velocity is updated before position; for a 1-unit stretch at rest with the defaults,
            // accel is -500, so a 0.016 s step gives velocity -8 and moves the camera 0.128 back
            // toward the desired point.
            Vector3 force = -stiffness * stretch - damping * velocity;
            Vector3 accel = force / mass;
            velocity += accel * elapsed;
            position += velocity * elapsed;

            // Make sure camera stays near chase object
            Vector3 offset = position - chasePosition;
            // A leash of 1.1 times the offset length; the default (0, 2, 2) is about 2.83 long, so
            // the camera never ends a frame more than about 3.11 from the target.
            float distance = 1.1f * desiredPositionOffset.Length();
            if (offset.Length() > distance)
            {
                position = chasePosition + Vector3.Normalize(offset) * distance;
            }

            UpdateMatrices();


        }
    }
}
