// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Game: the host loop. Run() initializes the game (Initialize,
// which loads content), then runs frames until Exit(): each frame calls Update with the elapsed time (the
// real time since the last frame, or TargetElapsedTime when IsFixedTimeStep), then, if BeginDraw() returns
// true, Draw and EndDraw (which presents), then sleeps to about TargetElapsedTime. Tick() runs one frame
// without sleeping (initializing first if needed), for tests; Tick(elapsed) gives that frame a set elapsed time. No frame runs after Exit(). Exit() raises OnExiting/Exiting once.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private readonly GameServiceContainer services = new GameServiceContainer();
        private readonly GameComponentCollection components = new GameComponentCollection();
        private readonly HashSet<GameComponent> initializedComponents = new HashSet<GameComponent>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly GameTime gameTime = new GameTime();
        private TimeSpan lastFrameTime = TimeSpan.MinValue;
        private bool initialized;
        private bool exitRequested;

        // The assembly of the running game's class, whose title names the storage folder.
        internal static volatile System.Reflection.Assembly TitleAssembly;

        public Game()
        {
            TitleAssembly = GetType().Assembly;
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            IsFixedTimeStep = true;
        }

        public event EventHandler<EventArgs> Exiting;

        public GameServiceContainer Services
        {
            get { return services; }
        }

        public GameComponentCollection Components
        {
            get { return components; }
        }

        public TimeSpan TargetElapsedTime { get; set; }

        public bool IsFixedTimeStep { get; set; }

        public bool IsActive
        {
            get { return true; }
        }

        public void Run()
        {
            EnsureInitialized();
            while (!exitRequested)
            {
                TimeSpan start = clock.Elapsed;
                Frame(null);
                TimeSpan remaining = TargetElapsedTime - (clock.Elapsed - start);
                if (!exitRequested && remaining > TimeSpan.Zero)
                {
                    Thread.Sleep(remaining);
                }
            }
        }

        public void Tick()
        {
            Tick(null);
        }

        // Stand-in (tests): one frame that is given this elapsed game time, whatever the time step.
        public void Tick(TimeSpan? elapsedGameTime)
        {
            EnsureInitialized();
            if (!exitRequested)
            {
                Frame(elapsedGameTime);
            }
        }

        public void Exit()
        {
            if (exitRequested)
            {
                return;
            }
            exitRequested = true;
            OnExiting(this, EventArgs.Empty);
        }

        public void ResetElapsedTime()
        {
            lastFrameTime = clock.Elapsed;
        }

        private void EnsureInitialized()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
                lastFrameTime = clock.Elapsed;
            }
        }

        private void Frame(TimeSpan? elapsed)
        {
            TimeSpan now = clock.Elapsed;
            TimeSpan real = lastFrameTime == TimeSpan.MinValue ? TimeSpan.Zero : now - lastFrameTime;
            lastFrameTime = now;
            gameTime.ElapsedGameTime = elapsed ?? (IsFixedTimeStep ? TargetElapsedTime : real);

            Update(gameTime);
            if (!exitRequested && BeginDraw())
            {
                Draw(gameTime);
                EndDraw();
            }
        }

        private void InitializeComponents()
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (initializedComponents.Add(components[i]))
                {
                    components[i].Initialize();
                }
            }
        }

        protected virtual void Initialize()
        {
            InitializeComponents();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            // Components added after Initialize are initialized before their first update.
            InitializeComponents();
            GameComponent[] current = new GameComponent[components.Count];
            components.CopyTo(current, 0);
            foreach (GameComponent component in current)
            {
                if (component.Enabled)
                {
                    component.Update(gameTime);
                }
            }
        }

        protected virtual bool BeginDraw()
        {
            return true;
        }

        protected virtual void Draw(GameTime gameTime)
        {
            GameComponent[] current = new GameComponent[components.Count];
            components.CopyTo(current, 0);
            foreach (GameComponent component in current)
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                {
                    drawable.Draw(gameTime);
                }
            }
        }

        protected virtual void EndDraw()
        {
            GraphicsDeviceManager manager = services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;
            if (manager != null && manager.GraphicsDevice != null)
            {
                manager.GraphicsDevice.Present();
            }
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
            EventHandler<EventArgs> handler = Exiting;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (GameComponent component in components)
                {
                    component.Dispose();
                }
            }
        }
    }
}
