/*
 * Tests a sphere against a heightmap terrain and reports at most one contact to the collision
 * functor. The new sphere position and new heightmap decide whether they touch, while the old
 * sphere and old heightmap give the reported depth and contact point. Contact offsets are given
 * relative to each body's old position.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;

namespace JigLibX.Collision
{
    public class CollDetectSphereHeightmap : DetectFunctor
    {
        public CollDetectSphereHeightmap()
            : base("SphereHeightmap", (int)PrimitiveType.Sphere, (int)PrimitiveType.Heightmap)
        {
        }


        public unsafe override void CollDetect(CollDetectInfo infoOrig, float collTolerance, CollisionFunctor collisionFunctor)
        {
            CollDetectInfo info = infoOrig; // Modifiable local struct

            // Make sure the Skin0 is the one with the primitive of Type0 (i.e. the sphere)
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
            Vector3 posBody0 = (info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero);
            // A skin without an owner body is treated as sitting at the origin, so its contact
            // offset stays in world coordinates.
            Vector3 posBody1 = (info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero);

            Sphere sphereOld = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Sphere;
            Sphere sphereNew = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Sphere;

            Heightmap heightmapOld = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Heightmap;
            Heightmap heightmapNew = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Heightmap;

            float distance;
            Vector3 normal;
            
            // distance is the value the heightmap reports for the sphere centre, compared against
            // radius plus tolerance so near misses also count.
            heightmapNew.GetHeightAndNormal(out distance, out normal, sphereNew.Position);
            if (distance < collTolerance + sphereNew.Radius)
            {
                float actualHeight = heightmapOld.GetHeight(sphereOld.Position);
                // Depth is positive when the old centre is less than one radius above the surface;
                // e.g. radius 0.5 and height 0.3 give depth 0.2, while a result below zero is a
                // gap inside the tolerance.
                float actualDepth = sphereOld.Radius - actualHeight;
                // The contact lies one radius from the old centre, against the new surface normal.
                Vector3 contactPoint = sphereOld.Position - sphereOld.Radius * normal;

                // Do the actual collision callback
                SmallCollPointInfo stackPointInfo = new SmallCollPointInfo(
                    contactPoint - posBody0,
                    contactPoint - posBody1,
                    actualDepth);

                // Passing the address of a local point is why the method is unsafe; the functor
                // receives exactly one point.
                collisionFunctor.CollisionNotify(ref info, ref normal, &stackPointInfo, 1);
            }
        }
    }
}
