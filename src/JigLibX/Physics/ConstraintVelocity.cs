/*
 * Holds a body's linear velocity, angular velocity or both at the given values, read in world
 * axes or in the body's own axes. A null value leaves that velocity free. The values are imposed
 * in every solver pass, so the body moves as driven whatever pushes on it.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Physics
{
    public class ConstraintVelocity : Constraint
    {
        public enum ReferenceFrame
        {
            World,
            Body
        }

        private Body body;
        private ReferenceFrame frame;
        private Vector3? velocity, angularVelocity;
        private Vector3 worldVelocity, worldAngularVelocity;

        public ConstraintVelocity(PhysicsSystem system, Body body, ReferenceFrame frame, Vector3? vel, Vector3? angVel)
            : base(system)
        {
            this.body = body;
            this.frame = frame;
            this.velocity = vel;
            this.angularVelocity = angVel;
        }

        internal override void PreApply(float dt)
        {
            Matrix orientation = frame == ReferenceFrame.Body ? body.Transform.Orientation : Matrix.Identity;
            if (velocity.HasValue)
                worldVelocity = Vector3.TransformNormal(velocity.Value, orientation);
            if (angularVelocity.HasValue)
                worldAngularVelocity = Vector3.TransformNormal(angularVelocity.Value, orientation);
            if (body.IsBodyEnabled)
                body.SetActive();
        }

        internal override void Apply(float dt)
        {
            if (!body.IsBodyEnabled || body.Immovable)
                return;
            body.SetVelocities(velocity.HasValue ? worldVelocity : body.Velocity,
                angularVelocity.HasValue ? worldAngularVelocity : body.AngularVelocity);
        }
    }
}
