/*
 * Abstract controller base for joints that only passes the physics system on.
 */
namespace JigLibX.Physics
{
    public abstract class Joint : Controller
    {
        public Joint(PhysicsSystem system)
            :base(system)
        {
        }
    }
}
