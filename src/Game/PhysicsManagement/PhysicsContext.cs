/*
 * Builds and steps the JigLibX physics world. The constructor sets a sweep-and-prune collision
 * system, freezing, solver iteration counts and a downward gravity of 10. Static shapes are
 * registered through AddStaticCollisionShape, and Update advances the simulation only while
 * Enabled is true.
 */
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace Game.PhysicsManagement
{
    public class PhysicsContext
    {
        private PhysicsSystem system;

        /// <summary>
        /// Defaults to false, so Update does nothing until a caller sets it.
        /// </summary>
        public bool Enabled;

        public PhysicsContext()
        {
            system = new PhysicsSystem();

            system.CollisionSystem = new CollisionSystemSAP();
            
            system.EnableFreezing = true;
            system.SolverType = PhysicsSystem.Solver.Normal;

            system.CollisionSystem.UseSweepTests = false;

            system.NumCollisionIterations = 5;
            system.NumContactIterations = 15;
            system.NumPenetrationRelaxtionTimesteps = 20;

            system.Gravity = Vector3.Down * 10.0f;
        }

        public PhysicsSystem Handle
        {
            get { return system; }
        }

        public void AddStaticCollisionShape(CollisionShape shape)
        {
            shape.Update();

            system.CollisionSystem.AddCollisionSkin(shape.Handle);
        }

        public void SetGravity(float i_gravity)
        {
            // A positive value points down: 9.81 gives (0, -9.81, 0), and a negative one reverses
            // gravity.
            system.Gravity = Vector3.Down * i_gravity;
        }

        public void Update(float step)
        {
            if (!Enabled) return;

            system.Integrate(step);
        }

        public void Reset()
        {
        }

        public Vector3 GetGravity()
        {
            return system.Gravity;
        }
    }
}
