/*
 * Joins two bodies along a hinge: two points on the hinge axis, halfWidth either side of the
 * hinge position (given relative to body 0's centre of mass, in world axes, at the moment
 * Initialise is called), are each held together on both bodies, which leaves only the turn about
 * the axis free. The angle limits, sideways slack and damping are accepted but not enforced.
 */
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Physics
{
    public class HingeJoint : Joint
    {
        private PointJoint[] points = new PointJoint[0];

        public HingeJoint(PhysicsSystem system)
            : base(system)
        {
        }

        public void Initialise(Body body0, Body body1, Vector3 hingeAxis, Vector3 hingePosRel0,
            float hingeHalfWidth, float hingeFwdAngle, float hingeBckAngle, float sidewaysSlack, float damping)
        {
            JiggleMath.NormalizeSafe(ref hingeAxis);
            Vector3 centre = body0.Position + hingePosRel0;
            points = new PointJoint[]
            {
                new PointJoint(system, body0, body1, centre + hingeHalfWidth * hingeAxis),
                new PointJoint(system, body0, body1, centre - hingeHalfWidth * hingeAxis)
            };
        }

        public void EnableHinge()
        {
            for (int i = 0; i < points.Length; i++)
                points[i].EnableConstraint();
        }

        public override void UpdateController(float dt)
        {
        }

        /// <summary>
        /// Holds one world point fixed on both bodies.
        /// </summary>
        private class PointJoint : Constraint
        {
            private const float ErrorCorrection = 0.2f;

            private Body body0, body1;
            private Vector3 local0, local1;
            private Vector3 r0, r1, targetVelocity;
            private Matrix inverseResponse;

            public PointJoint(PhysicsSystem system, Body body0, Body body1, Vector3 worldPoint)
                : base(system)
            {
                this.body0 = body0;
                this.body1 = body1;
                local0 = Vector3.TransformNormal(worldPoint - body0.Position, Matrix.Transpose(body0.Transform.Orientation));
                local1 = Vector3.TransformNormal(worldPoint - body1.Position, Matrix.Transpose(body1.Transform.Orientation));
            }

            internal override void PreApply(float dt)
            {
                r0 = Vector3.TransformNormal(local0, body0.Transform.Orientation);
                r1 = Vector3.TransformNormal(local1, body1.Transform.Orientation);
                targetVelocity = -((body0.Position + r0) - (body1.Position + r1)) * (ErrorCorrection / dt);
                Matrix k0 = ConstraintWorldPoint.PointResponse(body0, r0);
                Matrix k1 = ConstraintWorldPoint.PointResponse(body1, r1);
                Matrix k = Matrix.Identity;
                k.Right = k0.Right + k1.Right;
                k.Up = k0.Up + k1.Up;
                k.Backward = k0.Backward + k1.Backward;
                inverseResponse = Matrix.Invert(k);
            }

            internal override void Apply(float dt)
            {
                if (!body0.IsBodyEnabled || !body1.IsBodyEnabled || body0.InvMass + body1.InvMass == 0)
                    return;
                Vector3 dv = targetVelocity - (body0.GetVelocity(r0) - body1.GetVelocity(r1));
                Vector3 impulse = Vector3.TransformNormal(dv, inverseResponse);
                body0.ApplyWorldImpulse(impulse, r0);
                body1.ApplyWorldImpulse(-impulse, r1);
            }
        }
    }
}
