/*
 * Steps the simulation. Each call to Integrate advances every enabled body by dt: forces
 * (gravity, the bodies' own, controllers) change the velocities, the collision system finds the
 * contacts at the current poses, an iterative impulse solver makes the contacts and constraints
 * hold, and the velocities then move the bodies. Bodies that stay still are frozen when freezing
 * is enabled, and are woken when a moving body touches them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Math;

namespace JigLibX.Physics
{
    public class PhysicsSystem
    {
        public enum Solver
        {
            Normal
        }

        /// <summary>
        /// Gap below which two skins are reported as touching.
        /// </summary>
        private const float CollisionTolerance = 0.05f;
        /// <summary>
        /// Closing speed (m/s) above which restitution applies.
        /// </summary>
        private const float BounceThreshold = 0.5f;

        private struct Contact
        {
            public Body Body0, Body1;
            public Vector3 R0, R1, Normal, Tangent0, Tangent1;
            public float MassNormal, MassTangent0, MassTangent1;
            public float MinNormalSpeed, Friction;
            public float ImpulseNormal, ImpulseTangent0, ImpulseTangent1;
        }

        private List<Body> bodies = new List<Body>();
        private List<Controller> controllers = new List<Controller>();
        private List<Constraint> constraints = new List<Constraint>();
        private List<CollisionInfo> collisions = new List<CollisionInfo>();
        private Contact[] contacts = new Contact[64];
        private int numContacts;
        private BasicCollisionFunctor collisionFunctor;
        private CollisionSystem collisionSystem;
        private Vector3 gravity = new Vector3(0, -9.81f, 0);
        private bool enableFreezing;
        private Solver solverType = Solver.Normal;
        private int numCollisionIterations = 4;
        private int numContactIterations = 12;
        private int numPenetrationRelaxationTimesteps = 10;

        public PhysicsSystem()
        {
            collisionFunctor = new BasicCollisionFunctor(collisions);
        }

        public CollisionSystem CollisionSystem
        {
            get { return collisionSystem; }
            set { collisionSystem = value; }
        }

        public bool EnableFreezing
        {
            get { return enableFreezing; }
            set { enableFreezing = value; }
        }

        public Solver SolverType
        {
            get { return solverType; }
            set { solverType = value; }
        }

        /// <summary>
        /// With NumContactIterations, the number of solver passes made over the contacts and
        /// constraints in each step (the two counts add up).
        /// </summary>
        public int NumCollisionIterations
        {
            get { return numCollisionIterations; }
            set { numCollisionIterations = value; }
        }

        public int NumContactIterations
        {
            get { return numContactIterations; }
            set { numContactIterations = value; }
        }

        /// <summary>
        /// Penetration is removed over about this many steps rather than at once.
        /// </summary>
        public int NumPenetrationRelaxtionTimesteps
        {
            get { return numPenetrationRelaxationTimesteps; }
            set { numPenetrationRelaxationTimesteps = value; }
        }

        public Vector3 Gravity
        {
            get { return gravity; }
            set { gravity = value; }
        }

        public void AddController(Controller controller)
        {
            if (!controllers.Contains(controller))
                controllers.Add(controller);
        }

        public bool RemoveController(Controller controller)
        {
            return controllers.Remove(controller);
        }

        internal void AddBody(Body body)
        {
            if (!bodies.Contains(body))
                bodies.Add(body);
        }

        internal void RemoveBody(Body body)
        {
            bodies.Remove(body);
        }

        internal void AddConstraint(Constraint constraint)
        {
            if (!constraints.Contains(constraint))
                constraints.Add(constraint);
        }

        public void Integrate(float dt)
        {
            // Does nothing when dt is zero or negative, which also keeps the divisions by dt in
            // PreApply and PrepareCollision safe. The order below matters. Old state is saved and
            // forces are rebuilt from zero, because forces accumulate with +=. Velocities include
            // gravity before contacts are found, so the solver cancels a resting body's fall
            // before UpdatePosition moves anything.
            if (dt <= 0)
                return;

            for (int i = 0; i < bodies.Count; i++)
                bodies[i].CopyCurrentStateToOld();

            for (int i = 0; i < bodies.Count; i++)
                bodies[i].PrePhysics(dt);

            for (int i = 0; i < bodies.Count; i++)
                bodies[i].ClearForces();

            // Only active bodies get gravity and their own forces; UpdateVelocity skips frozen
            // ones anyway.
            for (int i = 0; i < bodies.Count; i++)
            {
                if (bodies[i].IsActive)
                    bodies[i].AddExternalForces(dt);
            }

            // Controllers run after the external forces and before UpdateVelocity, so any force
            // they add counts in this step.
            for (int i = 0; i < controllers.Count; i++)
                controllers[i].UpdateController(dt);

            for (int i = 0; i < bodies.Count; i++)
                bodies[i].UpdateVelocity(dt);

            // The functor was built over this same list, so it is emptied here and read back after
            // detection; contacts never carry over between steps.
            collisions.Clear();
            if (collisionSystem != null)
                collisionSystem.DetectAllCollisions(collisionFunctor, CollisionTolerance);

            // Waking must come before Solve: InvMass and WorldInvInertia read zero for an inactive
            // body, so a body woken after PrepareCollision would act as fixed for the whole step.
            WakeTouchedBodies();
            Solve(dt);

            for (int i = 0; i < bodies.Count; i++)
                bodies[i].UpdatePosition(dt);

            // Freezing is judged on the velocities left by the solver, after the move.
            if (enableFreezing)
            {
                for (int i = 0; i < bodies.Count; i++)
                    bodies[i].UpdateFreezing(dt);
            }

            for (int i = 0; i < bodies.Count; i++)
                bodies[i].PostPhysics(dt);
        }

        /// <summary>
        /// A frozen body touched by a moving one wakes up before the contacts are solved.
        /// </summary>
        private void WakeTouchedBodies()
        {
            for (int i = 0; i < collisions.Count; i++)
            {
                Body b0 = collisions[i].SkinInfo.Skin0.Owner, b1 = collisions[i].SkinInfo.Skin1.Owner;
                // A skin whose Owner is null belongs to no body, and a pair that is both active or
                // both frozen needs no waking.
                if (b0 == null || b1 == null || b0.IsActive == b1.IsActive)
                    continue;
                Body active = b0.IsActive ? b0 : b1, frozen = b0.IsActive ? b1 : b0;
                // The moving body must exceed the still thresholds, so a resting stack does not
                // keep waking its neighbours.
                if (active.GetShouldBeActive() && !frozen.Immovable)
                    frozen.SetActive();
            }
        }

        /// <summary>
        /// Every contact and constraint is prepared once, then refined over the passes; with the
        /// defaults that is 4 + 12 = 16. In each pass the constraints act after the contacts. A
        /// ConstraintVelocity therefore has the last word on its body's velocity.
        /// </summary>
        private void Solve(float dt)
        {
            numContacts = 0;
            for (int i = 0; i < collisions.Count; i++)
                PrepareCollision(collisions[i], dt);
            for (int i = 0; i < constraints.Count; i++)
                constraints[i].PreApply(dt);

            int passes = numCollisionIterations + numContactIterations;
            for (int pass = 0; pass < passes; pass++)
            {
                for (int i = 0; i < numContacts; i++)
                    SolveContact(ref contacts[i]);
                for (int i = 0; i < constraints.Count; i++)
                    constraints[i].Apply(dt);
            }
        }

        private void PrepareCollision(CollisionInfo info, float dt)
        {
            Body b0 = info.SkinInfo.Skin0.Owner, b1 = info.SkinInfo.Skin1.Owner;
            Vector3 n = info.DirToBody0;
            JiggleMath.NormalizeSafe(ref n);
            MaterialPairProperties mat = info.MatPairProperties;
            // Penetration is pushed out at depth * relax. With 10 steps and dt = 1/60, relax = 6,
            // so a 0.05 m overlap targets 0.3 m/s, which is 0.005 m per step. The Max guards
            // against a zero or negative setting.
            float relax = 1.0f / (System.Math.Max(numPenetrationRelaxationTimesteps, 1) * dt);

            for (int p = 0; p < info.NumCollPts; p++)
            {
                // The array doubles and is reused across steps, for example from 64 to 128 at the
                // 65th point; only the first numContacts entries are valid.
                if (numContacts == contacts.Length)
                    System.Array.Resize(ref contacts, contacts.Length * 2);
                // A fresh Contact starts every accumulated impulse at zero each step.
                Contact c = new Contact();
                c.Body0 = b0;
                c.Body1 = b1;
                c.R0 = info.PointInfo[p].R0;
                c.R1 = info.PointInfo[p].R1;
                c.Normal = n;

                Vector3 vRel = RelativeVelocity(ref c);
                float vn = Vector3.Dot(vRel, n);
                Vector3 vt = vRel - vn * n;
                float vtLen = vt.Length();
                // Tangent0 follows the current sliding direction, so friction mostly acts along
                // it. Below 1e-4 m/s any perpendicular will do, and the cross product then
                // completes an orthonormal frame with the unit normal.
                c.Tangent0 = vtLen > 1.0e-4f ? vt / vtLen : JiggleMath.Perpendicular(n);
                c.Tangent1 = Vector3.Cross(n, c.Tangent0);
                c.MassNormal = EffectiveMass(ref c, n);
                c.MassTangent0 = EffectiveMass(ref c, c.Tangent0);
                c.MassTangent1 = EffectiveMass(ref c, c.Tangent1);
                // Static friction is used while sliding slower than 0.1 m/s.
                c.Friction = vtLen < 0.1f ? mat.StaticFriction : mat.DynamicFriction;

                // A gap lets the bodies close it within this step; an overlap is pushed out over
                // a few steps; a fast closing contact bounces back by the restitution.
                float depth = info.PointInfo[p].InitialPenetration;
                if (depth < 0)
                {
                    // A negative depth is a gap, reported because of CollisionTolerance. The
                    // bodies may close at up to gap/dt: a 0.02 m gap with dt = 0.01 allows 2 m/s,
                    // which just closes it this step.
                    c.MinNormalSpeed = depth / dt;
                }
                else
                {
                    c.MinNormalSpeed = depth * relax;
                    // A contact closing faster than 0.5 m/s bounces. With vn = -3 and restitution
                    // 0.4 the target is at least 1.2 m/s apart, unless the penetration push asks
                    // for more.
                    if (vn < -BounceThreshold)
                        c.MinNormalSpeed = System.Math.Max(c.MinNormalSpeed, -mat.Restitution * vn);
                }
                contacts[numContacts++] = c;
            }
        }

        /// <summary>
        /// Body1 may be null; it is then treated as fixed scenery here, in EffectiveMass and in
        /// ApplyImpulse. A positive result along Normal means the bodies are separating.
        /// </summary>
        private static Vector3 RelativeVelocity(ref Contact c)
        {
            Vector3 v = c.Body0.GetVelocity(c.R0);
            if (c.Body1 != null)
                v -= c.Body1.GetVelocity(c.R1);
            return v;
        }

        /// <summary>
        /// Returns 1 / k, where k is the velocity change along dir per unit impulse at the two
        /// points. Two unit-mass bodies touching along the line through their centres have no
        /// rotational term, so k = 2 and the mass is 0.5. When neither body can move the result is
        /// 0, and so is every impulse.
        /// </summary>
        private static float EffectiveMass(ref Contact c, Vector3 dir)
        {
            float k = c.Body0.InvMass + Vector3.Dot(dir,
                Vector3.Cross(Vector3.TransformNormal(Vector3.Cross(c.R0, dir), c.Body0.WorldInvInertia), c.R0));
            if (c.Body1 != null)
                k += c.Body1.InvMass + Vector3.Dot(dir,
                    Vector3.Cross(Vector3.TransformNormal(Vector3.Cross(c.R1, dir), c.Body1.WorldInvInertia), c.R1));
            return k > 1.0e-9f ? 1.0f / k : 0.0f;
        }

        private static void ApplyImpulse(ref Contact c, Vector3 impulse)
        {
            c.Body0.ApplyWorldImpulse(impulse, c.R0);
            if (c.Body1 != null)
                c.Body1.ApplyWorldImpulse(-impulse, c.R1);
        }

        /// <summary>
        /// The normal impulse is accumulated and clamped so its total is never negative. A later
        /// pass may take back some push but never pull, and only the change from the previous total
        /// is applied.
        /// </summary>
        private static void SolveContact(ref Contact c)
        {
            Vector3 vRel = RelativeVelocity(ref c);
            float delta = c.MassNormal * (c.MinNormalSpeed - Vector3.Dot(vRel, c.Normal));
            float old = c.ImpulseNormal;
            c.ImpulseNormal = System.Math.Max(old + delta, 0);
            ApplyImpulse(ref c, (c.ImpulseNormal - old) * c.Normal);

            // Friction uses the velocity after the normal impulse. Each tangent axis is clamped
            // separately to friction times the accumulated normal impulse, and both axes are
            // computed from the same vRel before either is applied.
            float maxFriction = c.Friction * c.ImpulseNormal;
            vRel = RelativeVelocity(ref c);
            old = c.ImpulseTangent0;
            c.ImpulseTangent0 = MathHelper.Clamp(old - c.MassTangent0 * Vector3.Dot(vRel, c.Tangent0), -maxFriction, maxFriction);
            // old now holds the change in the Tangent0 impulse, applied together with the Tangent1
            // change.
            old = c.ImpulseTangent0 - old;
            float old1 = c.ImpulseTangent1;
            c.ImpulseTangent1 = MathHelper.Clamp(old1 - c.MassTangent1 * Vector3.Dot(vRel, c.Tangent1), -maxFriction, maxFriction);
            ApplyImpulse(ref c, old * c.Tangent0 + (c.ImpulseTangent1 - old1) * c.Tangent1);
        }
    }
}
