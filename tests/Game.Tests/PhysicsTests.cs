/*
 * Builds a standalone JigLibX world set up the way the game's physics is and checks how cars and
 * props behave in it. The PhysicsWorld constructor configures the system and adds a flat
 * triangle-mesh ground. AddCar and AddProp put bodies into that same system. Run advances it in
 * fixed steps and wakes the cars it is given before every step. The car tests check resting
 * height, straight-line driving and steering; the collision tests check props settling, cars
 * meeting and segment queries. Every test builds its own PhysicsWorld, so no state carries from
 * one test to another.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Vehicles;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A physics world set up as PhysicsContext does, on a flat 40 m triangle-mesh ground at y = 0,
    /// stepped at the game's fixed 1/60 s.
    /// </summary>
    internal class PhysicsWorld
    {
        public const float Step = 1.0f / 60.0f;
        /// <summary>
        /// MaxSpeed is 35 km/h in m/s, about 9.72. Travel is the suspension travel handed to every
        /// car, and WheelRadius also sets the height of the wheel mounts.
        /// </summary>
        public const float WheelRadius = 0.15f, Travel = 0.075f, MaxSpeed = 35.0f / 3.6f;
        public readonly PhysicsSystem System = new PhysicsSystem();
        public readonly CollisionSkin Ground = new CollisionSkin();

        public PhysicsWorld()
        {
            // The collision system is assigned first because UseSweepTests below is set on it.
            System.CollisionSystem = new CollisionSystemSAP();
            // With freezing on, bodies that come to rest can be deactivated, which is why Run
            // wakes driven cars before each step.
            System.EnableFreezing = true;
            System.SolverType = PhysicsSystem.Solver.Normal;
            System.CollisionSystem.UseSweepTests = false;
            System.NumCollisionIterations = 5;
            System.NumContactIterations = 15;
            System.NumPenetrationRelaxtionTimesteps = 20;
            System.Gravity = Vector3.Down * 10.0f;

            List<Vector3> vertices = new List<Vector3>();
            List<TriangleVertexIndices> triangles = new List<TriangleVertexIndices>();
            // Builds a 5 x 5 grid of vertices 10 m apart, with x and z running from -20 to 20.
            // They are stored row by row, so vertex (x, z) has index z * 5 + x.
            for (int z = 0; z <= 4; z++)
                for (int x = 0; x <= 4; x++)
                    vertices.Add(new Vector3(x * 10 - 20, 0, z * 10 - 20));
            for (int z = 0; z < 4; z++)
                for (int x = 0; x < 4; x++)
                {
                    // For the cell at x = 0, z = 0 the corners are a = 0, b = 1 (next along +X), c
                    // = 5 (next along +Z) and d = 6; the two triangles split the cell along the
                    // b-c diagonal.
                    int a = z * 5 + x, b = a + 1, c = a + 5, d = c + 1;
                    triangles.Add(new TriangleVertexIndices(a, c, b));   // Cross(Edge0, Edge1) is up
                    // Uses the same winding as the first triangle, so both halves of each cell
                    // face up.
                    triangles.Add(new TriangleVertexIndices(b, c, d));
                }
            TriangleMesh mesh = new TriangleMesh();
            mesh.CreateMesh(vertices, triangles, 4, 1.0f);
            Ground.AddPrimitive(mesh, new MaterialProperties(0.2f, 0.8f, 0.7f));
            // The ground skin is added first and is never given an Owner body; the segment test
            // depends on both, reading it back as CollisionSkins[0] and filtering it by Owner ==
            // null.
            System.CollisionSystem.AddCollisionSkin(Ground);
        }

        /// <summary>
        /// Steps (int)(seconds / Step) times, so the count is truncated to about 60 steps per
        /// second. Only the cars passed in are kept awake; a call with none lets bodies settle and
        /// freeze.
        /// </summary>
        public void Run(float seconds, params Car[] drivenCars)
        {
            for (int i = 0; i < (int)(seconds / Step); i++)
            {
                // Waking each driven chassis before Integrate keeps a car that came to rest during
                // a settling run from staying frozen once Accelerate or Steer is set.
                foreach (Car car in drivenCars)
                    car.Chassis.Body.SetActive();   // as Vehicle.SetAcceleration does every frame
                System.Integrate(Step);
            }
        }

        /// <summary>
        /// A car like the game's: 0.8 x 0.45 x 1.6 m chassis, 10 kg, four driven 0.15 m wheels,
        /// its model origin placed at position with the given heading (radians about Y).
        /// </summary>
        public Car AddCar(Vector3 position, float heading, float restingFrac)
        {
            // The wheel mounts sit at X ±0.45 and Z ±0.55, one wheel radius above the model
            // origin, while the chassis box starts 0.05 m above that origin.
            float r = WheelRadius;
            Car car = new Car(System, true, true, 30.0f, 1.4f, 1.2f, Travel, restingFrac, 0.3f, 5.0f, 10.0f, MaxSpeed,
                new BoundingBox(new Vector3(-0.4f, 0.05f, -0.8f), new Vector3(0.4f, 0.5f, 0.8f)),
                new Vector3(-0.45f, r, -0.55f), new Vector3(0.45f, r, -0.55f),
                new Vector3(-0.45f, r, 0.55f), new Vector3(0.45f, r, 0.55f), r, r, r, r);
            car.acceleratorSpeed = 4;
            car.steerSpeed = 4;
            Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Up, heading);
            // MoveTo places the body's centre of mass, so the model origin is offset by the centre
            // of mass rotated into the heading; ModelHeight undoes exactly this offset.
            car.Chassis.Body.MoveTo(position + Vector3.Transform(car.Chassis.centerOfMass, q), q);
            car.EnableCar();
            return car;
        }

        /// <summary>
        /// A 5 kg prop body as RigidBody builds it: mass properties from the skin, which is
        /// shifted so the body's position is the centre of mass.
        /// </summary>
        public Body AddProp(Primitive primitive, Vector3 position, Quaternion orientation)
        {
            Body body = new Body(System);
            CollisionSkin skin = new CollisionSkin();
            skin.AddPrimitive(primitive, new MaterialProperties(0, 1, 1));
            float mass;
            Vector3 com;
            Matrix inertia, inertiaCoM;
            // Works out the mass properties of a solid 5 kg skin: com is the centre of mass in
            // skin space, and inertiaCoM is the inertia about it, which becomes the body's
            // inertia.
            skin.GetMassProperties(new PrimitiveProperties(PrimitiveProperties.MassDistributionEnum.Solid,
                PrimitiveProperties.MassTypeEnum.Mass, 5), out mass, out com, out inertia, out inertiaCoM);
            // Shifting the primitives by -com puts the centre of mass at the body origin. For the
            // centred 1 m box and for a sphere at the origin, com is zero and the shift changes
            // nothing.
            skin.ApplyLocalTransform(new Transform(-com, Quaternion.Identity));
            skin.Owner = body;
            body.CollisionSkin = skin;
            body.BodyInertia = inertiaCoM;
            body.Mass = 5;
            body.EnableBody();
            // Adding the rotated com back means position names where the primitive's own origin
            // lands, not where the centre of mass is.
            body.MoveTo(position + Vector3.Transform(com, orientation), orientation);
            return body;
        }

        /// <summary>
        /// Recovers the model origin from the body by subtracting the centre-of-mass offset,
        /// rotated by the current orientation, from the position, and returns only its height.
        /// </summary>
        public static float ModelHeight(Car car)
        {
            Body body = car.Chassis.Body;
            return (body.Position - Vector3.Transform(car.Chassis.centerOfMass, body.Transform.Rotation)).Y;
        }
    }

    public class CarPhysicsTests
    {
        [Fact]
        public void CarSettlesOnItsFourWheelsAtRestHeight()
        {
            PhysicsWorld world = new PhysicsWorld();
            // The car starts 0.3 m up, so it has to drop onto its wheels before settling.
            Car car = world.AddCar(new Vector3(0, 0.3f, 0), 0, 0.8f);

            world.Run(2.0f);   // as SceneContext.DoPhysicsWarmUp

            Assert.Equal(4, car.NumWheelsOnFloor);
            // At rest each spring is compressed by restingFrac (0.8) of the travel, so the model
            // origin (where fully compressed 0.15 m wheels touch y = 0) sits 0.2 of it higher.
            Assert.InRange(PhysicsWorld.ModelHeight(car), 0.2f * PhysicsWorld.Travel - 0.004f, 0.2f * PhysicsWorld.Travel + 0.004f);
            // A range of 0.7 to 0.9 of the 0.075 m travel is 0.0525 to 0.0675 m of compression,
            // around the 0.8 resting fraction.
            Assert.InRange(car.Wheels[0].Displacement, 0.7f * PhysicsWorld.Travel, 0.9f * PhysicsWorld.Travel);
            Assert.True(car.Chassis.Body.Velocity.Length() < 0.05f);
            // An Up.Y above 0.999 allows a tilt of no more than about 2.6 degrees.
            Assert.True(car.Chassis.Body.Transform.Orientation.Up.Y > 0.999f);
        }

        [Fact]
        public void DrivenCarMovesForwardAlongMinusZUpToMaxSpeed()
        {
            PhysicsWorld world = new PhysicsWorld();
            // The car starts at Z = 15 and settles for a second before the callback is added, so
            // its landing contacts are not counted.
            Car car = world.AddCar(new Vector3(0, 0, 15), 0, 1.0f);
            world.Run(1.0f);
            int reported = 0;
            // The chassis skin's callback fires for each collision reported against it; returning
            // true lets the contact stand.
            car.Chassis.Body.CollisionSkin.callbackFn += (s0, s1) => { reported++; return true; };

            car.Accelerate = 1;
            world.Run(4.0f, car);

            Body body = car.Chassis.Body;
            // Projects the velocity on the body's Forward axis. In XNA, Forward is -Z, which is
            // why heading 0 drives toward -Z.
            float forwardSpeed = Vector3.Dot(body.Velocity, body.Transform.Orientation.Forward);
            // Going from Z = 15 to below -10 means more than 25 m in four seconds, while staying
            // inside the ground's -20 edge.
            Assert.True(body.Position.Z < -10, "moved " + body.Position);
            Assert.InRange(body.Position.X, -0.1f, 0.1f);
            // The range 0.95 to 1.02 of 9.72 m/s is about 9.24 to 9.92 m/s.
            Assert.InRange(forwardSpeed, 0.95f * PhysicsWorld.MaxSpeed, 1.02f * PhysicsWorld.MaxSpeed);
            Assert.Equal(4, car.NumWheelsOnFloor);
            Assert.Equal(0, reported);   // the chassis rides clear of the ground on its wheels
        }

        [Theory]
        [InlineData(1.0f)]
        [InlineData(-1.0f)]
        public void SteeredCarTurnsToTheSteeredSide(float steer)
        {
            PhysicsWorld world = new PhysicsWorld();
            Car car = world.AddCar(new Vector3(0, 0, 15), 0, 1.0f);
            car.Accelerate = 0.5f;
            // Half throttle for 1.5 s comes first, so the steering acts on a car that is already
            // moving.
            world.Run(1.5f, car);

            car.Steer = steer;   // positive steers left (toward -X when heading -Z)
            world.Run(1.0f, car);

            Vector3 heading = car.Chassis.Body.Transform.Orientation.Forward;
            // With steer = 1 the heading's X must fall below -0.3, and with -1 it must rise above
            // 0.3; an X of 0.3 is a turn of about 17 degrees.
            Assert.True(-steer * heading.X > 0.3f, "heading " + heading);
            // Of the first two wheels, only Wheels[1] steers, and its angle has the sign of the
            // input.
            Assert.True(car.Wheels[1].SteerAngle * steer > 0 && car.Wheels[0].SteerAngle == 0);
            Assert.Equal(4, car.NumWheelsOnFloor);
        }
    }

    public class CollisionTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PropDroppedOnTheMeshComesToRestOnIt(bool sphere)
        {
            PhysicsWorld world = new PhysicsWorld();
            // Either a 0.5 m sphere or a 1 m box with its corner at -0.5, so each shape is centred
            // on its own origin and reaches 0.5 m below it.
            Primitive shape = sphere ? (Primitive)new Sphere(Vector3.Zero, 0.5f)
                                     : new Box(new Vector3(-0.5f, -0.5f, -0.5f), Matrix.Identity, Vector3.One);
            // The prop is dropped from 2 m, tilted 0.5 rad about the horizontal X-Z diagonal.
            Body prop = world.AddProp(shape, new Vector3(1, 2, 1),
                Quaternion.CreateFromAxisAngle(Vector3.Normalize(new Vector3(1, 0, 1)), 0.5f));

            world.Run(4.0f);

            // When resting on y = 0, the centre sits at the 0.5 m half-size, within 0.02 m.
            Assert.InRange(prop.Position.Y, 0.48f, 0.52f);
            Assert.True(prop.Velocity.Length() < 0.05f);
            // Only the box has a face to lie on; a sphere can rest in any orientation.
            if (!sphere)
                Assert.True(System.Math.Abs(MostVerticalAxisY(prop)) > 0.999f, "box not lying flat");
        }

        private static float MostVerticalAxisY(Body body)
        {
            // Any face down: the box axis nearest to vertical must be vertical.
            Matrix m = body.Transform.Orientation;
            return System.Math.Max(System.Math.Abs(m.Up.Y), System.Math.Max(System.Math.Abs(m.Right.Y), System.Math.Abs(m.Backward.Y)));
        }

        [Fact]
        public void CarsThatMeetArePushedApartAndReportEachOther()
        {
            PhysicsWorld world = new PhysicsWorld();
            // The cars are eight metres apart on the Z axis, and b is turned by pi so the two face
            // each other.
            Car a = world.AddCar(new Vector3(0, 0, 4), 0, 1.0f);
            Car b = world.AddCar(new Vector3(0, 0, -4), MathHelper.Pi, 1.0f);
            List<CollisionSkin> seenByA = new List<CollisionSkin>(), seenByB = new List<CollisionSkin>();
            // Each handler stores whichever skin of the pair is not its own car's, since either
            // argument may be the chassis.
            a.Chassis.Body.CollisionSkin.callbackFn += (s0, s1) => { seenByA.Add(s0 == a.Chassis.Body.CollisionSkin ? s1 : s0); return true; };
            b.Chassis.Body.CollisionSkin.callbackFn += (s0, s1) => { seenByB.Add(s0 == b.Chassis.Body.CollisionSkin ? s1 : s0); return true; };

            a.Accelerate = b.Accelerate = 1;
            world.Run(1.5f, a, b);   // they meet head on at about 8 m/s each
            // Run is then called with no cars, so neither is woken and both can settle.
            a.Accelerate = b.Accelerate = 0;
            world.Run(1.0f);

            Assert.Contains(b.Chassis.Body.CollisionSkin, seenByA);
            Assert.Contains(a.Chassis.Body.CollisionSkin, seenByB);
            // The 1.6 m chassis boxes no longer overlap, and both cars are back on their wheels.
            Assert.True(a.Chassis.Body.Position.Z - b.Chassis.Body.Position.Z > 1.58f);
            Assert.Equal(4, a.NumWheelsOnFloor);
            Assert.Equal(4, b.NumWheelsOnFloor);
        }

        [Fact]
        public void SegmentIntersectFindsTheNearestHitTheGroundUnderAPoint()
        {
            PhysicsWorld world = new PhysicsWorld();
            Body prop = world.AddProp(new Box(new Vector3(-0.5f, -0.5f, -0.5f), Matrix.Identity, Vector3.One),
                new Vector3(3, 2, 2), Quaternion.Identity);
            // The segment runs from y = 5 straight down 10 m to y = -5, through the prop at (3, 2,
            // 2), whose box spans y 1.5 to 2.5.
            Segment down = new Segment(new Vector3(3, 5, 2), new Vector3(0, -10, 0));
            float frac;
            CollisionSkin skin;
            Vector3 pos, normal;

            // The predicate skips the prop, whose skin has an Owner, so the hit is the ground 5 m
            // down the 10 m segment.
            Assert.True(world.System.CollisionSystem.SegmentIntersect(out frac, out skin, out pos, out normal, down, new StaticOnly()));
            Assert.Same(world.Ground, skin);
            Assert.Equal(0.5f, frac, 3);
            Assert.True(Vector3.Distance(new Vector3(3, 0, 2), pos) < 1e-3f && normal.Y > 0.999f);

            // Without a predicate, the box top at y = 2.5 is met first, at fraction 0.25.
            Assert.True(world.System.CollisionSystem.SegmentIntersect(out frac, out skin, out pos, out normal, down, null));
            Assert.Same(prop.CollisionSkin, skin);
            Assert.Equal(2.5f, pos.Y, 3);
            Assert.Same(world.Ground, world.System.CollisionSystem.CollisionSkins[0]);
        }

        private class StaticOnly : CollisionSkinPredicate1
        {
            public override bool ConsiderSkin(CollisionSkin skin)
            {
                // Only skins with no owning body pass, and here that is just the ground.
                return skin.Owner == null;
            }
        }
    }
}
