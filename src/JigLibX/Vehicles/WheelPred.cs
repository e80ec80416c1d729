/*
 * Collision filter that ignores the car's own skin, so wheel contact tests skip the car's body.
 */
using Microsoft.Xna.Framework;
using JigLibX.Physics;
using JigLibX.Collision;

namespace JigLibX.Vehicles
{
    internal  class WheelPred : CollisionSkinPredicate1
    {
        CollisionSkin mSkin;

        public WheelPred(CollisionSkin carSkin)
        {
            mSkin = carSkin;
        }

        public override bool ConsiderSkin(CollisionSkin skin)
        {
            return !(skin.ID == mSkin.ID);
        }
    }
}
