/*
 * Tests two capsules for contact by measuring the closest distance between their axis segments at
 * both the old and the new world pose, and reports at most one contact to the collision functor. A
 * contact is reported when either pose brings the axes closer than the sum of radii plus
 * tolerance, but its position, normal and depth are taken from the old pose only. Contact offsets
 * are given relative to each owner's old position.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using JigLibX.Math;
using JigLibX.Geometry;

namespace JigLibX.Collision
{
    /// <summary>
    /// Detect function for capsule capsule.
    /// </summary>
    public class CollDetectCapsuleCapsule : DetectFunctor
    {
        /// <summary>
        /// Used only when the closest points of the two axes coincide, to pick an arbitrary
        /// horizontal contact normal.
        /// </summary>
        Random random = new Random();

        /// <summary>
        /// Default constructor
        /// </summary>
        public CollDetectCapsuleCapsule()
            : base("CapsuleCapsule", (int)PrimitiveType.Capsule, (int)PrimitiveType.Capsule)
        {
        }

        // IDetectFunctor interface
        ///<summary>
        /// Main collision detection method for the capsules.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="collTolerance"></param>
        /// <param name="collisionFunctor"></param>
        public override unsafe void CollDetect(CollDetectInfo info, float collTolerance,
            CollisionFunctor collisionFunctor)
        {
            // A skin with no owner uses the world origin, so its contact offset is the world
            // contact point itself.
            Vector3 pos0 = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1 = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Capsule capsule0 = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Capsule;
            Capsule capsule0W = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Capsule;

            // Each capsule's axis starts at Position and runs Length along its local Backward
            // direction.
            Segment segment0 = new Segment(capsule0.Position, capsule0.Length * capsule0.Orientation.Backward);
            Segment segment0W = new Segment(capsule0W.Position, capsule0W.Length * capsule0W.Orientation.Backward);

            Capsule capsule1 = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Capsule;
            Capsule capsule1W = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Capsule;

            Segment segment1 = new Segment(capsule1.Position, capsule1.Length * capsule1.Orientation.Backward);
            Segment segment1W = new Segment(capsule1W.Position, capsule1W.Length * capsule1W.Orientation.Backward);

            float radSum = capsule0W.Radius + capsule1W.Radius;

            float s, t, sW, tW;
            float distSq = Distance.SegmentSegmentDistanceSq(out s, out t, segment0, segment1);
            float distSqW = Distance.SegmentSegmentDistanceSq(out sW, out tW, segment0W, segment1W);

            // Squared values avoid a square root; for example radii 0.5 and 0.3 with tolerance 0.1
            // give a threshold of 0.81, so a contact is reported once either squared distance
            // falls below 0.81, that is, closer than 0.9.
            if (System.Math.Min(distSq, distSqW) < (radSum + collTolerance) * (radSum + collTolerance))
            {
                Vector3 point0 = segment0.GetPoint(s);
                Vector3 point1 = segment1.GetPoint(t);

                Vector3 delta = point0 - point1;
                // Uses the old-pose distance even when only the new pose triggered the test, so
                // penetration can be negative, meaning a gap: radSum 0.8 and distance 0.85 give
                // -0.05.
                float distance = (float)System.Math.Sqrt(distSq);

                float penetration = radSum - distance;

                
                // delta points from capsule1 toward capsule0 and becomes the normal; when the
                // closest points nearly coincide it has no direction, so Backward is rotated about
                // Up by a random whole number of degrees.
                if (distance > 1e-06f)
                    delta /= distance;
                else
                    delta = Vector3.Transform(Vector3.Backward, Matrix.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians((float)random.Next(360))));

                // Places the contact in the middle of the overlap, measured out from capsule1's
                // axis point; radius 0.3 with penetration 0.2 puts it 0.2 along delta.
                Vector3 point = point1 + (capsule1.Radius - 0.5f * penetration) * delta;

                // A single contact in stack memory, so nothing is allocated on the heap per call.
                SmallCollPointInfo* pCollInfo = stackalloc SmallCollPointInfo[1];
                pCollInfo[0] = new SmallCollPointInfo(point - pos0, point - pos1, penetration);

                collisionFunctor.CollisionNotify(ref info, ref delta, pCollInfo, 1);
            }
        }
    }
}
