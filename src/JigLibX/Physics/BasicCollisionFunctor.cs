/*
 * Records detected contacts in a shared list and in the Collisions lists of the skins involved,
 * but only when both skins' collision events accept the pair. Whichever skin has an owning body is
 * treated as the primary one, and a pair where neither skin has an owner is ignored.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using JigLibX.Collision;

namespace JigLibX.Physics
{
    public class BasicCollisionFunctor : CollisionFunctor
    {

        //
        // fields.

        List<CollisionInfo> colls;


        //
        // constructors.

        public BasicCollisionFunctor(List<CollisionInfo> colls)
        {
            // The list is held by reference, so every recorded entry appears in the caller's list.
            this.colls = colls;
        }


        //
        // CollisionNotify.

        public override unsafe void CollisionNotify(ref CollDetectInfo collDetectInfo, 
            ref Vector3 dirToBody0, SmallCollPointInfo* pointInfos, int numCollPts)
        {
            CollisionSkin skin0 = collDetectInfo.Skin0;
            CollisionSkin skin1 = collDetectInfo.Skin1;

            if (skin0 != null && skin0.Owner != null)
            {
                // The &= operator evaluates both callbacks, so each skin's event fires even when
                // the first one returns false.
                bool handleCollision = skin0.OnCollisionEvent(skin0, skin1);
                if (skin1 != null) handleCollision &= skin1.OnCollisionEvent(skin1, skin0);

                if (handleCollision)
                {
                    CollisionInfo collInfo = CollisionInfo.GetCollisionInfo(collDetectInfo, dirToBody0, pointInfos, numCollPts);
                    colls.Add(collInfo);
                    skin0.Collisions.Add(collInfo);

                    // A skin without an owner does not get the entry in its own Collisions list.
                    if (skin1 != null && skin1.Owner != null)
                    {
                        skin1.Collisions.Add(collInfo);
                    }
                }
            }
            else if (skin1 != null && skin1.Owner != null)
            {
                bool handleCollision = skin1.OnCollisionEvent(skin1, skin0);
                if (skin0 != null) handleCollision &= skin0.OnCollisionEvent(skin0, skin1);

                if (handleCollision)
                {
                    // The direction is negated in this branch, where skin1 is the owned skin and
                    // skin0 may lack an owner.
                    CollisionInfo collInfo = CollisionInfo.GetCollisionInfo(collDetectInfo, -dirToBody0, pointInfos, numCollPts);
                    colls.Add(collInfo);
                    skin1.Collisions.Add(collInfo);

                    if (skin0 != null && skin0.Owner != null)
                    {
                        skin0.Collisions.Add(collInfo);
                    }
                }
            }
        }
    }
}
