/*
 * Hosts the game and runs every frame on two threads. The constructor puts each manager into
 * Globals, and Initialize sets them up and starts the update thread. The main thread's Update
 * pumps gamer services and input events, then releases the update thread to run its update phase
 * while the main thread draws. After drawing, the main thread lets the update thread synchronize
 * visual state while it presents, then blocks until that thread signals the end of the frame.
 * BeginDraw returns false, so drawing happens only inside Update. StartExitProcess lets the
 * screens exit first and calls Exit one second later.
 */
using System;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Game.AudioManagement;
using Game.AvatarManagement;
using Game.ContentManagement;
using Game.InputManagement;
using Game.MenuManagement;
using Game.ProfileManagement;
using Game.Screens;
using Game.GameManagement;
using Game.SceneManagement;
using Game.StorageManagement;
using Game.VideoManagement;

namespace Game
{
    public class Main : Microsoft.Xna.Framework.Game
    {
        // Operation options
        private bool multithreaded = true;
        
        /// <summary>
        /// Runs UpdateThreadMain; OnExiting aborts it.
        /// </summary>
        private Thread updateThread;
        /// <summary>
        /// These are the per-frame handshake between the two threads, each set once per frame in
        /// this order: start update, start sync, update ended. Being auto-reset, each Set releases
        /// exactly one WaitOne and then clears itself.
        /// </summary>
        private AutoResetEvent signalStartUpdate, signalStartSync, signalUpdateEnded;
        
        /// <summary>
        /// StartExitProcess sets these two fields. Update calls Exit once Globals.time is more than
        /// one second past ExitingTime.
        /// </summary>
        private bool IsExiting = false;
        private float ExitingTime = 0;
        
        public Main()
        {
            // Only the first AssemblyTitleAttribute is used; if there is none, Globals.GameName is
            // left as it was.
            object[] titleAttributes = typeof(Main).Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            
            if(titleAttributes != null && titleAttributes.Length > 0)
            {
                Globals.GameName = ((AssemblyTitleAttribute)titleAttributes[0]).Title;
            }
            
            // With a variable time step, Update runs once per frame with the real elapsed time,
            // which Update then clamps.
            IsFixedTimeStep = false;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);
            
            // Every subsystem reaches the managers through Globals, including code running on the
            // update and loading threads.
            Globals.game = this;
            Globals.contentManager = new ContentTracker(Services, "Content");
            Globals.settings       = new Settings();
            Globals.videoManager   = new VideoManager();
            Globals.audioManager   = new AudioManager();
            Globals.inputManager   = new InputManager();
            Globals.screenManager  = new MenuManager();
            Globals.materialManager  = new MaterialManager();
            Globals.preloader      = new Preloader();
            Globals.gameManager    = new GameManager();
            Globals.profileManager = new ProfileManager();
            Globals.avatarModelManager = new AvatarModelManager();
            Globals.storageManager     = new StorageManager();
            // Cancelling the device selector and losing the device both get the Force response, so
            // the storage manager handles the two cases the same way.
            Globals.storageManager.DeviceSelectorCanceled += delegate(object s, StorageDeviceEventArgs e)
            {
                e.EventResponse = StorageDeviceSelectorEventResponse.Force;
            };

            Globals.storageManager.DeviceDisconnected += delegate(object s, StorageDeviceEventArgs e)
            {
                e.EventResponse = StorageDeviceSelectorEventResponse.Force;
            };

            // base.Update drives this component, which is why Update calls base.Update before the
            // Guide or profile data is used.
            Components.Add(new GamerServicesComponent(this));
        }
        
        /// <summary>
        /// Defaults are applied first, so the values that settings.xml supplies replace them.
        /// </summary>
        public void LoadSettings()
        {
            Globals.settings.LoadDefaultSettings();
            Globals.settings.Load("settings.xml");
        }

        /// <summary>
        /// base.Initialize calls LoadContent, so the managers above are initialized before any
        /// content loads. The avatar manager and the update thread start only after content exists.
        /// </summary>
        protected override void Initialize()
        {
            LoadSettings();
            
            Globals.videoManager.Initialize();
            Globals.audioManager.Initialize();
            Globals.inputManager.Initialize();
            Globals.gameManager.Initialize();
            Globals.profileManager.Initialize();
            
            base.Initialize();
            // call base AFTER our init because it calls LoadContent
            // and Effects seem to fail otherwise

            Globals.avatarModelManager.Initialize();
            
            if(multithreaded)
            {
                signalStartUpdate = new AutoResetEvent(false);
                signalStartSync = new AutoResetEvent(false);
                signalUpdateEnded = new AutoResetEvent(false);
                // The thread starts at once but blocks on signalStartUpdate until the first Update
                // sets it.
                updateThread = new Thread(new ThreadStart(UpdateThreadMain));
                updateThread.Name = "Update Thread";
                updateThread.Priority = ThreadPriority.Normal;
                updateThread.Start();
            }
        }

        protected override void LoadContent()
        {
            Globals.gameManager.LoadContent();
            Globals.videoManager.LoadContent();
            Globals.screenManager.LoadContent();
            
            Globals.screenManager.AddScreen(new LogoScreen(null));
            
            base.LoadContent();
        }

        /// <summary>
        /// Loops forever, one frame per pass: it waits for the update signal, updates the managers,
        /// waits for the sync signal, synchronizes, then signals the end of the frame. The thread
        /// only stops when it is aborted.
        /// </summary>
        void UpdateThreadMain()
        {
            // Pins this thread to hardware thread 3 on the Xbox 360.
            Thread.CurrentThread.SetProcessorAffinity(3);
            
            while(true)
            {
                //
                // Step 1: no blocking calls. Synchronize to the main thread
                //
                signalStartUpdate.WaitOne();
                Thread.MemoryBarrier();

                // Exceptions are swallowed so the loop always reaches the later waits and
                // signalUpdateEnded.Set; without that, the main thread would block forever in
                // Update.
                try
                {
                    // UPDATE TIME: game and input states are updated asynchronously
                    Globals.avatarModelManager.Update();
                    Globals.inputManager.Update();
                    Globals.profileManager.Update();

                    Globals.storageManager.Update();
                    Globals.audioManager.Update();
                    Globals.screenManager.Update();
                }
                catch(Exception)
                {
                }

                //
                // Step 3: wait for the Synchronize step to start
                //
                signalStartSync.WaitOne();
                // This phase starts only after the main thread has finished Draw, so Synchronize
                // can change visual state without racing the drawing code.
                try
                {
                    Thread.MemoryBarrier();
                    // We need to force a "Refresh" of the IsTrialMode result here, because
                    // the Guide may have changed its own value, and we would get the previous
                    // value stored internally.
                    Globals.IsTrialMode = Guide.IsTrialMode;

                    // SYNCHRONIZE: game and input state are synched, visual state is updated
                    Globals.avatarModelManager.Synchronize();
                    Globals.screenManager.Synchronize();
                    Globals.audioManager.Synchronize();
                    Globals.profileManager.Synchronize();
                }
                catch(Exception)
                {
                }

                // Releases the main thread, which is waiting at the end of Update.
                signalUpdateEnded.Set();
            }
        }
        
        /// <summary>
        /// Sets the frame timing, pumps gamer services and input events, hands off to the update
        /// thread, draws, allows the sync phase, presents, and waits for the update thread to
        /// finish.
        /// </summary>
        protected override void Update(GameTime i_time)
        {
            // The step is clamped to 0.1 s, so a 0.5 s stall advances Globals.time by only 0.1.
            Globals.elapsedTime = Math.Min((float)i_time.ElapsedGameTime.TotalSeconds, 0.1f);
            Globals.time += Globals.elapsedTime;
            
            try
            {
                base.Update(i_time); // this calls gameservices update
                
                Globals.inputManager.UpdateEvents();
            }
            catch(Exception)
            {
            }
            
            // From here the update thread's update phase runs at the same time as the drawing
            // below.
            signalStartUpdate.Set();
            
            // DRAW TIME, in the main thread: read synched game and input states, draw stuff
            try
            {
                Globals.videoManager.Draw();
                
                base.Draw(i_time);
            }
            catch(Exception)
            {
            }
            
            // Drawing is finished, so the update thread may now write synchronized visual state.
            signalStartSync.Set();
            
            try
            {
                // BeginDraw returns false, so the framework never presents; this call is the only
                // Present.
                Globals.graphicsDevice.Present();
            }
            catch(Exception)
            {
            }
            
            // WAIT for both threads to finish
            signalUpdateEnded.WaitOne();
            
            if(IsExiting && Globals.time > ExitingTime + 1.0f)
                Exit();
        }

        protected override bool BeginDraw()
        {
            // Returning false keeps the framework from drawing and presenting on its own;
            // drawing and presenting are done in Update.
            return false;
        }

        /// <summary>
        /// Stops the update thread, which is usually blocked in WaitOne, and the avatar manager's
        /// thread if one exists.
        /// </summary>
        protected override void OnExiting(System.Object sender, EventArgs args)
        {
            if(updateThread != null)
            {
                updateThread.Abort();
            }
            
            if(Globals.avatarModelManager.thread != null)
            {
                Globals.avatarModelManager.thread.Abort();
            }
        }
        
        /// <summary>
        /// Does nothing while the Guide is showing, and ignores any exception from opening the
        /// message box.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            if(Guide.IsVisible)
            {
                return;
            }
            
            try
            {
                Guide.BeginShowMessageBox("Error", message, new string[]{"Ok"}, 0, MessageBoxIcon.Error, null, null);
            }
            catch(Exception)
            {
            }
        }
        
        /// <summary>
        /// Uses player one when no player is given. Before opening the marketplace it checks that
        /// the player's profile slot is signed in and that the gamer may purchase content, and
        /// shows an error box otherwise.
        /// </summary>
        public void ShowMarketPlace(PlayerIndex? player)
        {
            if(Guide.IsVisible)
            {
                return;
            }
            
            try
            {
                PlayerIndex index = player ?? PlayerIndex.One;
                Profile profile = Globals.profileManager.profile[(int)index];
                
                if(profile == null)
                {
                    Guide.BeginShowMessageBox(index, "MarketPlace", "You must be signed in to purchase content", new string[]{ "Back" }, 0, MessageBoxIcon.Error, null, null);
                }
                else if(profile.gamer.Privileges.AllowPurchaseContent == false)
                {
                    Guide.BeginShowMessageBox(index, "MarketPlace", "You are not allowed to purchase content", new string[]{ "Back" }, 0, MessageBoxIcon.Error, null, null);
                }
                else
                {
                    Guide.ShowMarketplace(index);
                }
            }
            catch(Exception)
            {
            }
        }
        
        /// <summary>
        /// Records when exiting began and asks every screen to exit; Update then calls Exit once
        /// one second has passed. Without a screen manager, it exits at once.
        /// </summary>
        public void StartExitProcess()
        {
            IsExiting = true;
            ExitingTime = Globals.time;
            if(Globals.screenManager != null)
            {
                Globals.screenManager.ExitScreens();
            }
            else
            {
                Exit();
            }
        }
    }
}
