/*
 * Exercises graphics behaviour by opening a full GameDriver around each test, driving particles,
 * shadows, scene drawing, video settings or the debug drawer, then asserting on what
 * Globals.graphicsDevice holds afterwards or on a returned value. The Camera and DrawShadows
 * helpers hold the shared setup. Two tests use reflection: one calls the static ComputeTsmMatrix
 * on the TSM type, looked up by name, and the other reads DebugDrawer's private vertexData list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.ParticleManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using JigLibX.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Particles, shadows, the sky, the back buffer and the debug drawer, seen through the state
    /// that the stand-in device keeps.
    /// </summary>
    public class VideoTests
    {
        /// <summary>
        /// Builds a camera with perspective arguments 45, 16:9, 0.1 and 500, aims it from position
        /// at target with Y up, and calls Synchronize before returning it.
        /// </summary>
        static CameraObject Camera(SceneContext scene, Vector3 position, Vector3 target)
        {
            CameraObject camera = new CameraObject(scene);
            camera.SetPerspective(45.0f, 16.0f / 9.0f, 0.1f, 500);
            camera.SetLookAt(position, target, Vector3.Up);
            camera.Synchronize();
            return camera;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExpiredParticlesFreeTheirSlotsOnAndOffScreen(bool onScreen)
        {
            using (new GameDriver(fullGame: true))
            {
                SceneContext scene = new SceneContext(null, false, false, false, false, false);
                // With onScreen true the camera at z = -10 looks at the origin, where the
                // particles spawn; otherwise it looks toward z = -20, away from the origin, so the
                // particles lie behind it.
                CameraObject camera = Camera(scene, new Vector3(0, 2, -10), onScreen ? Vector3.Zero : new Vector3(0, 2, -20));
                ParticleSystem system = new ParticleSystem("Particles/emitter_sand");
                // Adds until AddParticle returns false, so every slot is taken before the frames
                // run.
                while (system.AddParticle(Vector3.Zero, Vector3.Zero)) { }
                // Three seconds of frames: the particles live one.
                for (int frame = 0; frame < 30; frame++)
                {
                    // Thirty updates of 0.1 make the three seconds; update, synchronize and draw
                    // run in the same order on both the visible and the hidden path.
                    system.Update(0.1f);
                    system.Synchronize();
                    system.Draw(camera, scene.sun);
                }
                // This succeeds only if at least one expired particle gave back its slot.
                Assert.True(system.AddParticle(Vector3.Zero, Vector3.Zero));
            }
        }

        /// <summary>
        /// A ground of two shadow-casting layers, each with its own buffer, under the noon sun, its
        /// shadow map drawn the given number of times for a camera looking at it.
        /// </summary>
        static SceneContext DrawShadows(int calls)
        {
            // A 40 by 40 slab, one unit thick, used as the model, caster, receiver, layer and
            // surface bounds alike.
            BoundingBox ground = new BoundingBox(new Vector3(-20, 0, -20), new Vector3(20, 1, 20));
            SceneModel model = new SceneModel();
            model.aabb = model.shadowCastersAabb = model.shadowReceiversAabb = ground;
            model.layers = new WorldLayer[2];
            model.surfaces = new WorldSurface[2];
            for (int i = 0; i < 2; i++)
            {
                // Each layer gets a new VertexDeclaration instance, so Assert.Same can later tell
                // layer 1's buffer from layer 0's.
                GeometryBuffer buffer = new GeometryBuffer { VertexDeclaration = new VertexDeclaration(Globals.graphicsDevice, VertexPositionColor.VertexElements) };
                model.layers[i] = new WorldLayer { material = new Material { shadowCaster = true, shadowReceiver = true }, buffer = buffer, aabb = ground };
                // Four vertices and six indices describe one quad as two triangles; ids 0 and 1
                // follow the loop index.
                model.surfaces[i] = new WorldSurface { id = i, name = "ground", VertexCount = 4, IndexCount = 6, aabb = ground, layer = model.layers[i] };
                model.layers[i].surfaces = new[] { model.surfaces[i] };
            }
            SceneContext scene = new SceneContext(model, false, false, false, false, false);
            // 43200 seconds is twelve hours, giving the noon sun.
            scene.SetTime(43200.0f);
            scene.sceneRenderer.Initialize(1, false, false, true, true, true);
            scene.PrepareForDraw();
            CameraObject camera = Camera(scene, new Vector3(0, 5, -30), Vector3.Zero);
            scene.sceneRenderer.UpdateVisibility(camera);
            for (int call = 0; call < calls; call++)
                scene.sceneRenderer.shadowMapRenderer.DrawShadowMap(scene, scene.sun, camera);
            return scene;
        }

        [Fact]
        public void ShadowMapRestoresTheScreenTargetOnEveryCall()
        {
            using (new GameDriver(fullGame: true))
            {
                DrawShadows(2);
                // After two shadow passes the viewport must again match the back buffer width and
                // the depth buffer must be the default one.
                Assert.Equal(Globals.graphicsDevice.PresentationParameters.BackBufferWidth, Globals.graphicsDevice.Viewport.Width);
                Assert.Same(Globals.defaultDepthStencilBuffer, Globals.graphicsDevice.DepthStencilBuffer);
            }
        }

        [Fact]
        public void ShadowMapDrawsACasterOfAnotherBufferWithItsOwnBuffer()
        {
            using (new GameDriver(fullGame: true))
            {
                SceneContext scene = DrawShadows(1);
                // After one pass the device's declaration must be layer 1's, showing the second
                // caster was drawn with its own buffer rather than layer 0's.
                Assert.Same(scene.model.layers[1].buffer.VertexDeclaration, Globals.graphicsDevice.VertexDeclaration);
            }
        }

        [Fact]
        public void TrapezoidSearchReturnsTheMatrixOfItsBestStep()
        {
            using (new GameDriver(fullGame: true))
            {
                SceneContext scene = new SceneContext(null, false, false, false, false, false);
                CameraObject camera = Camera(scene, new Vector3(0, 2, -10), new Vector3(0, 2, 10));
                LightObject light = scene.sun;
                // The light looks straight down from 300 units above the origin, with Forward as
                // its up vector, through a 1200 by 1200 orthographic box spanning depths 0 to 600.
                light.renderData.shadowViewProjectionMatrix = Matrix.CreateLookAt(new Vector3(0, 300, 0), Vector3.Zero, Vector3.Forward) * Matrix.CreateOrthographic(1200, 1200, 0, 600);
                MethodInfo compute = typeof(Main).Assembly.GetType("Game.VideoManagement.TSM").GetMethod("ComputeTsmMatrix");
                // A map height of 100 steps one percent at a time; a height of 1 evaluates one step.
                System.Func<float, int, Matrix> tsm = (percentage, height) => (Matrix)compute.Invoke(null, new object[] { camera, light, 50f, percentage, height });
                // Runs the full search up to 80 percent with a height of 100.
                Matrix found = tsm(80, 100);
                // Finds the first percentage from 0 to 80 whose single step gives the same matrix;
                // First throws if none matches.
                int best = Enumerable.Range(0, 81).First(percentage => tsm(percentage, 1).Equals(found));
                // Running the full search up to that step alone must give the same matrix again.
                Assert.Equal(found, tsm(best, 100));
            }
        }

        [Fact]
        public void SceneWithoutSkyDrawsWhileSkyRenderingStaysOn()
        {
            using (new GameDriver(fullGame: true))
            {
                SceneContext scene = new SceneContext(null, false, false, false, false, false);
                scene.SetTime(43200.0f);
                // Unlike DrawShadows, the third Initialize argument is true here; DrawView must
                // still return a result for a scene built without a model.
                scene.sceneRenderer.Initialize(1, false, true, true, true, true);
                scene.PrepareForDraw();
                Assert.NotNull(scene.sceneRenderer.DrawView(0, Camera(scene, new Vector3(0, 2, -10), Vector3.Zero), null));
            }
        }

        [Fact]
        public void WindowedModeUsesTheWindowedSize()
        {
            using (new GameDriver(fullGame: true))
            {
                // The settings are written before Initialize, which is expected to read them and
                // size the back buffer to 1024 by 576.
                Globals.settings.SetBool("v_fullscreen", false);
                Globals.settings.SetInt("v_windowed_width", 1024);
                Globals.settings.SetInt("v_windowed_height", 576);
                Globals.videoManager.Initialize();
                Assert.Equal(1024, Globals.graphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(576, Globals.graphicsDevice.PresentationParameters.BackBufferHeight);
            }
        }

        [Fact]
        public void DebugDrawerSetsItsLayoutAndDropsShapesQueuedWhileDisabled()
        {
            using (GameDriver driver = new GameDriver(fullGame: true))
            {
                DebugDrawer drawer = new DebugDrawer(driver.Game);
                drawer.Initialize();
                List<Vector3> line = new List<Vector3> { Vector3.Zero, Vector3.One };

                // While disabled, a queued shape followed by Draw must leave the private
                // vertexData list empty.
                drawer.Enabled = false;
                drawer.DrawShape(line, Color.White);
                drawer.Draw(new GameTime());
                var queued = (List<VertexPositionColor>)typeof(DebugDrawer).GetField("vertexData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(drawer);
                Assert.Empty(queued);

                drawer.Enabled = true;
                // Sets a position-texture declaration first, so the final assert shows that Draw
                // itself switched the device to the position-color layout.
                Globals.graphicsDevice.VertexDeclaration = new VertexDeclaration(Globals.graphicsDevice, VertexPositionTexture.VertexElements);
                drawer.DrawShape(line, Color.White);
                drawer.Draw(new GameTime());
                Assert.Equal(VertexPositionColor.VertexElements, Globals.graphicsDevice.VertexDeclaration.GetVertexElements());
            }
        }
    }
}
