/*
 * Draws GPU-animated point-sprite particles kept in one circular array. Four indices split the
 * array into queues in ring order: active, then new (not yet uploaded), then free, then retired
 * (waiting until the GPU is done with them). AddParticle writes at firstFreeParticle, and
 * Synchronize retires expired particles, frees old retired ones, and copies firstFreeParticle into
 * firstFreeParticleSync. Draw works only up to that copy: it uploads the new range and draws the
 * active range in one or two calls. The vertex shader animates each particle from its start time
 * and the currentTime that Update advances.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Game.SceneManagement.Objects;

namespace Game.ParticleManagement
{
    public class ParticleSystem
    {
        #region Field Region
        public string settingsName;
        /// <summary>
        /// Starts inverted, with min at +MaxValue and max at −MaxValue, so the first added position
        /// becomes both corners. After that the box only grows, and Draw culls against it.
        /// </summary>
        public BoundingBox box = new BoundingBox(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue),
                                new Vector3(-float.MaxValue, -float.MaxValue, -float.MaxValue));

        private ParticleSettings settings;

        /// <summary>
        /// One generator is shared by every particle system.
        /// </summary>
        private static Random random = new Random();

        // Custom effect for drawing particles. This computes the particle
        // animation entirely in the vertex shader: no per-particle CPU work required!
        private Effect particleEffect;
        private EffectParameter effectViewParameter;
        private EffectParameter effectProjectionParameter;
        private EffectParameter effectViewportHeightParameter;
        private EffectParameter effectAmbientColorParameter;
        private EffectParameter effectTimeParameter;
        /// <summary>
        /// Also serves as the CPU copy of the vertex buffer, which Draw uploads again when the
        /// device loses its contents.
        /// </summary>
        private ParticleVertex[] particles;
        private DynamicVertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;

        private Vector3 AmbientColor;
        /// <summary>
        /// Index of the first particle which is still being used by the system.
        /// </summary>
        int firstActiveParticle;

        /// <summary>
        /// Index of the first new particle waiting to be uploaded to the GPU.
        /// </summary>
        int firstNewParticle;

        /// <summary>
        /// Index of the first free particle we can reuse for a new request.
        /// </summary>
        int firstFreeParticle;

        /// <summary>
        /// Index of the first particle that is waiting to be retired.
        /// </summary>
        int firstRetiredParticle;
        /// <summary>
        /// Copy of the first free particle index taken at synchronization.
        /// </summary>
        int firstFreeParticleSync;
        /// <summary>
        /// the current time
        /// </summary>
        float currentTime;

        /// <summary>
        /// Counts how many frames have been drawn.
        /// </summary>
        int drawCounter;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new particle system.
        /// </summary>
        public ParticleSystem(string settingsName)
        {
            this.settingsName = settingsName;
            // The settings asset's MaxParticles sets the ring size; AddParticle keeps one slot
            // empty, so at most MaxParticles − 1 particles are in use.
            settings = Globals.contentManager.Load<ParticleSettings>(settingsName);

            // Allocate the particle array.
            particles = new ParticleVertex[settings.MaxParticles];

            // Load the particle effect.
            InitializeParticleEffect();

            vertexDeclaration = new VertexDeclaration(Globals.graphicsDevice, ParticleVertex.VertexElements);

            // One vertex per particle: for example, 100 particles × SizeInBytes bytes.
            int size = ParticleVertex.SizeInBytes * particles.Length;

            // Write-only because the CPU never reads the buffer back; the particles array keeps
            // the data.
            vertexBuffer = new DynamicVertexBuffer(Globals.graphicsDevice, size, BufferUsage.WriteOnly |
            BufferUsage.Points);
        }

        /// <summary>
        /// Initializes the helper effect that draws the particles.
        /// </summary>
        private void InitializeParticleEffect()
        {
            particleEffect = settings.ParticleEffect;

            // Look up shortcuts for parameters that change every frame.
            EffectParameterCollection parameters = particleEffect.Parameters;

            // Looked up by name, so the settings' effect must declare View, Projection,
            // ViewportHeight, g_vAmbientColor and CurrentTime.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportHeightParameter = parameters["ViewportHeight"];
            effectAmbientColorParameter = parameters["g_vAmbientColor"];
            effectTimeParameter = parameters["CurrentTime"];
            // Set the values of parameters that do not change.
            particleEffect.CurrentTechnique = particleEffect.Techniques[settings.TechniqueName];
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the particle system.
        /// </summary>
        public void Update(float i_elapsedTime)
        {
            // Update the current time.
            currentTime += i_elapsedTime;
        }

        /// <summary>
        /// Draw uses only the state left by this method: expired particles become retired,
        /// sufficiently old retired ones become free, and the free index is copied for Draw.
        /// </summary>
        public void Synchronize()
        {
            // Particles retired here are stamped with the current drawCounter, so
            // FreeRetiredParticles will not free them in the same call.
            RetireActiveParticles();
            FreeRetiredParticles();
            // If we let our timer go on increasing for ever, it would eventually
            // run out of floating point precision, at which point the particles
            // would render incorrectly. An easy way to prevent this is to notice
            // that once the particle system stops emitting new particles, it will
            // take at most 'duration' seconds for the remaining particles to fade
            // out. Once that time has passed, we can just reset the timer
            // back to zero, in order to avoid any precision issues.

            if (firstActiveParticle == firstFreeParticle)
                currentTime = 0;

            // reset the shared draw counter
            if (firstRetiredParticle == firstActiveParticle)
                drawCounter = 0;
            {
                // These braces are not part of the if above, so the copy is taken on every call.
                // Draw and AddNewParticlesToVertexBuffer read only this copy.
                firstFreeParticleSync = firstFreeParticle;
            }
        }

        #endregion
        /// <summary>
        /// Walks from the oldest active particle up to firstNewParticle, so particles not yet
        /// uploaded are never retired. It stops at the first particle still alive, because slots
        /// are filled in time order. For example, with a 1 s duration, currentTime 5.2 and a start
        /// time of 4.1, the age is 1.1 and the particle retires.
        /// </summary>
        void RetireActiveParticles()
        {
            // Duration comes from the settings asset; a particle retires once its age reaches this
            // many seconds.
            float particleDuration = (float)settings.Duration.TotalSeconds;

            while (firstActiveParticle != firstNewParticle)
            {
                // Is this particle old enough to retire?
                float particleAge = currentTime - particles[firstActiveParticle].Time;

                if (particleAge < particleDuration)
                {
                    break;
                }

                // Remember the time at which we retired this particle.
                particles[firstActiveParticle].Time = drawCounter;

                // Move the particle from the active to the retired queue.
                firstActiveParticle++;

                // Wraps to the start of the ring.
                if (firstActiveParticle >= particles.Length)
                {
                    firstActiveParticle = 0;
                }
            }
        }
        /// <summary>
        /// A particle's Time now holds the drawCounter value from when it retired, so age is
        /// counted in drawn frames. For example, retired at 4 with the counter now at 7 gives age
        /// 3, and the slot is freed.
        /// </summary>
        void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                // Has this particle been unused long enough that
                // the GPU is certain to be finished with it?
                int age = drawCounter - (int)particles[firstRetiredParticle].Time;

                // The GPU is never supposed to get more than 2 frames behind the CPU.
                // We add 1 to that, just to be safe in case of buggy drivers that
                // might bend the rules and let the GPU get further behind.
                if (age < 3)
                {
                    break;
                }

                // Move the particle from the retired to the free queue.
                firstRetiredParticle++;

                // Wraps to the start of the ring.
                if (firstRetiredParticle >= particles.Length)
                {
                    firstRetiredParticle = 0;
                }
            }
        }
        /// <summary>
        /// Additive-operation alpha blending with the settings' blend factors, an alpha test that
        /// drops fully transparent pixels, and depth testing without depth writes.
        /// </summary>
        private void SetParticleRenderStates(RenderState renderState)
        {
            renderState.PointSpriteEnable = true;
            // Upper limit on point sprite size for the particles drawn after this.
            renderState.PointSizeMax = 256;
            //// These renderstates enable alpha blending.
            renderState.AlphaBlendEnable = true;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.SourceBlend = settings.SourceBlend;
            renderState.DestinationBlend = settings.DestinationBlend;
            //// Enable the alpha test.
            renderState.AlphaTestEnable = true;
            renderState.AlphaFunction = CompareFunction.Greater;
            renderState.ReferenceAlpha = 0;
            //// Enable the depth buffer (so particles will not be visible through
            //// solid objects like the ground plane), but disable depth writes
            //// (so particles will not obscure other particles).
            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = false;
        }

        /// <summary>
        /// Both early returns still advance drawCounter, so retired slots are freed while nothing
        /// is drawn; off-screen, new particles are uploaded too, so that they can retire.
        /// </summary>
        public void Draw(CameraObject i_camera, LightObject i_light)
        {
            GraphicsDevice device = Globals.graphicsDevice;
            // Nothing is active up to the synchronized free index, so there is nothing to draw.
            if (firstFreeParticleSync == firstActiveParticle)
            {
                drawCounter++;
                return;
            }

            // Uses the box grown by AddParticle.
            if(!i_camera.renderData.frustum.Intersects(box))
            {
                if (firstNewParticle != firstFreeParticleSync)
                    AddNewParticlesToVertexBuffer();
                drawCounter++;
                return;
            }

            // The light's ambient and direct colours are added, then each channel is clamped into
            // [0.5, 1]: for example, (0.1, 0.1, 0.1) + (0.2, 0.3, 1.2) becomes (0.5, 0.5, 1).
            AmbientColor = Vector3.Clamp(i_light.renderData.AmbientColor + i_light.renderData.Color, new Vector3(0.5f, 0.5f, 0.5f), Vector3.One);

            // Set matrix parameters.
            effectViewParameter.SetValue(i_camera.renderData.viewMatrix);
            effectProjectionParameter.SetValue(i_camera.renderData.projectionMatrix);

            {
                // Restore the vertex buffer contents if the graphics device was lost.
                if (vertexBuffer.IsContentLost)
                {
                    // Uploads the whole array after the device has lost the buffer's contents.
                    vertexBuffer.SetData(particles);
                }

                // If there are any particles waiting in the newly added queue,
                // we'd better upload them to the GPU ready for drawing.
                if (firstNewParticle != firstFreeParticleSync)
                {
                    // Uploads the new range and moves firstNewParticle up to the synchronized free
                    // index.
                    AddNewParticlesToVertexBuffer();
                }

                // If there are any active particles, draw them now!
                if (firstActiveParticle != firstFreeParticleSync)
                {
                    SetParticleRenderStates(device.RenderState);

                    // Set an effect parameter describing the viewport size. This is
                    // needed to convert particle sizes into screen space point sizes.
                    effectViewportHeightParameter.SetValue(device.Viewport.Height);
                    effectAmbientColorParameter.SetValue(AmbientColor);
                    // The shader ages each particle as CurrentTime minus the particle's stored
                    // start time.
                    effectTimeParameter.SetValue(currentTime);

                    // Set the particle vertex buffer and vertex declaration.
                    device.Vertices[0].SetSource(vertexBuffer, 0, ParticleVertex.SizeInBytes);
                    device.VertexDeclaration = vertexDeclaration;

                    // Activate the particle effect.
                    particleEffect.Begin();

                    foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                    {
                        pass.Begin();

                        // When the active range wraps, it is drawn in two parts. For example, with
                        // 100 slots, active 90 and sync 10, slots 90–99 and then 0–9 are drawn.
                        if (firstActiveParticle < firstFreeParticleSync)
                        {
                            // If the active particles are all in one consecutive range,
                            // we can draw them all in a single call.
                            if ((firstFreeParticleSync - firstActiveParticle) > 0)
                            {
                                device.DrawPrimitives(PrimitiveType.PointList, firstActiveParticle, firstFreeParticleSync - firstActiveParticle);
                            }
                        }
                        else
                        {
                            // If the active particle range wraps past the end of the queue
                            // back to the start, we must split them over two draw calls.
                            if ((particles.Length - firstActiveParticle) > 0)
                            {
                                device.DrawPrimitives(PrimitiveType.PointList, firstActiveParticle, particles.Length - firstActiveParticle);
                            }

                            if (firstFreeParticleSync > 0)
                            {
                                device.DrawPrimitives(PrimitiveType.PointList, 0, firstFreeParticleSync);
                            }
                        }

                        pass.End();
                    }

                    particleEffect.End();

                    // Reset some of the renderstates that we changed,
                    // so as not to mess up any other subsequent drawing.
                    device.RenderState.PointSpriteEnable = false;
                    // Only point sprites and depth writes are restored; the blend and alpha-test
                    // states are left as set.
                    device.RenderState.DepthBufferWriteEnable = true;
                }

                // Now that we have drawn our frame, we know the GPU has finished
                // reading all the contents of the vertex buffer, so it is safe to
                // begin overwriting the existing particles. We don't want to
                // overwrite particles that are still being drawn, so we must wait
                // until a new frame before doing any more work to the vertex buffer.
                drawCounter++;
            }
        }
        #region
        /// <summary>
        /// Uploads only the slots between firstNewParticle and the synchronized free index. Offsets
        /// are index × stride in bytes, and NoOverwrite is used so the slots the GPU is still
        /// drawing are not disturbed.
        /// </summary>
        void AddNewParticlesToVertexBuffer()
        {
            {
                int stride = ParticleVertex.SizeInBytes;

                if (firstNewParticle < firstFreeParticleSync)
                {
                    // If the new particles are all in one consecutive range,
                    // we can upload them all in a single call.
                    vertexBuffer.SetData(firstNewParticle * stride, particles,
                                        firstNewParticle,
                                        firstFreeParticleSync - firstNewParticle,
                                        stride, SetDataOptions.NoOverwrite);
                }
                else
                {
                    // If the new particle range wraps past the end of the queue
                    // back to the start, we must split them over two upload calls.
                    vertexBuffer.SetData(firstNewParticle * stride, particles,
                                        firstNewParticle,
                                        particles.Length - firstNewParticle,
                                        stride, SetDataOptions.NoOverwrite);

                    // Only uploads the part at the start of the ring when the free index has moved
                    // past slot 0.
                    if (firstFreeParticleSync > 0)
                    {
                        vertexBuffer.SetData(0, particles,
                                            0, firstFreeParticleSync,
                                            stride, SetDataOptions.NoOverwrite);
                    }
                }

                // Move the particles we just uploaded from the new to the active queue.
                firstNewParticle = firstFreeParticleSync;
            }
        }
        #endregion
        #region Particle Track Emmit
        /// <summary>
        /// Adds a new particle to the system.
        /// </summary>
        public bool AddParticle(Vector3 position, Vector3 velocity)
        {
            // Figure out where in the circular queue to allocate the new particle.
            int nextFreeParticle = firstFreeParticle + 1;

            // The ring wraps here. A slot is refused when the next index would reach
            // firstRetiredParticle, so one slot always stays empty and a full ring never looks the
            // same as an empty one.
            if (nextFreeParticle >= particles.Length)
                nextFreeParticle = 0;

            // If there are no free particles, we just have to give up.
            if (nextFreeParticle == firstRetiredParticle)
                return false;

            // The emitter velocity is scaled first; random horizontal and vertical speeds are then
            // added to it.
            velocity *= settings.EmitterVelocitySensitivity;

            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity,
                                                       settings.MaxHorizontalVelocity,
                                                       (float)random.NextDouble());

            // A random direction on the XZ plane, with the speed picked between the settings'
            // minimum and maximum.
            float horizontalAngle = (float)(random.NextDouble() * MathUtils.TwoPi);

            velocity.X += horizontalVelocity * MathUtils.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * MathUtils.Sin(horizontalAngle);

            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity,
                                          settings.MaxVerticalVelocity,
                                          (float)random.NextDouble());


            // Fill in the particle vertex structure.
            Color randomValues = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));


            // This slot is written before firstFreeParticle moves past it, and Draw only sees it
            // after the next Synchronize.
            particles[firstFreeParticle].Position = position;
            particles[firstFreeParticle].Velocity = velocity;
            particles[firstFreeParticle].Random = randomValues;
            // Records when the particle started; RetireActiveParticles later overwrites it with a
            // draw count.
            particles[firstFreeParticle].Time = currentTime;

            firstFreeParticle = nextFreeParticle;
            // The box covers only emit positions, not the ground the particles travel afterwards.
            box.Max = Vector3.Max(box.Max, position);
            box.Min = Vector3.Min(box.Min, position);

            return true;
        }
        #endregion
    }
}
