/*
 * A car: a box chassis on four ray-cast wheels. The inputs (Accelerate and Steer, -1 to 1, Steer
 * positive to the left; HBrake 0 to 1) are targets that the applied values follow at
 * acceleratorSpeed and steerSpeed per second. The car drives toward its local -Z (Forward) with
 * +X to its right. The front wheels turn by up to maxSteerAngle degrees at rest, blending toward
 * maxSteerAngleAtMaximumSpeed as the speed reaches maxSpeed. Each driven wheel pushes with
 * engineTorque / radius, at full strength up to half of maxSpeed and fading to nothing at
 * maxSpeed (and braking beyond it). Tyre grip is solved for all wheels together, per step, within
 * the forward and side friction limits of each wheel's load. Turbo adds a forward force (N) and
 * Handicap a force of Handicap times the mass against the direction of travel, both while any
 * wheel touches the ground.
 * Wheels is ordered back right, front right, back left, front left.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Physics;

namespace JigLibX.Vehicles
{
    public class Car
    {
        /// <summary>
        /// Share of a wheel's load that slows it while no drive is applied.
        /// </summary>
        private const float RollingResistance = 0.1f;
        private const int FrictionIterations = 8;

        private PhysicsSystem system;
        private Chassis chassis;
        private List<Wheel> wheels = new List<Wheel>();
        private WheelPred wheelPred;
        private float wheelSideFriction, wheelFwdFriction;
        private float wheelRestingFrac, wheelDampingFrac;
        private float engineTorque, mass, maxSpeed;
        protected float maxWheelTravel;

        public float acceleratorSpeed = 5.0f;
        public float steerSpeed = 5.0f;
        public float maxSteerAngle;
        public float maxSteerAngleAtMaximumSpeed;

        private float accelerate, steer, hBrake, handicap, turbo;
        private float currentAccelerate, currentSteer;

        // Per-wheel scratch values of the grip solve.
        private Vector3[] r = new Vector3[4];
        private float[] massSide = new float[4], massFwd = new float[4], maxSide = new float[4], maxBrake = new float[4];
        private float[] drive = new float[4], side = new float[4], brake = new float[4], spinSlip = new float[4];

        public Car(PhysicsSystem system, bool FWDrive, bool RWDrive, float maxSteerAngle, float wheelSideFriction,
            float wheelFwdFriction, float maxWheelTravel, float wheelRestingFrac, float wheelDampingFrac,
            float engineTorque, float mass, float maxSpeed, BoundingBox chassisBox,
            Vector3 frontLeftPos, Vector3 frontRightPos, Vector3 backLeftPos, Vector3 backRightPos,
            float frontLeftRadius, float frontRightRadius, float backLeftRadius, float backRightRadius)
        {
            this.system = system;
            this.maxSteerAngle = maxSteerAngle;
            this.maxSteerAngleAtMaximumSpeed = maxSteerAngle;
            this.wheelSideFriction = wheelSideFriction;
            this.wheelFwdFriction = wheelFwdFriction;
            this.maxWheelTravel = maxWheelTravel;
            this.wheelRestingFrac = wheelRestingFrac;
            this.wheelDampingFrac = wheelDampingFrac;
            this.engineTorque = engineTorque;
            this.mass = mass;
            this.maxSpeed = maxSpeed;

            float minRadius = System.Math.Min(System.Math.Min(frontLeftRadius, frontRightRadius),
                System.Math.Min(backLeftRadius, backRightRadius));
            float lowestWheel = System.Math.Min(
                System.Math.Min(frontLeftPos.Y - frontLeftRadius, frontRightPos.Y - frontRightRadius),
                System.Math.Min(backLeftPos.Y - backLeftRadius, backRightPos.Y - backRightRadius));
            chassis = new Chassis(this, system, chassisBox, mass, lowestWheel + 0.5f * minRadius);
            wheelPred = new WheelPred(chassis.Body.CollisionSkin);

            Vector3 com = chassis.centerOfMass;
            wheels.Add(new Wheel(backRightPos - com, backRightRadius, RWDrive, false, true));
            wheels.Add(new Wheel(frontRightPos - com, frontRightRadius, FWDrive, true, false));
            wheels.Add(new Wheel(backLeftPos - com, backLeftRadius, RWDrive, false, true));
            wheels.Add(new Wheel(frontLeftPos - com, frontLeftRadius, FWDrive, true, false));
        }

        public Chassis Chassis { get { return chassis; } }

        public List<Wheel> Wheels { get { return wheels; } }

        public float Accelerate
        {
            get { return accelerate; }
            set { accelerate = value; }
        }

        public float Steer
        {
            get { return steer; }
            set { steer = value; }
        }

        public float HBrake
        {
            get { return hBrake; }
            set { hBrake = value; }
        }

        public float Handicap
        {
            get { return handicap; }
            set { handicap = value; }
        }

        public float Turbo
        {
            get { return turbo; }
            set { turbo = value; }
        }

        public int NumWheelsOnFloor
        {
            get
            {
                int count = 0;
                for (int i = 0; i < wheels.Count; i++)
                    if (wheels[i].OnFloor) count++;
                return count;
            }
        }

        public void EnableCar()
        {
            chassis.Body.EnableBody();
        }

        public void DisableCar()
        {
            chassis.Body.DisableBody();
        }

        public virtual void PrePhysics(float dt)
        {
        }

        public virtual void AddExternalForces(float dt)
        {
            Body body = chassis.Body;
            Matrix orientation = body.Transform.Orientation;
            Vector3 forward = orientation.Forward;

            currentAccelerate = Approach(currentAccelerate, accelerate, acceleratorSpeed * dt);
            currentSteer = Approach(currentSteer, steer, steerSpeed * dt);

            float fwdSpeed = Vector3.Dot(body.Velocity, forward);
            float speedFrac = maxSpeed > 0 ? System.Math.Abs(fwdSpeed) / maxSpeed : 0;
            float steerAngle = currentSteer * MathHelper.Lerp(maxSteerAngle, maxSteerAngleAtMaximumSpeed,
                MathHelper.Clamp(speedFrac, 0, 1));

            // Full drive up to half the top speed, fading to none at it and braking above it.
            float driveSpeed = currentAccelerate >= 0 ? fwdSpeed : -fwdSpeed;
            float taper = maxSpeed > 0 ? MathHelper.Clamp(2 * (1 - driveSpeed / maxSpeed), -1, 1) : 1;

            float travel = System.Math.Max(maxWheelTravel, 1.0e-3f);
            float spring = mass * system.Gravity.Length() / (4 * System.Math.Max(wheelRestingFrac, 0.05f) * travel);
            float damping = 2 * wheelDampingFrac * (float)System.Math.Sqrt(spring * mass / 4);

            for (int i = 0; i < wheels.Count; i++)
            {
                Wheel w = wheels[i];
                w.SteerAngle = w.steered ? steerAngle : 0;
                w.UpdateContact(body, system.CollisionSystem, wheelPred, travel, spring, damping);
            }

            SolveGrip(body, taper, dt);

            if (NumWheelsOnFloor > 0)
            {
                float direction = MathHelper.Clamp(fwdSpeed / 0.5f, -1, 1);
                body.AddWorldForce((turbo - handicap * mass * direction) * forward);
            }
        }

        public virtual void PostPhysics(float dt)
        {
            for (int i = 0; i < wheels.Count; i++)
                wheels[i].UpdateRolling(chassis.Body, dt);
        }

        /// <summary>
        /// Finds the tyre impulses of this step: drive, then (repeatedly, wheel by wheel) the side
        /// grip and the rolling or hand brake that each bring the contact's sliding toward zero
        /// within the friction limits; then applies them to the chassis as forces.
        /// </summary>
        private void SolveGrip(Body body, float taper, float dt)
        {
            // Gravity's pull along the ground is held by the tyres in the same step.
            Vector3 v = body.Velocity + system.Gravity * dt, w = body.AngularVelocity, com = body.Position;
            float invMass = body.InvMass;
            Matrix invInertia = body.WorldInvInertia;
            int n = wheels.Count;

            for (int i = 0; i < n; i++)
            {
                Wheel wheel = wheels[i];
                side[i] = brake[i] = drive[i] = 0;
                if (!wheel.OnFloor) continue;
                r[i] = wheel.applyPoint - com;
                massSide[i] = EffectiveMass(invMass, invInertia, r[i], wheel.sideDir);
                massFwd[i] = EffectiveMass(invMass, invInertia, r[i], wheel.forwardDir);
                float maxFwd = wheelFwdFriction * wheel.load * dt;
                maxSide[i] = wheelSideFriction * wheel.load * dt;

                float wanted = wheel.driven ? currentAccelerate * engineTorque / wheel.radius * taper * dt : 0;
                drive[i] = MathHelper.Clamp(wanted, -maxFwd, maxFwd);
                spinSlip[i] = massFwd[i] > 0 ? System.Math.Abs(wanted - drive[i]) / massFwd[i] : 0;
                float brakeShare = (System.Math.Abs(currentAccelerate) < 0.01f ? RollingResistance : 0) +
                                   (wheel.rear ? hBrake * wheelFwdFriction : 0);
                maxBrake[i] = System.Math.Min(brakeShare * wheel.load * dt, maxFwd - System.Math.Abs(drive[i]));
                Apply(ref v, ref w, invMass, invInertia, r[i], drive[i] * wheel.forwardDir);
            }

            for (int iter = 0; iter < FrictionIterations; iter++)
            {
                for (int i = 0; i < n; i++)
                {
                    Wheel wheel = wheels[i];
                    if (!wheel.OnFloor) continue;
                    Vector3 slip = v + Vector3.Cross(w, r[i]) - wheel.groundVelocity;
                    float old = side[i];
                    side[i] = MathHelper.Clamp(old - Vector3.Dot(slip, wheel.sideDir) * massSide[i], -maxSide[i], maxSide[i]);
                    Apply(ref v, ref w, invMass, invInertia, r[i], (side[i] - old) * wheel.sideDir);

                    if (maxBrake[i] > 0)
                    {
                        slip = v + Vector3.Cross(w, r[i]) - wheel.groundVelocity;
                        old = brake[i];
                        brake[i] = MathHelper.Clamp(old - Vector3.Dot(slip, wheel.forwardDir) * massFwd[i], -maxBrake[i], maxBrake[i]);
                        Apply(ref v, ref w, invMass, invInertia, r[i], (brake[i] - old) * wheel.forwardDir);
                    }
                }
            }

            for (int i = 0; i < n; i++)
            {
                Wheel wheel = wheels[i];
                if (!wheel.OnFloor) continue;
                Vector3 slip = v + Vector3.Cross(w, r[i]) - wheel.groundVelocity;
                float sideSlip = Vector3.Dot(slip, wheel.sideDir);
                float lockSlip = wheel.rear && hBrake > 0 ? Vector3.Dot(slip, wheel.forwardDir) : 0;
                wheel.skidding = (float)System.Math.Sqrt(sideSlip * sideSlip + lockSlip * lockSlip + spinSlip[i] * spinSlip[i]);

                Vector3 force = (side[i] * wheel.sideDir + (drive[i] + brake[i]) * wheel.forwardDir) / dt;
                body.AddWorldForce(force, wheel.applyPoint);
                if (wheel.groundBody != null)
                    wheel.groundBody.AddWorldForce(-force, wheel.contactPoint);
            }
        }

        private static float EffectiveMass(float invMass, Matrix invInertia, Vector3 r, Vector3 dir)
        {
            float k = invMass + Vector3.Dot(dir, Vector3.Cross(Vector3.TransformNormal(Vector3.Cross(r, dir), invInertia), r));
            return k > 1.0e-9f ? 1.0f / k : 0;
        }

        private static void Apply(ref Vector3 v, ref Vector3 w, float invMass, Matrix invInertia, Vector3 r, Vector3 impulse)
        {
            v += invMass * impulse;
            w += Vector3.TransformNormal(Vector3.Cross(r, impulse), invInertia);
        }

        private static float Approach(float current, float target, float step)
        {
            if (current < target)
                return System.Math.Min(current + step, target);
            return System.Math.Max(current - step, target);
        }
    }
}
