namespace JigLibX.Collision
{
    /// <summary>
    /// Callback function for collision masking
    /// </summary>
    public delegate bool CollisionCallbackFn(CollisionSkin skin0, CollisionSkin skin1);
}
