/*
 * Detects contact between a sphere and a capsule. It orders the pair so the sphere comes first and
 * measures the squared distance from the sphere centre to the capsule's axis segment at both the
 * old and new positions. If either distance is within the radius sum plus the tolerance, it
 * reports one contact point with its depth and normal to the collision functor.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Math;

namespace JigLibX.Collision
{
    public class CollDetectSphereCapsule : DetectFunctor
    {
        /// <summary>
        /// Used only to pick an arbitrary horizontal normal when the sphere centre lies on the
        /// capsule's axis.
        /// </summary>
        System.Random random = new System.Random();

        public CollDetectSphereCapsule()
            : base("SphereCapsule", (int)PrimitiveType.Sphere, (int)PrimitiveType.Capsule)
        {
        }

        public override unsafe void CollDetect(CollDetectInfo infoOrig, float collTolerance, CollisionFunctor collisionFunctor)
        {
            CollDetectInfo info = infoOrig;
            // When the capsule is passed first, the skins and primitive indices are swapped so
            // that index 0 is always the sphere.
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == this.Type1)
            {
                // 'Type1' is 'Capsule'
                // Since 'Sphere' == 'Type0', we want 'Sphere' to be registered first

                CollisionSkin temp = info.Skin0;
                info.Skin0 = info.Skin1;
                info.Skin1 = temp;

                int itemp = info.IndexPrim0;
                info.IndexPrim0 = info.IndexPrim1;
                info.IndexPrim1 = itemp;
            }

            Vector3 sphereOldPos, sphereNewPos;
            Vector3 capsuleOldPos, capsuleNewPos;

            // Contact positions are reported relative to each owner's old position, with the
            // origin used for a skin that has no owner.
            if (info.Skin0.Owner != null)
                sphereOldPos = info.Skin0.Owner.OldPosition;
            else
                sphereOldPos = Vector3.Zero;

            if (info.Skin1.Owner != null)
                capsuleOldPos = info.Skin1.Owner.OldPosition;
            else
                capsuleOldPos = Vector3.Zero;

            Sphere sphere = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Sphere;
            Sphere sphereNew = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Sphere;

            Capsule capsule = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Capsule;
            Capsule capsuleNew = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Capsule;

            // The axis runs from the capsule position for Length along the orientation's Backward
            // direction.
            Segment segment = new Segment(capsule.Position,
                capsule.Length * capsule.Orientation.Backward);

            Segment segmentNew = new Segment(capsuleNew.Position,
                capsuleNew.Length * capsuleNew.Orientation.Backward);

            float radSum = capsuleNew.Radius + sphereNew.Radius;

            float t0, t2;
            float d0 = Distance.PointSegmentDistanceSq(out t0,
                sphere.Position, segment);
            float d2 = Distance.PointSegmentDistanceSq(out t2,
                sphereNew.Position, segmentNew);

            // Squared values are compared to avoid a square root: with radSum 1.5 and tolerance
            // 0.05, pairs whose distances exceed 2.4025 at both times are rejected.
            if (System.Math.Min(d0, d2) >= (radSum + collTolerance) * (radSum + collTolerance)) return;

            // The contact point, depth and normal all come from the old positions, while radSum
            // uses the new radii.
            Vector3 collPoint = segment.GetPoint(t0);

            Vector3 diff = sphere.Position - collPoint;

            float len = (float)System.Math.Sqrt(d0);
            // With radii 1 and 0.5 and a distance of 1.2, depth is 0.3; within the tolerance band,
            // depth is negative.
            float depth = radSum - len;

            // diff becomes the unit normal from the axis towards the sphere centre. If the centre
            // is on the axis, a random direction in the horizontal plane is used instead.
            if (len > 1e-6f)
                diff /= len;
            else
                diff = Vector3.Transform(Vector3.Backward,
                    Matrix.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(random.Next(360))));

            // The point is placed half the depth inside the capsule surface, midway through the
            // overlap: with capsule radius 1 and depth 0.3, it lies 0.85 from the axis.
            Vector3 pos = collPoint + (capsule.Radius - 0.5f * depth) * diff;

            SmallCollPointInfo collInfo = new SmallCollPointInfo(pos - sphereOldPos,
                pos - capsuleOldPos, depth);
            // Reports one point, with diff as the normal pointing from the capsule towards the
            // sphere.
            collisionFunctor.CollisionNotify(ref info, ref diff, &collInfo, 1);
        }
    }
}
