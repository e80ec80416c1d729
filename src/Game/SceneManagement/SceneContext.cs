/*
 * Holds one loaded scene and drives its simulation. The constructor falls back to an empty
 * SceneModel when none is given and creates the renderer along with the optional physics, AI and
 * sound contexts. It then turns the model's spline, collision shapes, AI obstacles and entity
 * definitions into live objects, trigger volumes and particle systems. Update advances physics,
 * AI, renderer, objects and particles in fixed ticks of SimulationLoop.StepTime. Synchronize first
 * applies the object additions and removals queued by RegisterObject and UnregisterObject, then
 * syncs every part. PrepareForDraw must run after loading so that null layer and surface arrays
 * are replaced and the renderer cache is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using JigLibX.Geometry;
using JigLibX.Physics;
using Game.VideoManagement;
using Game.AiManagement;
using Game.PhysicsManagement;
using Game.SceneManagement.Objects;
using Game.ParticleManagement;
using Game.AudioManagement;
using Game.Utils;

namespace Game.SceneManagement
{
    /// <summary>
    /// A scene volume paired with the factor read from a slowdown_sector entity.
    /// </summary>
    public struct SlowDownSector
    {
        public BoundingBox box;
        public float factor;

        public SlowDownSector(BoundingBox box, float factor)
        {
            this.box = box;
            this.factor = factor;
        }
    }

    public class SceneContext : IDisposable
    {
        /// <summary>
        /// Live objects, which Update walks each tick. New and departing objects wait in the two
        /// queue lists until Synchronize merges them.
        /// </summary>
        public List<SceneObject> objects = new List<SceneObject>();
        public List<SceneObject> objectsToAdd = new List<SceneObject>();
        public List<SceneObject> objectsToRemove = new List<SceneObject>();

        public List<AvatarObject> AvatarObjects = new List<AvatarObject>();
        public List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        public List<BoundingBox> respawnBoxes = new List<BoundingBox>();
        public List<BoundingSphere> respawnSpheres = new List<BoundingSphere>();
        public List<BoundingBox> noRespawnBoxes = new List<BoundingBox>();
        public List<BoundingBox> noDebrisBoxes = new List<BoundingBox>();
        public List<BoundingBox> turboBoxes = new List<BoundingBox>();
        public List<SlowDownSector> slowDownSectors = new List<SlowDownSector>();

        public SceneModel model;
        public SunObject sun;

        public SoundContext soundContext;
        public PhysicsContext physicsContext;
        public AiContext aiContext;

        /// <summary>
        /// Holds one flag per model surface and is allocated only when the model has a surfaces
        /// array.
        /// </summary>
        public bool[] surfaceVisibility;
        public bool IsDisposed;
        public SceneRenderer sceneRenderer;
        public SceneWeather weather;
        public ParticleEmitter weatherParticleEmitter;
        public ParticleSystem weatherParticleSystem;

        public int updateTicks;
        public float updateTime;
        public float updateElapsedTime;
        /// <summary>
        /// Carries leftover time between Update calls. After a call it is zero or negative, and any
        /// negative part is paid back from the next frame's elapsed time.
        /// </summary>
        public float updateRemainingTime;
        public bool Disposing = false;

        public Spline spline;
        public bool HasSomeWaterLayers = false;
        public WorldLayer turboArrowLayer;

        /// <summary>
        /// The merry-go-round body, kept in a field when an entity references it.
        /// </summary>
        RigidObject merryGoRound;

        public SceneContext(SceneModel i_scene, bool EnablePhysics, bool EnableAi,
            bool EnableSound, bool EnableAvatars, bool ReverseSpline)
        {
            // A missing scene gives an empty model, but its arrays can still be null, which is why
            // later code checks each one before use.
            if (i_scene != null)
                model = i_scene;
            else
                model = new SceneModel();

            // The contexts must exist before InitializeScene, which decides from whether
            // physicsContext and aiContext are null what to load into them.
            InitializeContexts(EnablePhysics, EnableAi, EnableSound);

            InitializeScene(EnableAvatars, ReverseSpline);
        }

        void InitializeContexts(bool EnablePhysics, bool EnableAi, bool EnableSound)
        {
            // The renderer is always created. Physics, AI and sound stay null when disabled, and
            // every later use checks for that.
            sceneRenderer = new SceneRenderer(this);

            if (EnablePhysics)
            {
                physicsContext = new PhysicsContext();
            }

            if (EnableAi)
            {
                aiContext = new AiContext();
            }

            if (EnableSound)
            {
                soundContext = new SoundContext();
            }
        }

        public void Dispose()
        {
            // Makes repeated calls harmless. The flag also stops Update and Synchronize from
            // running on a disposed scene.
            if (IsDisposed)
                return;
            IsDisposed = true;
            if (sceneRenderer != null)
                sceneRenderer.Dispose();

            if (soundContext != null)
                soundContext.Dispose();
        }

        public void RegisterObject(SceneObject i_object)
        {
            objectsToAdd.Add(i_object);
        }

        public void UnregisterObject(SceneObject i_object)
        {
            objectsToRemove.Add(i_object);
        }

        /// <summary>
        /// Depends on sun, which InitializeScene creates during construction.
        /// </summary>
        public void SetTime(float i_time)
        {
            updateTime = i_time;

            sun.SetTime(i_time);
        }

        /// <summary>
        /// Any earlier weather particle system is taken out of particleSystems before a new one is
        /// chosen. Only Rainy and Snowy create a system, so any other weather leaves none.
        /// </summary>
        public void SetWeather(SceneWeather i_weather)
        {
            weather = i_weather;

            //Remove old weather
            if (weatherParticleSystem != null)
            {
                particleSystems.Remove(weatherParticleSystem);
                weatherParticleSystem = null;
            }

            //Create new weather
            if (weather == SceneWeather.Rainy)
            {
                weatherParticleSystem = new ParticleSystem("Particles/emitter_rain");
            }
            else if (weather == SceneWeather.Snowy)
            {
                weatherParticleSystem = new ParticleSystem("Particles/emitter_snow");
            }

            if (weatherParticleSystem != null)
            {
                // Uses the half-size and centre of the shadow-receiver bounds. For example, bounds
                // from (-100, 0, -50) to (100, 20, 50) give extents (100, 10, 50) and centre (0,
                // 10, 0).
                Vector3 extents = (model.shadowReceiversAabb.Max - model.shadowReceiversAabb.Min) * 0.5f;
                Vector3 center = (model.shadowReceiversAabb.Max + model.shadowReceiversAabb.Min) * 0.5f;

                // Places the emitter at the top of the bounds, at (0, 20, 0) in that example, and
                // spreads it over the X and Z extents with zero height.
                weatherParticleEmitter = new ParticleEmitter(this,
                    weatherParticleSystem,
                    new Transform(center + Vector3.Up * extents.Y, Quaternion.Identity),
                    8192,
                    new Vector3(extents.X, 0, extents.Z));

                particleSystems.Add(weatherParticleSystem);
            }
        }

        public void InitializeScene(bool EnableAvatars, bool ReverseSpline)
        {
            // The sun comes first because SetTime relies on it.
            sun = new SunObject(this);

            if (model.surfaces != null)
                surfaceVisibility = new bool[model.surfaces.Length];

            if (model.splineNodes != null && model.splineNodes.Length > 0)
            {
                spline = new Spline();

                spline.Load(model.splineNodes, ReverseSpline);

                if (aiContext != null)
                {
                    // The path is not stored here; it only receives the AI context and spline when
                    // it is constructed.
                    AiPath aiPath = new AiPath(aiContext, spline);
                }
            }

            if (model.collisionShapes != null && physicsContext != null)
            {
                // Each model collision shape is added to physics as static level geometry.
                for (int i = 0; i < model.collisionShapes.Length; i++)
                {
                    physicsContext.AddStaticCollisionShape(model.collisionShapes[i]);
                }
            }

            if (model.aiObstacles != null && aiContext != null)
            {
                for (int i = 0; i < model.aiObstacles.Length; i++)
                {
                    AiObstacle aiObstacle = new AiObstacle(aiContext);

                    aiObstacle.SetSphereShape(
                        model.aiObstacles[i].Center,
                        model.aiObstacles[i].Radius);
                }
            }

            //create entities
            if(model.EntityDefs != null)
            {
                for (int i = 0; i < model.EntityDefs.Length; i++)
                {
                    // Entities are matched by exact class name, and names that match no branch are
                    // skipped. The lookups and casts in each branch expect the property to hold
                    // the stated type.
                    if (model.EntityDefs[i].ClassName == "avatar")
                    {
                        if (EnableAvatars)
                        {
                            // The avatar model is chosen by entity index. The animation cycles
                            // through index mod 3: index 0 celebrates, 1 waves, 2 claps and 3
                            // celebrates again.
                            AvatarObject avatarObject = new AvatarObject(this, model.EntityDefs[i].Transform.Position, 2f,
                                    Globals.avatarModelManager.GetModel(i));

                            //add a bit of variety to our animations
                            if (i % 3 == 0)
                                avatarObject.animation = Globals.avatarModelManager.GetRandomCelebrateAnimation();
                            else if (i % 3 == 1)
                                avatarObject.animation = Globals.avatarModelManager.GetRandomWaveAnimation();
                            else if (i % 3 == 2)
                                avatarObject.animation = Globals.avatarModelManager.GetRandomClapAnimation();

                            AvatarObjects.Add(avatarObject);
                        }
                    }
                    else if (model.EntityDefs[i].ClassName == "norespawn_sector")
                    {
                        BoundingBox box = (BoundingBox)model.EntityDefs[i].Properties["box"];
                        noRespawnBoxes.Add(box);
                    }
                    else if (model.EntityDefs[i].ClassName == "respawn_trigger")
                    {
                        // A trigger with both properties is added only as a box. A trigger with
                        // neither is ignored.
                        if (model.EntityDefs[i].Properties.ContainsKey("box"))
                        {
                            BoundingBox box = (BoundingBox)model.EntityDefs[i].Properties["box"];
                            respawnBoxes.Add(box);
                        }
                        else if (model.EntityDefs[i].Properties.ContainsKey("sphere"))
                        {
                            BoundingSphere sphere = (BoundingSphere)model.EntityDefs[i].Properties["sphere"];
                            respawnSpheres.Add(sphere);
                        }
                    }
                    else if (model.EntityDefs[i].ClassName == "turbo_trigger")
                    {
                        BoundingBox box = (BoundingBox)model.EntityDefs[i].Properties["box"];
                        turboBoxes.Add(box);
                    }
                    else if (model.EntityDefs[i].ClassName == "nodebris_sector")
                    {
                        BoundingBox box = (BoundingBox)model.EntityDefs[i].Properties["box"];
                        noDebrisBoxes.Add(box);
                    }
                    else if (model.EntityDefs[i].ClassName == "slowdown_sector")
                    {
                        BoundingBox box = (BoundingBox)model.EntityDefs[i].Properties["box"];
                        float factor = (float)model.EntityDefs[i].Properties["factor"];
                        slowDownSectors.Add(new SlowDownSector(box, factor));
                    }
                    else if (model.EntityDefs[i].ClassName == "emitter")
                    {
                        // The settings name is loaded from under "particles/". The emitter gets
                        // 256 as its count and a zero extent, so particles start from a single
                        // point at the entity transform.
                        string refName = (string)model.EntityDefs[i].Properties["settings"];

                        ParticleSystem particleSystem = new ParticleSystem("particles/" + refName);
                        particleSystems.Add(particleSystem);

                        ParticleEmitter particleEmitter = new ParticleEmitter(this, particleSystem,
                            model.EntityDefs[i].Transform,
                            256,
                            Vector3.Zero);
                    }
                    else if (model.EntityDefs[i].ClassName == "rigidbody")
                    {
                        string modelName = (string)model.EntityDefs[i].Properties["model"];
                        // The mass defaults to 5 when the entity gives none.
                        float mass = 5f;

                        if (model.EntityDefs[i].Properties.ContainsKey("mass"))
                            mass = (float)model.EntityDefs[i].Properties["mass"];

                        RigidObject rigidObject = new RigidObject(this,
                                model.EntityDefs[i].Transform,
                                Globals.contentManager.Load<Model>("models/" + modelName),
                                mass);
                    }
                    else if (model.EntityDefs[i].ClassName == "entity")
                    {
                        if (model.EntityDefs[i].Properties.ContainsKey("reference"))
                        {
                            string refName = (string)model.EntityDefs[i].Properties["reference"];

                            // merry_go_round is the only reference this handles, loaded as a rigid
                            // object with a mass of 10.
                            if (refName == "merry_go_round")
                            {
                                merryGoRound = new RigidObject(
                                    this, model.EntityDefs[i].Transform,
                                    Globals.contentManager.Load<Model>("models/game_merry-go-round"),
                                    10f);

                                // Drives the body with zero linear motion and a rotation of 150
                                // degrees, converted to radians, about the Y axis.
                                SimpleTransformController controller = new SimpleTransformController(
                                    this, merryGoRound.Body,
                                    Vector3.Zero,
                                    new Vector3(0, MathHelper.ToRadians(150), 0));

                                // Marks every static level shape as non-collidable with the ride,
                                // so it turns in place without hitting the level geometry.
                                foreach (CollisionShape shape in model.collisionShapes)
                                    merryGoRound.Body.Handle.CollisionSkin.NonCollidables.Add(shape.Handle);
                            }
                        }
                    }
                }
            }

            Memory.DoGarbageCollection();
        }

        /// <summary>
        /// Runs physics alone for two seconds of simulated time in fixed steps; a step of 1/60
        /// second would give 120 updates. It needs physics to be enabled.
        /// </summary>
        public void DoPhysicsWarmUp()
        {
            for (float time = 0; time < 2; time += SimulationLoop.StepTime)
            {
                physicsContext.Update(SimulationLoop.StepTime);
            }
        }

        public void PrepareForDraw()
        {
            // Replacing null with empty arrays lets the loops below and later drawing code run
            // without null checks.
            if (model.layers == null)
                model.layers = new WorldLayer[] { };

            if (model.surfaces == null)
                model.surfaces = new WorldSurface[] { };

            foreach (WorldLayer layer in model.layers)
            {
                if (layer.material.water)
                    HasSomeWaterLayers = true;
            }

            // If several layers contain a surface named with obj_turbo_arrow, the last one found
            // is kept.
            foreach (WorldLayer layer in model.layers)
            {
                foreach (WorldSurface surface in layer.surfaces)
                {
                    if (surface.name.Contains("obj_turbo_arrow"))
                        turboArrowLayer = layer;
                }
            }

            Update(0);
            // Merges the objects created during loading into the live list before the renderer
            // cache is built.
            Synchronize();

            if (sceneRenderer.skyDomeRenderer != null)
            {
                // Snow, rain and fog turn the sky dome's sunny look off; any other weather turns
                // it on.
                if (weather == SceneWeather.Snowy || weather == SceneWeather.Rainy ||
                        weather == SceneWeather.Foggy)
                    sceneRenderer.skyDomeRenderer.SetSunnyWeather(false);
                else
                    sceneRenderer.skyDomeRenderer.SetSunnyWeather(true);
            }

            sceneRenderer.UpdateCache();
        }

        public void Synchronize()
        {
            if (IsDisposed)
                return;

            // Removals run before additions and also cancel pending adds, so an object registered
            // and unregistered in the same frame never becomes live.
            if (objectsToRemove.Count > 0)
            {
                foreach (SceneObject o in objectsToRemove)
                {
                    objectsToAdd.Remove(o);
                    objects.Remove(o);
                }
                objectsToRemove.Clear();
            }

            if (objectsToAdd.Count > 0)
            {
                foreach (SceneObject o in objectsToAdd)
                {
                    objects.Add(o);
                }
                objectsToAdd.Clear();
            }

            // After the merge, each live object syncs, followed by the renderer, AI and particle
            // systems.
            foreach (SceneObject o in objects)
            {
                o.Synchronize();
            }

            if (sceneRenderer != null)
                sceneRenderer.Synchronize();

            if (aiContext != null)
                aiContext.Synchronize();

            foreach (ParticleSystem particleSystem in particleSystems)
                particleSystem.Synchronize();

            sceneRenderer.Synchronize();
        }

        public void Update(float i_elapsedTime)
        {
            if (IsDisposed)
                return;

            // Fixed-step accumulator. If StepTime were 1/60 and 0.04 seconds elapsed, ticks would
            // run while time remains: 0.0233, then 0.0067, then -0.01. That is three ticks, and
            // the -0.01 debt shortens the next frame.
            updateRemainingTime += i_elapsedTime;

            while (updateRemainingTime > 0)
            {
                updateTicks++;
                updateRemainingTime -= SimulationLoop.StepTime;
                updateElapsedTime = SimulationLoop.StepTime;

                updateTime += updateElapsedTime;

                if (physicsContext != null)
                    physicsContext.Update(updateElapsedTime);
                if (aiContext != null)
                    aiContext.Update(updateElapsedTime);
                if (sceneRenderer != null)
                    sceneRenderer.Update(updateElapsedTime);

                // Uses an index loop; objects registered during a tick land in objectsToAdd, so
                // this list keeps its length until Synchronize.
                for (int i = 0; i < objects.Count; i++)
                {
                    objects[i].Update(updateElapsedTime);
                }

                foreach (ParticleSystem particleSystem in particleSystems)
                    particleSystem.Update(updateElapsedTime);
            }
        }

        #region Useful

        /// <summary>
        /// Builds height rows of width boxes along the transform's right axis, spaced by the
        /// model's bounding-box size. With width 4 and a box width of 1, the offsets are -2, -1, 0
        /// and 1. The objects are created here but not kept.
        /// </summary>
        public void CreateBoxWall(Model boxModel, Transform transform, int width,
                int height, float i_mass)
        {
            float modelWidth, modelHeight, restWidth;
            modelWidth = (boxModel.aabb.Max.X - boxModel.aabb.Min.X);
            modelHeight = (boxModel.aabb.Max.Y - boxModel.aabb.Min.Y);

            restWidth = modelWidth * width;

            for (int i = 0; i < height; i++)
            {
                for (int w = 0; w < width; w++)
                {
                    Transform t = new Transform();
                    t.Position = transform.Position +
                        transform.Right * ((float)w * modelWidth - restWidth / 2f) + 
                        transform.Up * (float)i * modelHeight;
                    t.Rotation = transform.Rotation;

                    new RigidObject(this, t, boxModel, i_mass);
                }
            }
        }

        public void CreateBoxPyramid(Model boxModel, Transform transform, int width,
                int height, float i_mass)
        {
            float modelWidth, modelHeight, restWidth;
            modelWidth = (boxModel.aabb.Max.X - boxModel.aabb.Min.X);
            modelHeight = (boxModel.aabb.Max.Y - boxModel.aabb.Min.Y);

            for (int i = 0; i < height; i++)
            {
                // Each row holds one box fewer than the row below, and a row whose count reaches
                // zero or less adds nothing. With width 3 and a box width of 1, row 0 is at -1.5,
                // -0.5 and 0.5, row 1 at -1 and 0, and row 2 at -0.5.
                int n = width - i;
                restWidth = modelWidth * n;

                for (int w = 0; w < n; w++)
                {
                    Transform t = new Transform();
                    t.Position = transform.Position +
                        transform.Right * ((float)w * modelWidth - restWidth / 2) +
                        transform.Up * (float)i * modelHeight;
                    t.Rotation = transform.Rotation;

                    new RigidObject(this, t, boxModel, i_mass);
                }
            }
        }

        public void CreateRope(Model model, Transform transform,
                int segments, float i_mass)
        {
            float modelHeight;
            modelHeight = (model.aabb.Max.Y - model.aabb.Min.Y);

            RigidObject lastObject = null;

            for (int i = 0; i < segments; i++)
            {
                Transform t = new Transform();
                t.Position = transform.Position + 
                    transform.Down * (float)i * modelHeight;
                t.Rotation = transform.Rotation;

                RigidObject currentObject = new RigidObject(this, t, model, i_mass);

                // The first segment is made immovable as the anchor. Each later segment, one model
                // height further down, is hinged to the one above it about the transform's right
                // axis.
                if (lastObject == null)
                {
                    currentObject.Body.Handle.Immovable = true;
                }
                else
                {
                    HingeJoint h = new HingeJoint(physicsContext.Handle);
                    h.Initialise(lastObject.Body.Handle, currentObject.Body.Handle,
                        transform.Right, new Vector3(0.5f, -0.5f, 0),
                        0.5f, 90, 90, 0, 0.2f);

                    h.EnableController();
                    h.EnableHinge();
                }

                lastObject = currentObject;
            }
        }

        /// <summary>
        /// Points every avatar at the same scene object.
        /// </summary>
        public void SetAvatarsTarget(SceneObject target)
        {
            for (int i = 0; i < AvatarObjects.Count; i++)
            {
                AvatarObjects[i].SetTarget(target);
            }
        }

        #endregion
    }
}
