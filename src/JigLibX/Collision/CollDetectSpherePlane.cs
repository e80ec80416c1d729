using System;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Math;

#if !WINDOWS
using JigLibX.Utils;
#endif

namespace JigLibX.Collision
{
    public class CollDetectSpherePlane : DetectFunctor
    {
        public CollDetectSpherePlane()
            : base("SpherePlane", (int)PrimitiveType.Sphere, (int)PrimitiveType.Plane)
        {
           
        }

        /// <summary>
        /// Performs a sphere-plane collision check
        /// </summary>
        /// <param name="info">The infomation about the potential collision</param>
        /// <param name="collTolerance">The minimum distance between two skins</param>
        /// <param name="collisionFunctor">The collision functor</param>
        public override void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            // primitives need to be in correct order
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == Type1)
            {
                CollisionSkin skin = info.Skin0;

                info.Skin0 = info.Skin1;
                info.Skin1 = skin;

                int indexPrim = info.IndexPrim0;

                info.IndexPrim0 = info.IndexPrim1;
                info.IndexPrim1 = indexPrim;
            }

            // cache
            Vector3 pos0 = (info.Skin0.Owner != null) ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1 = (info.Skin1.Owner != null) ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Sphere oldSphere = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Sphere;
            Sphere newSphere = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Sphere;

            Geometry.Plane oldPlane = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Geometry.Plane;
            Geometry.Plane newPlane = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Geometry.Plane;

            // move from world space into plane space
            Matrix planeTrafoInv = newPlane.InverseTransformMatrix;
            Matrix oldPlaneTrafoInv = oldPlane.InverseTransformMatrix;

            Vector3 oldSpherePos = Vector3.Transform(oldSphere.Position, oldPlaneTrafoInv);

            Vector3 newSpherePos = Vector3.Transform(newSphere.Position, planeTrafoInv);

            // get distance from plane
            float distOld = Distance.PointPlaneDistance(oldSpherePos, oldPlane);
            float dist = Distance.PointPlaneDistance(newSpherePos, newPlane);

            if (System.Math.Min(dist,distOld) > collTolerance + newSphere.Radius)
                return;

            float depth = oldSphere.Radius - distOld;

            // get position in local space
            Vector3 pos = oldSphere.Position - oldSphere.Radius * oldPlane.Normal;
            SmallCollPointInfo collPointInfo = new SmallCollPointInfo(pos - pos0, pos - pos1, depth);

            // contact
            unsafe
            {
                collisionFunctor.CollisionNotify(ref info, ref oldPlane.normal, &collPointInfo, 1);
            }
        }
    }
}
