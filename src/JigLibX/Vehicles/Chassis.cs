/*
 * The body of a car: one box from the model's chassis bounds, its bottom raised when needed so it
 * rides clear of the ground while the wheels carry the car. The body's centre of mass is the
 * box's centre, given in the car model's frame by centerOfMass, so the car's pose is the body's
 * pose shifted back by that offset.
 */
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace JigLibX.Vehicles
{
    public class Chassis
    {
        private ChassisBody body;
        private CollisionSkin collisionSkin;

        /// <summary>
        /// Centre of mass in the car model's frame.
        /// </summary>
        public Vector3 centerOfMass;

        internal Chassis(Car car, PhysicsSystem system, BoundingBox box, float mass, float lowestBottom)
        {
            float height = box.Max.Y - box.Min.Y;
            box.Min.Y = MathHelper.Clamp(lowestBottom, box.Min.Y, box.Max.Y - 0.25f * height);
            centerOfMass = 0.5f * (box.Min + box.Max);

            body = new ChassisBody(system, car);
            collisionSkin = new CollisionSkin();
            collisionSkin.Owner = body;
            collisionSkin.AddPrimitive(new Box(box.Min - centerOfMass, Matrix.Identity, box.Max - box.Min),
                new MaterialProperties(0.1f, 0.5f, 0.4f));
            body.CollisionSkin = collisionSkin;

            float junk;
            Vector3 com;
            Matrix inertia, inertiaCoM;
            collisionSkin.GetMassProperties(new PrimitiveProperties(PrimitiveProperties.MassDistributionEnum.Solid,
                PrimitiveProperties.MassTypeEnum.Mass, mass), out junk, out com, out inertia, out inertiaCoM);
            body.BodyInertia = inertiaCoM;
            body.Mass = mass;
            body.MoveTo(centerOfMass, Quaternion.Identity);
        }

        public Body Body { get { return body; } }

        /// <summary>
        /// A body that passes the physics step's hooks on to its car.
        /// </summary>
        private class ChassisBody : Body
        {
            private Car car;

            public ChassisBody(PhysicsSystem system, Car car)
                : base(system)
            {
                this.car = car;
            }

            internal override void PrePhysics(float dt)
            {
                car.PrePhysics(dt);
            }

            internal override void AddExternalForces(float dt)
            {
                base.AddExternalForces(dt);
                car.AddExternalForces(dt);
            }

            internal override void PostPhysics(float dt)
            {
                car.PostPhysics(dt);
            }
        }
    }
}
