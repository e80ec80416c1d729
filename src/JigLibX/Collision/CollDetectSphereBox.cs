/*
 * Tests a sphere against a box using the point of the box nearest to the sphere's centre. When
 * the centre is inside the box, the sphere is pushed out through the nearest face.
 */
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Math;

namespace JigLibX.Collision
{
    /// <summary>
    /// The sphere-and-box pair can arrive in either order; the swap at the top makes Skin0 the
    /// sphere and Skin1 the box. The normal then points from the box toward the sphere, and a gap
    /// within the tolerance still gives a contact, with negative depth.
    /// </summary>
    public class CollDetectSphereBox : DetectFunctor
    {
        public CollDetectSphereBox()
            : base("SphereBox", (int)PrimitiveType.Sphere, (int)PrimitiveType.Box)
        {
        }

        public override unsafe void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == Type1)
            {
                CollisionSkin skin = info.Skin0; info.Skin0 = info.Skin1; info.Skin1 = skin;
                int index = info.IndexPrim0; info.IndexPrim0 = info.IndexPrim1; info.IndexPrim1 = index;
            }

            // An owner-less skin yields a zero position, so its contact offset is the world point
            // itself.
            Vector3 pos0 = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1 = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Sphere sphere = (Sphere)info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0);
            Box box = (Box)info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1);
            Vector3 centre = sphere.Position;
            Vector3 sides = box.SideLengths;
            Vector3 rel = centre - box.Position;

            // Nearest point of the box, from the centre's coordinates along the box axes.
            Vector3 closest = box.Position;
            // Coordinates run from box.Position along each axis, from 0 to the side length.
            // bestFace ends as the smallest distance to any face plane, and faceNormal as that
            // face's outward normal. For example, x = 0.3 on a side of 2 gives 0.3 and -axis.
            bool inside = true;
            float bestFace = float.MaxValue;
            Vector3 faceNormal = Vector3.Zero;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = box.GetAxis(i);
                float len = i == 0 ? sides.X : (i == 1 ? sides.Y : sides.Z);
                float c = Vector3.Dot(rel, axis);
                if (c < 0 || c > len) inside = false;
                closest += MathHelper.Clamp(c, 0, len) * axis;
                if (c < bestFace) { bestFace = c; faceNormal = -axis; }
                if (len - c < bestFace) { bestFace = len - c; faceNormal = axis; }
            }

            Vector3 normal, pt;
            float depth;
            if (!inside)
            {
                Vector3 d = centre - closest;
                float dist = d.Length();
                if (dist > sphere.Radius + collTolerance)
                    return;
                // A centre lying on the surface gives no direction, so the nearest face's normal
                // stands in.
                normal = dist > JiggleMath.Epsilon ? d / dist : faceNormal;
                depth = sphere.Radius - dist;
                pt = closest;
            }
            else
            {
                normal = faceNormal;
                // The sphere must travel bestFace to reach the face and then its radius to clear
                // it, and pt lies on that face.
                depth = sphere.Radius + bestFace;
                pt = centre + bestFace * faceNormal;
            }

            SmallCollPointInfo collInfo = new SmallCollPointInfo(pt - pos0, pt - pos1, depth);
            collisionFunctor.CollisionNotify(ref info, ref normal, &collInfo, 1);
        }
    }
}
