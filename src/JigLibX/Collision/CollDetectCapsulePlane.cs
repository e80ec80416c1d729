/*
 * Tests a capsule against a plane by checking its two end spheres, at the capsule position and at
 * GetEnd, separately. Each end that comes within radius plus tolerance of the plane in either the
 * old or the new pose adds a contact built from the old pose. All contacts go to the collision
 * functor in a single call with the old plane normal. The contact buffer is a pooled array, pinned
 * while in use and handed back afterwards.
 */
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using Plane = JigLibX.Geometry.Plane;

namespace JigLibX.Collision
{
    public class CollDetectCapsulePlane : DetectFunctor
    {
        public CollDetectCapsulePlane()
            : base("CapsulePlane", (int)PrimitiveType.Capsule, (int)PrimitiveType.Plane)
        {
        }

        public override unsafe void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            // Make sure the Skin0 is the one with the primitive of Type0 (i.e. the capsule)
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == this.Type1)
            {
                CollisionSkin tempSkin = info.Skin0;
                info.Skin0 = info.Skin1;
                info.Skin1 = tempSkin;
                int tempIndex = info.IndexPrim0;
                info.IndexPrim0 = info.IndexPrim1;
                info.IndexPrim1 = tempIndex;
            }

            // Get out all positions, all are in world coordinates
            Vector3 posBody0 = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 posBody1 = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Capsule capsuleOld = (Capsule)info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0);
            Capsule capsuleNew = (Capsule)info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0);

            Plane planeOld = (Plane)info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1);
            Plane planeNew = (Plane)info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1);
            
            // The capsule/sphere are given in world coords, so we need to transform them
            // into the plane corods system
            Matrix newTempToPlaneTransform = planeNew.InverseTransformMatrix;
            Matrix oldTempToPlaneTransform = planeOld.InverseTransformMatrix;

            // Shared buffer from DetectFunctor, pinned by fixed so raw pointers into it stay
            // valid; it is returned through FreeStackAlloc after the block.
            SmallCollPointInfo[] pointInfoArray = DetectFunctor.SCPIStackAlloc();
            fixed (SmallCollPointInfo* pointInfoStack = pointInfoArray)
            {
                // Counts contacts written into the buffer, at most two, one per capsule end.
                int numContacts = 0;

                // In object coords, old and new are different so we need to transform both sphere positions
                Vector3 collPosOld = Vector3.Transform(capsuleOld.Position, oldTempToPlaneTransform);
                Vector3 collPosNew = Vector3.Transform(capsuleNew.Position, newTempToPlaneTransform);

                // Calculate the distance from the new/old position from the collision plane
                float newCrossing = Distance.PointPlaneDistance(collPosNew, planeNew);
                float oldCrossing = Distance.PointPlaneDistance(collPosOld, planeOld);

                // The smaller of the old and new distances catches an end near the plane in either
                // pose; e.g. radius 0.5, tolerance 0.05, old 0.3 and new 0.6 give 0.3 < 0.55, so a
                // contact is added.
                if (MathHelper.Min(oldCrossing, newCrossing) < collTolerance + capsuleNew.Radius)
                {
                    // Calculate proper collision depth
                    float actualDepth = capsuleOld.Radius - oldCrossing;
                    // The contact sits one radius from the start centre, opposite to the old plane
                    // normal.
                    Vector3 contactPointPosNoSlop = capsuleOld.Position - capsuleOld.Radius * planeOld.Normal;

                    // Do the actual collision callback
                    pointInfoStack[numContacts++] = new SmallCollPointInfo(
                        contactPointPosNoSlop - posBody0,
                        contactPointPosNoSlop - posBody1,
                        actualDepth);
                }

                // Same test for the sphere at the other end of the capsule.
                Vector3 endPointOldPlane = Vector3.Transform(capsuleOld.GetEnd(), oldTempToPlaneTransform);
                Vector3 endPointNewPlane = Vector3.Transform(capsuleNew.GetEnd(), newTempToPlaneTransform);

                float newCrossing2 = Distance.PointPlaneDistance(endPointNewPlane, planeNew);
                float oldCrossing2 = Distance.PointPlaneDistance(endPointOldPlane, planeOld);

                if (System.Math.Min(oldCrossing2, newCrossing2) < collTolerance + capsuleNew.Radius)
                {
                    // Calculate proper collision depth
                    float actualDepth = capsuleOld.Radius - oldCrossing2;
                    Vector3 contactPointPosNoSlop = capsuleOld.GetEnd() - capsuleOld.Radius * planeOld.Normal;
                    
                    // Do the actual collision callback
                    pointInfoStack[numContacts++] =new SmallCollPointInfo(
                        contactPointPosNoSlop - posBody0,
                        contactPointPosNoSlop - posBody1,
                        actualDepth);
                }

                // Do the collision notify
                if (numContacts > 0)
                {
                    // Called only when at least one end touched, sending both end contacts
                    // together.
                    collisionFunctor.CollisionNotify(ref info, ref planeOld.normal, pointInfoStack, numContacts);
                }
            }
            // Runs after the fixed block has ended, when the buffer is no longer pinned.
            DetectFunctor.FreeStackAlloc(pointInfoArray);
        }
    }
}
