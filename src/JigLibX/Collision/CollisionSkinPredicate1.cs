namespace JigLibX.Collision
{
    /// <summary>
    /// Predicate class for collision detection. Allows you to specify which primitives
    /// are detected against which.
    /// </summary>
    public abstract class CollisionSkinPredicate1
    {
        public abstract bool ConsiderSkin(CollisionSkin skin0);
    }
}
