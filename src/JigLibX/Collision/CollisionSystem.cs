/*
 * Holds the collision skins and finds their contacts. The base keeps the table of narrow-phase
 * tests, indexed by the two primitive types in either order, and runs them for a pair of skins;
 * a derived class decides which pairs are worth testing and answers segment queries.
 */
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    public abstract class CollisionSystem
    {
        private DetectFunctor[,] detectionFunctors =
            new DetectFunctor[(int)PrimitiveType.NumTypes, (int)PrimitiveType.NumTypes];
        private bool useSweepTests;

        protected CollisionSystem()
        {
            RegisterCollDetectFunctor(new CollDetectBoxBox());
            RegisterCollDetectFunctor(new CollDetectBoxStaticMesh());
            RegisterCollDetectFunctor(new CollDetectSphereStaticMesh());
            RegisterCollDetectFunctor(new CollDetectSphereBox());
            RegisterCollDetectFunctor(new CollDetectSphereSphere());
            RegisterCollDetectFunctor(new CollDetectSphereCapsule());
            RegisterCollDetectFunctor(new CollDetectSpherePlane());
            RegisterCollDetectFunctor(new CollDetectSphereHeightmap());
            RegisterCollDetectFunctor(new CollDetectCapsuleCapsule());
            RegisterCollDetectFunctor(new CollDetectCapsulePlane());
            RegisterCollDetectFunctor(new CollDetectBoxHeightmap());
        }

        private void RegisterCollDetectFunctor(DetectFunctor f)
        {
            detectionFunctors[f.Type0, f.Type1] = f;
            detectionFunctors[f.Type1, f.Type0] = f;
        }

        public abstract void AddCollisionSkin(CollisionSkin collisionSkin);

        internal abstract bool RemoveCollisionSkin(CollisionSkin collisionSkin);

        /// <summary>
        /// The registered skins, in the order they were added.
        /// </summary>
        public abstract ReadOnlyCollection<CollisionSkin> CollisionSkins { get; }

        /// <summary>
        /// Kept for the caller's setting; contacts are always found at the bodies' current poses.
        /// </summary>
        public bool UseSweepTests
        {
            get { return useSweepTests; }
            set { useSweepTests = value; }
        }

        /// <summary>
        /// Nearest hit of the segment on the skins the predicate accepts (all, when it is null).
        /// </summary>
        public abstract bool SegmentIntersect(out float fracOut, out CollisionSkin skinOut, out Vector3 posOut,
            out Vector3 normalOut, Segment seg, CollisionSkinPredicate1 collisionPredicate);

        /// <summary>
        /// Finds the contacts of every pair with at least one moving body and hands them to the
        /// functor; first clears each skin's Collisions.
        /// </summary>
        internal abstract void DetectAllCollisions(CollisionFunctor collisionFunctor, float collTolerance);

        /// <summary>
        /// True when two skins may touch: not both static, not the same body, at least one body
        /// awake and free to move, and neither lists the other as non-collidable.
        /// </summary>
        protected static bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1)
        {
            Body b0 = skin0.Owner, b1 = skin1.Owner;
            if (b0 == b1)
                return false;
            bool moving0 = b0 != null && b0.IsActive && !b0.Immovable;
            bool moving1 = b1 != null && b1.IsActive && !b1.Immovable;
            if (!moving0 && !moving1)
                return false;
            return !skin0.NonCollidables.Contains(skin1) && !skin1.NonCollidables.Contains(skin0);
        }

        protected void DetectSkinPair(CollisionSkin skin0, CollisionSkin skin1, CollisionFunctor collisionFunctor,
            float collTolerance)
        {
            for (int i = 0; i < skin0.NumPrimitives; i++)
            {
                int type0 = skin0.GetPrimitiveNewWorld(i).Type;
                for (int j = 0; j < skin1.NumPrimitives; j++)
                {
                    DetectFunctor f = detectionFunctors[type0, skin1.GetPrimitiveNewWorld(j).Type];
                    if (f != null)
                        f.CollDetect(new CollDetectInfo(skin0, skin1, i, j), collTolerance, collisionFunctor);
                }
            }
        }
    }
}
