namespace JigLibX.Physics
{
    public abstract class Controller
    {
        /// <summary>
        /// Physics system which controls this controller.
        /// </summary>
        public PhysicsSystem system;
        protected bool controllerEnabled;

        /// <summary>
        /// Update called by PhysicsSystem
        /// </summary>
        /// <param name="dt"></param>
        public abstract void UpdateController(float dt);

        /// <summary>
        /// Create new controller
        /// </summary>
        /// <param name="i_system">Physic System which takes care of this controller.</param>
        public Controller(PhysicsSystem i_system)
        {
            this.system = i_system;
        }

        public void EnableController()
        {
            if (controllerEnabled) { return; }

            controllerEnabled = true;
            system.AddController(this);
        }

        public void DisableController()
        {
            if (!controllerEnabled) { return; }

            controllerEnabled = false;
            system.RemoveController(this);
        }

        /// <summary>
        /// Check if controller is enabled.
        /// </summary>
        public bool IsControllerEnabled { get { return controllerEnabled; } }
    }
}
