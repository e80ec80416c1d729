/*
 * Sweep and prune: each step the skins are sorted by the low X of their world bounding boxes
 * (an insertion sort, as the order changes little between steps) and only skins whose boxes
 * overlap are tested. The public list keeps the order the skins were added in.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;

namespace JigLibX.Collision
{
    /// <summary>
    /// Keeps each registered skin in two lists: skins, in adding order, which backs CollisionSkins
    /// and the segment query, and sorted, which only DetectAllCollisions reorders. Adding and
    /// removing change both lists together, so they hold the same skins. Each detection call clears
    /// every skin's Collisions, re-sorts, then sweeps, passing each box-overlapping pair that
    /// ConsiderSkinPair accepts to DetectSkinPair. The sweep reads WorldBoundingBox as it stands,
    /// so the boxes must already be at the poses to be tested.
    /// </summary>
    public class CollisionSystemSAP : CollisionSystem
    {
        private List<CollisionSkin> skins = new List<CollisionSkin>();
        /// <summary>
        /// A read-only view over skins, made once, so it shows later adds and removes.
        /// </summary>
        private ReadOnlyCollection<CollisionSkin> readOnlySkins;
        private List<CollisionSkin> sorted = new List<CollisionSkin>();

        public CollisionSystemSAP()
        {
            readOnlySkins = skins.AsReadOnly();
        }

        public override void AddCollisionSkin(CollisionSkin collisionSkin)
        {
            // A skin already added is ignored, which keeps duplicates out of both lists.
            if (skins.Contains(collisionSkin))
                return;
            skins.Add(collisionSkin);
            sorted.Add(collisionSkin);
        }

        internal override bool RemoveCollisionSkin(CollisionSkin collisionSkin)
        {
            sorted.Remove(collisionSkin);
            // Returns false when the skin was never registered.
            return skins.Remove(collisionSkin);
        }

        public override ReadOnlyCollection<CollisionSkin> CollisionSkins
        {
            get { return readOnlySkins; }
        }

        internal override void DetectAllCollisions(CollisionFunctor collisionFunctor, float collTolerance)
        {
            for (int i = 0; i < sorted.Count; i++)
                sorted[i].Collisions.Clear();

            // The strict comparison below keeps skins with equal Min.X in their previous order.
            for (int i = 1; i < sorted.Count; i++)
            {
                CollisionSkin skin = sorted[i];
                float x = skin.WorldBoundingBox.Min.X;
                int j = i - 1;
                while (j >= 0 && sorted[j].WorldBoundingBox.Min.X > x)
                {
                    sorted[j + 1] = sorted[j];
                    j--;
                }
                sorted[j + 1] = skin;
            }

            for (int i = 0; i < sorted.Count; i++)
            {
                CollisionSkin skin0 = sorted[i];
                BoundingBox box0 = skin0.WorldBoundingBox;
                for (int j = i + 1; j < sorted.Count; j++)
                {
                    CollisionSkin skin1 = sorted[j];
                    BoundingBox box1 = skin1.WorldBoundingBox;
                    // Every later skin has a Min.X at least this large, so none can overlap either
                    // and the inner loop stops. Example: with box0.Max.X 2 and tolerance 0.1, a
                    // skin at Min.X 2.05 is still tested, one at 2.2 ends the loop.
                    if (box1.Min.X > box0.Max.X + collTolerance)
                        break;
                    // Y and Z are widened by collTolerance as well, so pairs that nearly touch
                    // still reach the narrow phase.
                    if (box1.Min.Y > box0.Max.Y + collTolerance || box1.Max.Y < box0.Min.Y - collTolerance ||
                        box1.Min.Z > box0.Max.Z + collTolerance || box1.Max.Z < box0.Min.Z - collTolerance)
                        continue;
                    if (ConsiderSkinPair(skin0, skin1))
                        DetectSkinPair(skin0, skin1, collisionFunctor, collTolerance);
                }
            }
        }

        public override bool SegmentIntersect(out float fracOut, out CollisionSkin skinOut, out Vector3 posOut,
            out Vector3 normalOut, Segment seg, CollisionSkinPredicate1 collisionPredicate)
        {
            // Starting at float.MaxValue lets the first hit win; the strict less-than below means
            // ties keep the skin and primitive found first. With no hit, fracOut stays at MaxValue
            // and the skin is null.
            fracOut = float.MaxValue;
            skinOut = null;
            posOut = normalOut = Vector3.Zero;

            Vector3 end = seg.GetEnd();
            BoundingBox segBox = new BoundingBox(Vector3.Min(seg.Origin, end), Vector3.Max(seg.Origin, end));
            // Walks every skin in adding order rather than the sorted list.
            for (int i = 0; i < skins.Count; i++)
            {
                CollisionSkin skin = skins[i];
                if (collisionPredicate != null && !collisionPredicate.ConsiderSkin(skin))
                    continue;
                if (!TriangleMesh.Overlaps(ref segBox, ref skin.WorldBoundingBox))
                    continue;
                for (int p = 0; p < skin.NumPrimitives; p++)
                {
                    float frac;
                    Vector3 pos, normal;
                    if (skin.GetPrimitiveNewWorld(p).SegmentIntersect(out frac, out pos, out normal, seg) && frac < fracOut)
                    {
                        fracOut = frac;
                        skinOut = skin;
                        posOut = pos;
                        normalOut = normal;
                    }
                }
            }
            return skinOut != null;
        }
    }
}
