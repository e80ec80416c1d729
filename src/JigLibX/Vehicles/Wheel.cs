/*
 * One wheel of a Car. Each step it casts a ray down the chassis' up axis from above its mounting
 * point (the wheel's centre when the suspension is fully compressed) to find the ground, and
 * pushes the chassis up with a spring-damper on the suspension's compression; past full
 * compression a much stiffer bump stop takes over. It also keeps the frame (forward, side) in
 * which the car works out the tyre's grip, the visible steering and rolling angles, and how much
 * the tyre slides.
 */
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace JigLibX.Vehicles
{
    public class Wheel
    {
        private const float BumpStiffness = 10.0f;

        internal Vector3 position;        // mounting point, relative to the centre of mass, body frame
        internal float radius;
        internal bool driven, steered, rear;

        /// <summary>
        /// Rolling angle, degrees; it decreases as the car rolls forward (rotation about +X).
        /// </summary>
        public float angle;
        /// <summary>
        /// Slip speed of the tyre over the ground (m/s) in the last step.
        /// </summary>
        public float skidding;

        private float steerAngle;
        private float displacement;
        private bool onFloor;
        private float spin;               // rad/s, kept while the wheel is in the air

        // Contact found in the current step.
        internal Vector3 contactPoint, applyPoint, forwardDir, sideDir, groundVelocity;
        internal Body groundBody;
        internal float load;              // suspension force, N

        internal Wheel(Vector3 position, float radius, bool driven, bool steered, bool rear)
        {
            this.position = position;
            this.radius = radius;
            this.driven = driven;
            this.steered = steered;
            this.rear = rear;
        }

        /// <summary>
        /// Steering angle in degrees, positive to the left (about +Y).
        /// </summary>
        public float SteerAngle
        {
            get { return steerAngle; }
            internal set { steerAngle = value; }
        }

        /// <summary>
        /// Compression of the suspension from full extension, 0 to the car's wheel travel.
        /// </summary>
        public float Displacement { get { return displacement; } }

        public bool OnFloor { get { return onFloor; } }

        internal void UpdateContact(Body body, CollisionSystem collisionSystem, CollisionSkinPredicate1 pred,
            float travel, float spring, float damping)
        {
            Transform t = body.Transform;
            Matrix orientation = t.Orientation;
            Vector3 up = orientation.Up;
            Vector3 mount = t.Position + Vector3.TransformNormal(position, orientation);
            float rayLength = travel + 2 * radius;
            Segment seg = new Segment(mount + radius * up, -rayLength * up);

            float frac = 0;
            CollisionSkin skin = null;
            Vector3 pos = Vector3.Zero, normal = Vector3.Zero;
            onFloor = collisionSystem != null &&
                      collisionSystem.SegmentIntersect(out frac, out skin, out pos, out normal, seg, pred) &&
                      Vector3.Dot(normal, up) > 0;
            if (!onFloor)
            {
                displacement = 0;
                load = 0;
                skidding = 0;
                return;
            }

            float compression = rayLength * (1 - frac);
            displacement = MathHelper.Clamp(compression, 0, travel);
            float bump = System.Math.Max(compression - travel, 0);

            groundBody = skin.Owner;
            groundVelocity = groundBody != null ? groundBody.GetVelocity(pos - groundBody.Position) : Vector3.Zero;
            float upSpeed = Vector3.Dot(body.GetVelocity(mount - t.Position) - groundVelocity, up);
            float bumpDamping = bump > 0 ? damping * (float)System.Math.Sqrt(BumpStiffness) : damping;
            load = System.Math.Max(spring * displacement + BumpStiffness * spring * bump - bumpDamping * upSpeed, 0);
            body.AddWorldForce(load * up, mount);
            if (groundBody != null)
                groundBody.AddWorldForce(-load * up, pos);

            // Tyre frame: the wheel's heading (turned by the steering), laid on the ground.
            float steer = MathHelper.ToRadians(steerAngle);
            Vector3 heading = Vector3.TransformNormal(
                new Vector3(-(float)System.Math.Sin(steer), 0, -(float)System.Math.Cos(steer)), orientation);
            forwardDir = heading - Vector3.Dot(heading, normal) * normal;
            JiggleMath.NormalizeSafe(ref forwardDir);
            sideDir = Vector3.Cross(forwardDir, normal);
            JiggleMath.NormalizeSafe(ref sideDir);
            contactPoint = pos;
            // Grip acts at the height of the centre of mass, so cornering does not roll the car over.
            applyPoint = pos + Vector3.Dot(t.Position - pos, up) * up;
        }

        internal void UpdateRolling(Body body, float dt)
        {
            if (onFloor)
            {
                Vector3 v = body.GetVelocity(contactPoint - body.Position) - groundVelocity;
                spin = Vector3.Dot(v, forwardDir) / radius;
            }
            angle -= JiggleMath.ToDegrees(spin * dt);
            angle %= 360.0f;
        }
    }
}
