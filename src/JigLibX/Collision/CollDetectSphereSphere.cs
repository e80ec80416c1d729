/*
 * Detects contact between two spheres. It uses the distance between their centres at both their
 * old and new positions. Contact is reported if either distance falls within the summed new radii
 * plus the tolerance. The normal, depth and contact point are then built from the old positions
 * and passed to the collision functor as a single point.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Collision
{
    public class CollDetectSphereSphere : DetectFunctor
    {
        #region Fields
        private Random random = new Random();
        #endregion

        #region Initialization
        public CollDetectSphereSphere() 
            : base("SphereSphere", (int)JigLibX.Geometry.PrimitiveType.Sphere, (int)JigLibX.Geometry.PrimitiveType.Sphere)
        {
        }
        #endregion

        #region CollDetect method
        public override unsafe void CollDetect(CollDetectInfo info, float collTolerance,
            CollisionFunctor collisionFunctor)
        {
            // Get the skins oldPos
            Vector3 oldPos0 = (info.Skin0.Owner != null)
                ? info.Skin0.Owner.OldPosition
                : Vector3.Zero;
            Vector3 oldPos1 = (info.Skin1.Owner != null)
                ? info.Skin1.Owner.OldPosition
                : Vector3.Zero;

            // Get the old and new spheres of skin 0
            JigLibX.Geometry.Sphere s0p0 = (JigLibX.Geometry.Sphere)
                info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0);
            JigLibX.Geometry.Sphere s0p1 = (JigLibX.Geometry.Sphere)
                info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0);

            // Get the old and new spheres of skin 1
            JigLibX.Geometry.Sphere s1p0 = (JigLibX.Geometry.Sphere)
                info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1);
            JigLibX.Geometry.Sphere s1p1 = (JigLibX.Geometry.Sphere)
                info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1);
            Vector3 normal = s0p0.Position - s1p0.Position;
            Vector3 normal2 = s0p1.Position - s1p1.Position;
            // The minimum allowed separation. This prevents divide by zero errors.
            float _minSep = 1e-6f;

            float mag2_0 = normal.LengthSquared();
            float mag2_1 = normal2.LengthSquared();

            float radSum = s0p1.Radius + s1p1.Radius;

            // The squared distances are compared with the squared threshold, which avoids square
            // roots when there is no contact. For example, radii 1 and 1.5 with a tolerance of 0.1
            // need a squared distance below 6.76.
            if (System.Math.Min(mag2_0, mag2_1) < (radSum + collTolerance) * (radSum + collTolerance))
            {
                float magnitude0 = (float)System.Math.Sqrt(mag2_0);
                // The depth comes from the old distance and can be negative when the spheres are
                // only within the tolerance. For example, radius sum 2.5 and distance 2.55 give
                // -0.05.
                float depth = radSum - magnitude0;
                if (magnitude0 > _minSep)
                {
                    // The normal points from sphere 1 towards sphere 0.
                    normal /= magnitude0;
                }
                else
                {
                    // When the old centres coincide, a horizontal normal is chosen by rotating
                    // Backward about Up by a random whole number of degrees.
                    normal = Vector3.Transform(Vector3.Backward, Matrix.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(random.Next(360))));
                }

                // The contact point lies on the line from sphere 1's old centre, half the depth
                // inside its surface. For example, radius 1.5 and depth 0.4 place it 1.3 along the
                // normal.
                Vector3 pos = s1p0.Position + (s1p0.Radius - 0.5f * depth) * normal;

                // Contact positions are given relative to each body's old position.
                SmallCollPointInfo collInfo = new SmallCollPointInfo(pos - oldPos0, pos - oldPos1, depth);
                collisionFunctor.CollisionNotify(ref info, ref normal, &collInfo, 1);
            }
        }
        #endregion
    }
}
