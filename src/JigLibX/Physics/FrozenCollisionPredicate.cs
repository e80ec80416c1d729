/*
 * Skin-pair filter tied to one body: it accepts a pair only when one of the two skins belongs to
 * some other body that is currently inactive.
 */
using JigLibX.Collision;

namespace JigLibX.Physics
{
    public class FrozenCollisionPredicate : CollisionSkinPredicate2
    {

        //
        // fields.

        Body body;


        //
        // constructors.

        public FrozenCollisionPredicate(Body body)
        {
            this.body = body;
        }


        //
        // ConsiderSkinPair.

        public override bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1)
        {
            // only consider pairs where a skin belongs to another body that is inactive.

            if (skin0.Owner != null && skin0.Owner != body && !skin0.Owner.IsActive)
            {
                return true;
            }
            // Both skins are dereferenced, so neither may be null; a skin with no owner never
            // qualifies.
            if (skin1.Owner != null && skin1.Owner != body && !skin1.Owner.IsActive)
            {
                return true;
            }

            return false;
        }
    }
}
