/*
 * Base of the constraints the solver enforces on the bodies' velocities. Once enabled, a
 * constraint is prepared at each step (PreApply) and then applied in every solver pass, between
 * the contact passes.
 */
namespace JigLibX.Physics
{
    public abstract class Constraint
    {
        protected PhysicsSystem system;
        private bool constraintEnabled;

        protected Constraint(PhysicsSystem system)
        {
            this.system = system;
        }

        public void EnableConstraint()
        {
            if (constraintEnabled)
                return;
            constraintEnabled = true;
            system.AddConstraint(this);
        }

        internal abstract void PreApply(float dt);

        internal abstract void Apply(float dt);
    }
}
