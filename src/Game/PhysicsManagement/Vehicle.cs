/*
 * Wraps a JigLibX Car so the game can steer it and read back its pose. The constructor passes the
 * chassis and wheel setup to the base car, enables it and hooks a callback on the chassis
 * collision skin. Before a physics step, PrePhysics clears the contact counter, and during the
 * step the callback records the skins the chassis touches. After the step, PostPhysics rebuilds
 * the transform from the chassis body and stores the strongest skid of the four wheels. The
 * chassis body sits at the centre of mass while the transform marks the model origin, so
 * SetTransform and PostPhysics each apply the rotated centerOfMass offset, in opposite directions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Vehicles;
using Game.SceneManagement;
using Transform = Game.SceneManagement.Transform;

namespace Game.PhysicsManagement
{
    public class Vehicle : Car
    {
        public Transform transform;
        public float MaxSkidding;
        public PhysicsContext PhysicsContext;

        public int CollisionCount;
        /// <summary>
        /// Holds up to 16 skins touched in the current step. Only the first CollisionCount entries
        /// are valid; slots past that still hold skins from earlier steps.
        /// </summary>
        public CollisionSkin[] CollidedSkins = new CollisionSkin[16];

        public Vehicle(PhysicsContext i_context, BoundingBox i_box,
                       bool i_FWDrive, bool i_RWDrive, float i_maxSteerAngle,
		               float i_wheelSideFriction, float i_wheelFwdFriction, float i_maxWheelTravel,
		               float i_wheelRestingFrac, float i_wheelDampingFrac, float i_engineTorque, float i_mass, float i_maxSpeed,
		               Vector3 i_frontLeftPosition, Vector3 i_frontRightPosition, Vector3 i_backLeftPosition, Vector3 i_backRightPosition,
                       float i_frontLeftRadius, float i_frontRightRadius, float i_backLeftRadius, float i_backRightRadius)
            : base(i_context.Handle, i_FWDrive, i_RWDrive, i_maxSteerAngle, i_wheelSideFriction,
                i_wheelFwdFriction, i_maxWheelTravel, i_wheelRestingFrac, i_wheelDampingFrac, i_engineTorque, i_mass, i_maxSpeed,
                i_box, i_frontLeftPosition, i_frontRightPosition, i_backLeftPosition, i_backRightPosition,
                i_frontLeftRadius, i_frontRightRadius, i_backLeftRadius, i_backRightRadius)
        {
            PhysicsContext = i_context;

            this.EnableCar();

            // Every collision the chassis skin reports goes through CollisionCallback, which fills
            // CollidedSkins.
            this.Chassis.Body.CollisionSkin.callbackFn += CollisionCallback;
        }

        /// <summary>
        /// Keeps whichever skin of the pair does not belong to the chassis body. Contacts after the
        /// 16th in one step are dropped. It returns true for every pair, so it only records
        /// contacts and never filters them.
        /// </summary>
        bool CollisionCallback(CollisionSkin skin0, CollisionSkin skin1)
        {
            CollisionSkin skin;

            if (skin0.Owner == Chassis.Body)
                skin = skin1;
            else skin = skin0;

            if (CollisionCount < CollidedSkins.Length)
                CollidedSkins[CollisionCount++] = skin;

            return true;
        }

        /// <summary>
        /// Builds the wheel's local matrix from its spin angle about X and then its steer angle
        /// about Y, both in degrees, and moves it up by Displacement minus maxWheelTravel. For
        /// example, a displacement of 0.1 with a travel of 0.3 moves the wheel 0.2 units down.
        /// </summary>
        public Matrix GetWheelMatrix(int index)
        {
            Wheel wheel = Wheels[index];

                Matrix m = 
             Matrix.CreateRotationX(MathHelper.ToRadians(wheel.angle)) *
             Matrix.CreateRotationY(MathHelper.ToRadians(wheel.SteerAngle)) *
             Matrix.CreateTranslation((wheel.Displacement
                        - maxWheelTravel)
                        * Vector3.Up);

            return m;
        }

        public void SetTransform(Transform i_transform)
        {
            transform = i_transform;
            // The body is placed at the centre of mass. For example, a centerOfMass of (0, 0.5,
            // 0), identity rotation and a position of (10, 0, 0) put the body at (10, 0.5, 0).
            Chassis.Body.MoveTo(i_transform.Position
                + Vector3.Transform(this.Chassis.centerOfMass, i_transform.Rotation),
                i_transform.Rotation);
        }

        public void SetAcceleration(float i_acceleration)
        {
            i_acceleration = MathHelper.Clamp(i_acceleration, -1, 1);

            Accelerate = i_acceleration;

            // A nonzero throttle wakes the chassis body so that a body the physics has put to rest
            // responds to the new input. A throttle of zero leaves the body's state unchanged.
            if (i_acceleration != 0)
                Chassis.Body.SetActive();
        }

        public void SetSteer(float steer)
        {
            steer = MathHelper.Clamp(steer, -1, 1);

            Steer = steer;
        }

        public Vector3 Velocity
        {
            get { return Chassis.Body.Velocity; }
        }

        public Transform Transform
        {
            get { return transform; }
        }

        public override void AddExternalForces(float dt)
        {
            base.AddExternalForces(dt);
        }

        public override void PrePhysics(float dt)
        {
            // Clears the count so that CollidedSkins reflects only the contacts of the step about
            // to run.
            CollisionCount = 0;
        }

        public override void PostPhysics(float dt)
        {
            base.PostPhysics(dt);

            // Reverses the offset used in SetTransform by subtracting the rotated centre of mass
            // from the body position, which gives back the model origin.
            transform = new Transform(
                    Chassis.Body.Transform.Position - Vector3.Transform(this.Chassis.centerOfMass,
                        Chassis.Body.Transform.Rotation),
                    Chassis.Body.Transform.Rotation);

            // Reads wheel indices 0 to 3, so the car needs at least four wheels.
            MaxSkidding = Math.Max(Math.Max(Wheels[0].skidding, Wheels[1].skidding),
                    Math.Max(Wheels[2].skidding, Wheels[3].skidding));
        }
    }
}
