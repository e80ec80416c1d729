/*
 * Abstract filter that decides whether a given pair of collision skins should be considered at
 * all.
 */
namespace JigLibX.Collision {
    public abstract class CollisionSkinPredicate2
    {
        #region constructors.

        protected CollisionSkinPredicate2()
        {
        }

        #endregion

        #region methods.

        public abstract bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1);

        #endregion
    }
}
