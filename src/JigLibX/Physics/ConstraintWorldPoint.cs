/*
 * Pins a point of a body (given in the body's frame, relative to its centre of mass) to a fixed
 * world position. Each solver pass applies the impulse at that point that brings its velocity to
 * the one closing a part of the current drift, so small errors are pulled back over a few steps.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Physics
{
    public class ConstraintWorldPoint : Constraint
    {
        /// <summary>
        /// Fraction of the position error corrected per step.
        /// </summary>
        private const float ErrorCorrection = 0.2f;

        private Body body;
        private Vector3 pointOnBody;
        private Vector3 worldPosition;
        private Vector3 r, targetVelocity;
        private Matrix inverseResponse;

        public ConstraintWorldPoint(PhysicsSystem system, Body body, Vector3 pointOnBody, Vector3 worldPosition)
            : base(system)
        {
            this.body = body;
            this.pointOnBody = pointOnBody;
            this.worldPosition = worldPosition;
        }

        internal override void PreApply(float dt)
        {
            r = Vector3.TransformNormal(pointOnBody, body.Transform.Orientation);
            targetVelocity = -(body.Position + r - worldPosition) * (ErrorCorrection / dt);
            inverseResponse = Matrix.Invert(PointResponse(body, r));
        }

        internal override void Apply(float dt)
        {
            if (!body.IsBodyEnabled || body.InvMass == 0)
                return;
            Vector3 dv = targetVelocity - body.GetVelocity(r);
            body.ApplyWorldImpulse(Vector3.TransformNormal(dv, inverseResponse), r);
        }

        /// <summary>
        /// Matrix whose row i is the velocity change at offset r caused by a unit impulse along
        /// world axis i, so that velocity change = impulse * matrix.
        /// </summary>
        internal static Matrix PointResponse(Body body, Vector3 r)
        {
            Matrix m = Matrix.Identity;
            m.Right = Response(body, r, Vector3.UnitX);
            m.Up = Response(body, r, Vector3.UnitY);
            m.Backward = Response(body, r, Vector3.UnitZ);
            return m;
        }

        private static Vector3 Response(Body body, Vector3 r, Vector3 impulse)
        {
            return body.InvMass * impulse +
                   Vector3.Cross(Vector3.TransformNormal(Vector3.Cross(r, impulse), body.WorldInvInertia), r);
        }
    }
}
