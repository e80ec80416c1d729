/*
 * Tests a box against heightmap terrain by sampling the box's eight corners. A corner counts when
 * the terrain query at the new pose gives a height below the tolerance; its contact then uses the
 * old-pose corner, with the old-pose height, negated, as the depth. Terrain normals at all counted
 * corners are summed and normalised into one normal shared by every contact. Contacts are gathered
 * in a pooled array that stays pinned while the functor is notified and is handed back to the pool
 * afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Math;
using JigLibX.Geometry;

namespace JigLibX.Collision
{
    /// <summary>
    /// Detect function for box heightmap.
    /// </summary>
    public class CollDetectBoxHeightmap : DetectFunctor
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CollDetectBoxHeightmap()
            : base("BoxHeighmap", (int)PrimitiveType.Box, (int)PrimitiveType.Heightmap)
        {
        }

        // IDetectFunctor interface
        ///<summary>
        /// Main collision detection method for the box and the heightmap.
        /// </summary>
        /// <param name="infoOrig"></param>
        /// <param name="collTolerance"></param>
        /// <param name="collisionFunctor"></param>
        public override unsafe void CollDetect(CollDetectInfo infoOrig, float collTolerance,
            CollisionFunctor collisionFunctor)
        {
            // Works on a local copy, so the swap below only reorders this pair so that the box is
            // always Skin0 and the heightmap Skin1, whichever order they arrived in.
            CollDetectInfo info = infoOrig;

            //need to make sure the box is skin0
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == Type1)
            {
                CollisionSkin tSkin = info.Skin0; info.Skin0 = info.Skin1; info.Skin1 = tSkin;
                int tInt = info.IndexPrim0; info.IndexPrim0 = info.IndexPrim1; info.IndexPrim1 = tInt;
            }

            Vector3 pos0 = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1 = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Box box = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Box;
            Box boxW = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Box;

            Heightmap pHeightmap = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Heightmap;
            Heightmap pHeightmapW = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Heightmap;

            Vector3[] pts;
            box.GetCornerPoints(out pts);

            Vector3[] wbPts;
            boxW.GetCornerPoints(out wbPts);

            SmallCollPointInfo[] allcollInfo = DetectFunctor.SCPIStackAlloc();

            fixed (SmallCollPointInfo* collPts = allcollInfo)
            {
                int numCollPts = 0;
                Vector3 planeNormal = Vector3.Zero;

                // Old and new corner arrays are indexed alike, so corner i of the new pose is
                // matched to corner i of the old pose.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 wPt = wbPts[i];
                    float h;
                    Vector3 norm;
                    // A corner within collTolerance above the surface also counts, not only
                    // corners below it.
                    pHeightmapW.GetHeightAndNormal(out h, out norm, wPt);

                    if (h < collTolerance)
                    {
                        Vector3 pt = pts[i]; // pt on box, h is the height of the heighmap at the x & y of pt.

                        // Stored negated, so a corner 0.05 below the old surface (height -0.05)
                        // gets depth 0.05, while one still above it gets a negative depth.
                        float height = pHeightmap.GetHeight(pt); // height of pt.

                        Vector3 p0; Vector3.Subtract(ref pt, ref pos0, out p0);
                        Vector3 p1; Vector3.Subtract(ref pt, ref pos1, out p1);

                        // The cap of 10 keeps writes inside the buffer; with eight corners it is
                        // never reached, and normals are summed whether or not a point is stored.
                        if (numCollPts < 10)
                        {
                            collPts[numCollPts++] = new SmallCollPointInfo(ref p0, ref p1, -height);
                        }

                        // Summing the normals, then normalising, gives the direction of their
                        // average over every counted corner.
                        Vector3.Add(ref planeNormal, ref norm, out planeNormal);
                    }
                }

                // Nothing is reported when no corner is near the terrain.
                if (numCollPts > 0)
                {
                    JiggleMath.NormalizeSafe(ref planeNormal);
                    collisionFunctor.CollisionNotify(ref info, ref planeNormal, collPts, numCollPts);
                }
            }

            // Runs after the fixed block ends, so the array is no longer pinned when it goes back
            // to the pool.
            DetectFunctor.FreeStackAlloc(allcollInfo);
        }
    }
}
