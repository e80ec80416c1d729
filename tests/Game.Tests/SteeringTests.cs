/*
 * Steering through the game's own AI classes: an AiDriver on an AiPath built from a track spline.
 * A small kinematic car stands in for the physics: it maps TotalForce to throttle and steer the
 * way CpuPlayer does, moves, and writes the pose back before MeasurePathCurvature.
 */
using System;
using Game.AiManagement;
using Game.AiManagement.Driver;
using Game.SceneManagement;
using Microsoft.Xna.Framework;
using Solletix.AI.Steering;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Builds a closed circular track, places a vehicle at its start and advances it frame by
    /// frame, then checks path following, obstacle avoidance and the mapping between points and
    /// path distance.
    /// </summary>
    public class SteeringTests
    {
        /// <summary>
        /// One frame at 60 frames per second.
        /// </summary>
        const float Dt = 1 / 60f;

        static Spline Loop(float radius, float trackRadius)
        {
            // 24 points on a circle, the first repeated at the end to close the loop
            var spheres = new BoundingSphere[25];
            for (int i = 0; i < spheres.Length; i++)
            {
                double a = i * Math.PI * 2 / 24;
                // Every point lies in the y = 0 plane, and trackRadius is the radius of every
                // sphere.
                spheres[i] = new BoundingSphere(new Vector3(radius * (float)Math.Cos(a), 0, radius * (float)Math.Sin(a)), trackRadius);
            }
            var spline = new Spline();
            spline.Load(spheres, false);
            return spline;
        }

        static AiDriver StartDriver(AiContext context, Spline spline)
        {
            var driver = new AiDriver(context, 2, 4, 20);
            // Synchronize takes the path, obstacles and driver created so far into the context
            // before the context is enabled and the driver is placed.
            context.Synchronize();
            context.Enabled = true;
            PlaceAtStart(driver, spline);
            return driver;
        }

        // One frame of a kinematic car driven by a steering force as CpuPlayer maps it to throttle
        // and steer (30 degree lock, 2.5 m wheelbase), then measured as the players do.
        static void Step(SimpleVehicle v, Vector3 force)
        {
            // Throttle is the force along Forward, clamped to [-1, 1].
            float throttle = MathHelper.Clamp(Vector3.Dot(force, v.Forward), -1, 1);
            // Steer is the sideways force scaled by 30/90 and clamped, so a side force of 3 gives
            // full lock.
            float steer = MathHelper.Clamp(Vector3.Dot(force, v.Side) * 30 / 90f, -1, 1);
            // Acceleration is throttle × 6 per second. Speed is floored at 0, so the car never
            // reverses.
            v.Speed = Math.Max(0, v.Speed + throttle * 6 * Dt);
            // Yaw per frame is speed × tan(steer × 30°) / 2.5 × Dt. At speed 20 and full lock that
            // is 20 × 0.577 / 2.5 / 60 ≈ 0.077 rad.
            float yaw = v.Speed * (float)Math.Tan(steer * MathHelper.ToRadians(30)) / 2.5f * Dt;
            v.Forward = Vector3.Normalize(Vector3Helpers.RotateAboutGlobalY(v.Forward, -yaw));
            // Side is rebuilt from the new Forward so the two stay perpendicular.
            v.Side = Vector3.Cross(v.Forward, Vector3.Up);
            v.Position += v.Forward * v.Speed * Dt;
            // Curvature is measured after the new pose is written, so it includes this frame's
            // move.
            v.MeasurePathCurvature(Dt);
        }

        static void Step(AiDriver d)
        {
            // The driver's steering is updated first, and its TotalForce then drives the car.
            d.Update(0, Dt);
            Step(d, d.TotalForce);
        }

        static void PlaceAtStart(SimpleVehicle v, Spline spline)
        {
            v.Position = spline.Points[0].coord;
            // The car heads along the first segment's normal and takes one curvature measurement
            // at this starting pose.
            v.Forward = spline.Segments[0].normal;
            v.Side = Vector3.Cross(v.Forward, Vector3.Up);
            v.MeasurePathCurvature(Dt);
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Wraps the change in path distance into [-L/2, L/2] so that crossing the start counts as
        /// progress. With L = 400, going from 390 to 5 gives -385, plus 400 = 15.
        /// </summary>
        static float Progress(AiPath path, float from, float to)
        {
            float delta = to - from;
            if (delta < -path.Length() / 2) delta += path.Length();
            if (delta > path.Length() / 2) delta -= path.Length();
            return delta;
        }

        [Fact]
        public void VehicleFollowsClosedLoopAndGoesRound()
        {
            Spline spline = Loop(60, 8);
            // The path is never synchronized into its context. Only the path and the vehicle are
            // called directly.
            var path = new AiPath(new AiContext(), spline);
            var vehicle = new SimpleVehicle { MaxSpeed = 20, MaxForce = 2, Radius = 2 };
            PlaceAtStart(vehicle, spline);

            float travelled = 0, curvature = 0;
            int onCourse = 0;
            float last = path.MapPointToPathDistance(vehicle.Position);
            int frames = 30 * 60;
            for (int i = 0; i < frames; i++)
            {
                Vector3 follow = vehicle.SteerToFollowPath(1, 1, path);
                // A zero follow force means no correction was needed in that frame.
                onCourse += follow == Vector3.Zero ? 1 : 0;
                // The path-following force and a target speed of 20 are summed and adjusted, and
                // the result must stay within MaxForce 2.
                Vector3 force = vehicle.AdjustRawSteeringForce(follow + vehicle.SteerForTargetSpeed(20), Dt);
                Assert.True(force.Length() <= 2.001f, "force beyond MaxForce");
                Step(vehicle, force);
                Assert.True(path.IsInsidePath(vehicle.Position), "left the track at frame " + i);
                float now = path.MapPointToPathDistance(vehicle.Position);
                travelled += Progress(path, last, now);
                last = now;
                // Each frame adds 1/frames of its curvature, so the sum is the average.
                curvature += vehicle.Curvature / frames;
            }
            // The car must cover more than 1.2 laps in 30 s.
            Assert.True(travelled > path.Length() * 1.2f, "travelled " + travelled + " of " + path.Length());
            // the loop turns toward Side with radius 60
            Assert.InRange(curvature * 60, 0.8f, 1.2f);
            // no correction while inside and going the right way, one when turned round
            Assert.True(onCourse > frames / 4, "on course " + onCourse);
            // The car is turned round in place. It is still inside the track 0.25 s ahead but
            // heading the wrong way, which must give a correction.
            vehicle.Forward = -vehicle.Forward;
            vehicle.Side = -vehicle.Side;
            Assert.True(path.IsInsidePath(vehicle.PredictFuturePosition(0.25f)));
            Assert.NotEqual(Vector3.Zero, vehicle.SteerToFollowPath(1, 0.25f, path));
        }

        [Fact]
        public void DriverSteersAroundSphericalObstacle()
        {
            // where the car is after 3 s with no obstacle
            var free = new AiContext();
            Spline spline = Loop(60, 12);
            new AiPath(free, spline);
            AiDriver probe = StartDriver(free, spline);
            for (int i = 0; i < 3 * 60; i++)
                Step(probe);
            // The probe on an obstacle-free context shows where the car is after 180 frames. The
            // obstacle goes there, 0.3 toward Side, so it stands in the car's way.
            Vector3 center = probe.Position + probe.Side * 0.3f;

            var context = new AiContext();
            var path = new AiPath(context, spline);
            new AiObstacle(context).SetSphereShape(center, 2);
            AiDriver driver = StartDriver(context, spline);

            float closest = float.MaxValue;
            for (int i = 0; i < 5 * 60; i++)
            {
                Step(driver);
                closest = Math.Min(closest, Vector3.Distance(driver.Position, center));
            }
            // The closest approach must exceed the radius 2 plus a 1.5 margin, 3.5 in all. After 5
            // s the car must also be more than 10 units further along the path than the obstacle.
            Assert.True(closest > 2 + 1.5f, "came within " + closest + " of the obstacle centre");
            Assert.True(path.MapPointToPathDistance(driver.Position) > path.MapPointToPathDistance(center) + 10);
        }

        [Fact]
        public void ObstacleDeadAheadOrAboveThePathGivesASideStep()
        {
            var vehicle = new SimpleVehicle { MaxForce = 2, Radius = 1, Speed = 10 };
            Vector3 ahead = vehicle.Forward * 10;
            // A sphere 10 ahead on the forward line, the same sphere raised 1 above it, and a
            // capsule from 10 to 15 ahead along Forward.
            IObstacle[] obstacles = { new SphericalObstacle(2, ahead), new SphericalObstacle(2, ahead + Vector3.Up),
                new CapsuleObstacle(1, ahead, ahead + vehicle.Forward * 5) };
            foreach (IObstacle obstacle in obstacles)
            {
                Vector3 steer = vehicle.SteerToAvoidObstacles(2, new System.Collections.Generic.List<IObstacle> { obstacle });
                // The sideways part of the avoidance force must have magnitude 2, the full force
                // passed in, whichever side it points to.
                Assert.Equal(2, Math.Abs(Vector3.Dot(steer, vehicle.Side)), 3);
            }
        }

        [Fact]
        public void MapPointToPathGivesNearestPointAndDistanceAlong()
        {
            // A 100 by 100 square closed by repeating the first corner, with a perimeter of 400
            // and spheres of radius 5.
            var corners = new[] { new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 0, 100), new Vector3(0, 0, 100), new Vector3(0, 0, 0) };
            var spline = new Spline();
            spline.Load(Array.ConvertAll(corners, c => new BoundingSphere(c, 5)), false);
            var context = new AiContext();
            var path = new AiPath(context, spline);
            context.Synchronize();
            Assert.Same(path, context.paths[0]);

            float outside;
            Vector3 tangent;
            // (40, 0, -8) is 8 from the first side at (40, 0, 0), and 8 - 5 = 3 outside.
            Near(new Vector3(40, 0, 0), path.MapPointToPath(new Vector3(40, 0, -8), out outside));
            Assert.Equal(3, outside, 3);
            // (103, 0, 30) is 3 from the second side at (100, 0, 30). 3 - 5 = -2 means inside, and
            // the tangent along that side is +Z.
            Near(new Vector3(100, 0, 30), path.MapPointToPath(new Vector3(103, 0, 30), out tangent, out outside));
            Assert.Equal(-2, outside, 3);
            Near(Vector3.UnitZ, tangent);
            // Direction -1 reverses the tangent.
            Near(-Vector3.UnitZ, path.TangentAt(new Vector3(103, 0, 30), -1));

            // 100 along the first side plus 30 up the second gives 130. (-4, 0, 70) lies 30 along
            // the fourth side from (0, 0, 100), so 300 + 30 = 330.
            Assert.Equal(130, path.MapPointToPathDistance(new Vector3(103, 0, 30)), 3);
            Assert.Equal(330, path.MapPointToPathDistance(new Vector3(-4, 0, 70)), 3);
            Near(new Vector3(100, 0, 30), path.MapPathDistanceToPoint(130));
            // A distance of -10 wraps to 390, which is 10 short of closing the loop at the origin
            // and so gives (0, 0, 10).
            Near(new Vector3(0, 0, 10), path.MapPathDistanceToPoint(-10));
            Assert.Equal(400, path.Length(), 3);
        }
    }
}
