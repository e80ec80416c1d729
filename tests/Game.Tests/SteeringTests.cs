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
    public class SteeringTests
    {
        const float Dt = 1 / 60f;

        static Spline Loop(float radius, float trackRadius)
        {
            // 24 points on a circle, the first repeated at the end to close the loop
            var spheres = new BoundingSphere[25];
            for (int i = 0; i < spheres.Length; i++)
            {
                double a = i * Math.PI * 2 / 24;
                spheres[i] = new BoundingSphere(new Vector3(radius * (float)Math.Cos(a), 0, radius * (float)Math.Sin(a)), trackRadius);
            }
            var spline = new Spline();
            spline.Load(spheres, false);
            return spline;
        }

        static AiDriver StartDriver(AiContext context, Spline spline)
        {
            var driver = new AiDriver(context, 2, 4, 20);
            context.Synchronize();
            context.Enabled = true;
            driver.Position = spline.Points[0].coord;
            driver.Forward = spline.Segments[0].normal;
            driver.Side = Vector3.Cross(driver.Forward, Vector3.Up);
            driver.MeasurePathCurvature(Dt);
            return driver;
        }

        // One frame: steering, then throttle and steer (30 degree lock, 2.5 m wheelbase) as CpuPlayer maps them.
        static void Step(AiDriver d)
        {
            d.Update(0, Dt);
            float throttle = MathHelper.Clamp(Vector3.Dot(d.TotalForce, d.Forward), -1, 1);
            float steer = MathHelper.Clamp(Vector3.Dot(d.TotalForce, d.Side) * 30 / 90f, -1, 1);
            d.Speed = Math.Max(0, d.Speed + throttle * 6 * Dt);
            float yaw = d.Speed * (float)Math.Tan(steer * MathHelper.ToRadians(30)) / 2.5f * Dt;
            d.Forward = Vector3.Normalize(Vector3Helpers.RotateAboutGlobalY(d.Forward, -yaw));
            d.Side = Vector3.Cross(d.Forward, Vector3.Up);
            d.Position += d.Forward * d.Speed * Dt;
            d.MeasurePathCurvature(Dt);
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
        }

        static float Progress(AiPath path, float from, float to)
        {
            float delta = to - from;
            if (delta < -path.Length() / 2) delta += path.Length();
            if (delta > path.Length() / 2) delta -= path.Length();
            return delta;
        }

        [Fact]
        public void DriverStaysOnClosedLoopAndGoesRound()
        {
            var context = new AiContext();
            Spline spline = Loop(60, 8);
            var path = new AiPath(context, spline);
            AiDriver driver = StartDriver(context, spline);

            float travelled = 0;
            float last = path.MapPointToPathDistance(driver.Position);
            for (int i = 0; i < 30 * 60; i++)
            {
                Step(driver);
                Assert.True(path.IsInsidePath(driver.Position), "left the track at frame " + i);
                float now = path.MapPointToPathDistance(driver.Position);
                travelled += Progress(path, last, now);
                last = now;
            }
            Assert.True(travelled > path.Length() * 1.2f, "travelled " + travelled + " of " + path.Length());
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
            Assert.True(closest > 2 + 1.5f, "came within " + closest + " of the obstacle centre");
            Assert.True(path.MapPointToPathDistance(driver.Position) > path.MapPointToPathDistance(center) + 10);
        }

        [Fact]
        public void MapPointToPathGivesNearestPointAndDistanceAlong()
        {
            var corners = new[] { new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 0, 100), new Vector3(0, 0, 100), new Vector3(0, 0, 0) };
            var spline = new Spline();
            spline.Load(Array.ConvertAll(corners, c => new BoundingSphere(c, 5)), false);
            var context = new AiContext();
            var path = new AiPath(context, spline);
            context.Synchronize();
            Assert.Same(path, context.paths[0]);

            float outside;
            Vector3 tangent;
            Near(new Vector3(40, 0, 0), path.MapPointToPath(new Vector3(40, 0, -8), out outside));
            Assert.Equal(3, outside, 3);
            Near(new Vector3(100, 0, 30), path.MapPointToPath(new Vector3(103, 0, 30), out tangent, out outside));
            Assert.Equal(-2, outside, 3);
            Near(Vector3.UnitZ, tangent);
            Near(-Vector3.UnitZ, path.TangentAt(new Vector3(103, 0, 30), -1));

            Assert.Equal(130, path.MapPointToPathDistance(new Vector3(103, 0, 30)), 3);
            Assert.Equal(330, path.MapPointToPathDistance(new Vector3(-4, 0, 70)), 3);
            Near(new Vector3(100, 0, 30), path.MapPathDistanceToPoint(130));
            Near(new Vector3(0, 0, 10), path.MapPathDistanceToPoint(-10));
            Assert.Equal(400, path.Length(), 3);
        }
    }
}
