/*
 * Abstract callback that collision detection invokes with the pair's detect info, the direction
 * toward body 0 and a raw pointer to numCollPts contact points; each subclass decides how to
 * record them.
 */
using Microsoft.Xna.Framework;


//
// CollisionFunctor.

namespace JigLibX.Collision
{
    /// <summary>
    /// Function object (functor) to be used with CollisionSystem.Segment().
    /// </summary>
    /// <remarks>
    /// Each function objects has its own notify function, but in practice they
    /// all log the collisions in different ways, using a different collision info struct.
    /// </remarks>

    public abstract unsafe class CollisionFunctor
    {
        //
        // constructors.

        protected CollisionFunctor()
        {
        }

        public abstract void CollisionNotify(ref CollDetectInfo collDetectInfo, ref Vector3 dirToBody0, SmallCollPointInfo* pointInfos, int numCollPts);
    }
}
