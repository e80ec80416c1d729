/*
 * A menu screen that loads a set of pages on a background thread, adds them to the screen manager
 * and then exits itself. Load is the only way to create one. The first Update starts the thread,
 * and the Update after the thread sets finished_loading calls ExitScreen. When loadingIsSlow is
 * set, Draw shows a background, an optional centred texture, cars moving to the right and pulsing
 * text, and Synchronize moves the cars and slows every frame to roughly 30 per second.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.MenuManagement;
using Game.VideoManagement;

namespace Game.Screens
{
	internal class LoadingScreen : MenuScreen
	    {
	        private const string message = "Loading...";
	
	        // Whether to actually draw the loading screen, or just transition straight to the real UI
		    private bool loadingIsSlow;
		    /// <summary>
		    /// Update reads both flags; the loading thread sets finished_loading as its last step.
		    /// </summary>
		    private bool finished_loading;
		    private bool started_loading;
		
		    private MenuPage[] screensToLoad;
		    private float loadAnimationTimer;
		    /// <summary>
		    /// Sets the length of all three per-car arrays.
		    /// </summary>
		    private const int kCarCount = 16;
		    private Vector2[] carPositions = new Vector2[kCarCount];
		    private float[] carSpeeds = new float[kCarCount];
		
		    private Texture2D backgroundTexture;
		    private Texture2D textureToShow;
		    private Texture2D[] carTextures = new Texture2D[kCarCount];
		
		    private Thread loadingContentThread;
		
		    /// <summary>
		    /// Private, so Load creates every instance and adds it to the screen manager. An
		    /// optional texture is loaded here, at construction.
		    /// </summary>
		    private LoadingScreen(bool loadingIsSlow, MenuPage[] screensToLoad, string i_textureToShow, PlayerIndex? i_controllingPLayer)
		    : base(null, null, i_controllingPLayer)
		    {
		        this.loadingIsSlow = loadingIsSlow;
		        this.screensToLoad = screensToLoad;
		        
		        finished_loading = false;
		        started_loading = false;
		
		        if(i_textureToShow != null)
		        {
		            textureToShow = Globals.contentManager.Load<Texture2D>(i_textureToShow);
		        }
		    }
				    
		    /// <summary>
		    /// The loading screen coordinates transitions between the exiting
		    /// screen and the new screen.
		    /// </summary>
		    public static void Load(bool loadingIsSlow, PlayerIndex? controllingPlayer, string i_textureToShow, params MenuPage[] screensToLoad)
		    {
		        // Null entries in screensToLoad are allowed; the loading thread skips them.
		        Globals.screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad, i_textureToShow, controllingPlayer));
		    }
		
		    public override void LoadContent()
		    {
		        backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
		        
		        for(int i = 0; i < carPositions.Length; i++)
		        {
		            // Any value other than 0, 1 or 2 picks the last texture.
		            int randomType = RandomGenerator.RandomInt(0, 3);
		            
		            if(randomType == 0)
		            {
		                carTextures[i] = Globals.contentManager.Load<Texture2D>("textures/menu_car_cama");
		            }
		            else if(randomType == 1)
		            {
		                carTextures[i] = Globals.contentManager.Load<Texture2D>("textures/menu_car_proto");
		            }
		            else if(randomType == 2)
		            {
		                carTextures[i] = Globals.contentManager.Load<Texture2D>("textures/menu_car_maggiolone");
		            }
		            else
		            {
		                carTextures[i] = Globals.contentManager.Load<Texture2D>("textures/menu_car_suv");
		            }
		            
		            // Cars start staggered to the left by half the safe width each: with Left 64
		            // and Width 1280, car 0 starts at 64 and car 2 at -1216.
		            carPositions[i].X = (float)(Globals.safeViewport.Left - Globals.safeViewport.Width*0.5*i);
		            // The random Y keeps the whole car texture inside the safe area vertically.
		            carPositions[i].Y = (float)(Globals.safeViewport.Top + RandomGenerator.RandomFloat()*(Globals.safeViewport.Height - carTextures[i].Height));
		            // Speeds are in pixels per second, between a tenth and a half of the safe
		            // width: for a width of 1280, from 128 to 640.
		            carSpeeds[i] = MathHelper.Clamp(RandomGenerator.RandomFloat() * Globals.safeViewport.Width, Globals.safeViewport.Width / 10, Globals.safeViewport.Width / 2);
		        }
		    }
		
		    // Start the thread to load the screens in.
		    private void StartLoadingProcess()
		    {
		        // This is set before the thread is created, so a later Update cannot start a
		        // second thread.
		        started_loading = true;
		        
		        // a new thread is started, so we can load the screens in the background while the screen draws that loading animation
		        this.loadingContentThread = new Thread(delegate()
		        {
			        // All resources are loaded in the loadingContentThread, and nothing else is loaded in any other thread.
			        Thread.CurrentThread.SetProcessorAffinity(5);
			        
			        foreach(MenuPage i_screen in screensToLoad)
			        {
				        if(i_screen != null)
				        {
					        i_screen.LoadContent();
					        // Each page is marked loaded right after its own LoadContent, before
					        // any page is added to the manager.
					        i_screen.IsLoaded = true;
                        }
			        }
			
			        // Once the load has finished, we push all pages into the global screen manager
			        foreach(MenuPage i_screen in screensToLoad)
			        {
				        if(i_screen != null)
				        {
					        // Pages are added only after every page has loaded, in the order they
					        // were given.
					        Globals.screenManager.AddScreen(i_screen);
				        }
			        }
			
			        Globals.game.ResetElapsedTime(); // fix upscaled time on first screen
			        
			        this.loadingContentThread = null;
			        // This is set last, so the loading screen exits only after the pages have been
			        // added.
			        finished_loading = true;
		        });
                
                this.loadingContentThread.Name = "Loading Thread";
                this.loadingContentThread.Priority = ThreadPriority.Highest;
                this.loadingContentThread.Start();
		    }
		
		    /// <summary>
		    /// The loading thread starts on the first call. Once it has finished, each call asks
		    /// this screen to exit.
		    /// </summary>
		    public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
		    {
		        base.Update(otherScreenHasFocus, coveredByOtherScreen);
		        
		        if(!started_loading)
		        {
		            StartLoadingProcess();
		        }
		        
		        if(finished_loading)
		        {
		            ExitScreen();
		        }
		    }
		
		    /// <summary>
		    /// When loadingIsSlow is false nothing is drawn, so the screen moves straight to the
		    /// loaded pages.
		    /// </summary>
		    public override void Draw()
		    {
		        if(loadingIsSlow)
		        {
			        SpriteBatch spriteBatch = Globals.spriteBatch;
			        SpriteFont font = Globals.screenManager.MenuTitleFont;
			
			        loadAnimationTimer += Globals.elapsedTime;
			
			        Vector2 textSize = font.MeasureString(message);
			        // Centres the text on the point 95% across and 95% down the safe area.
			        Vector2 textPosition = new Vector2(Globals.safeViewport.Left + Globals.safeViewport.Width * 0.95f,
			                                           Globals.safeViewport.Top + Globals.safeViewport.Height * 0.95f) - textSize / 2;
			
			        // Pulsate the screen while loading.
			        Color pulsateColor = Color.Lerp(Color.White, new Microsoft.Xna.Framework.Graphics.Color(255, 51, 0, 0), 0.5f + 0.5f * MathUtils.Sin(10 * loadAnimationTimer));
			        // Both colours take the screen's transition alpha, so everything fades in and
			        // out with the screen.
			        pulsateColor.A = TransitionAlpha;
			        Color bgTextureColor = new Color(255, 255, 255, TransitionAlpha);
			
			        Viewport viewport = Globals.graphicsDevice.Viewport;
			        Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
			
			        spriteBatch.Begin();
			        spriteBatch.Draw(backgroundTexture, fullscreen, bgTextureColor);
			        
			        if(textureToShow != null)
			        {
			            spriteBatch.Draw(textureToShow, new Vector2(Globals.safeViewport.Center.X - textureToShow.Width/2, Globals.safeViewport.Center.Y - textureToShow.Height/2), new Color(255, 255, 255, TransitionAlpha));
			        }
			
			        for(int i = 0; i < carPositions.Length; i++)
			        {
			            spriteBatch.Draw(carTextures[i], carPositions[i], bgTextureColor);
			        }
			        
			        Globals.videoManager.DrawShadowedString(message, font, textPosition, 1, pulsateColor);
			        
			        spriteBatch.End();
			        
			        base.Draw();
			    }
		    }
		
		    /// <summary>
		    /// Left empty so input is ignored while loading.
		    /// </summary>
		    public override void HandleInput(InputState input)
		    {
		    }
		
		    public override void Synchronize()
		    {
		        base.Synchronize();
		
		        if(loadingIsSlow)
		        {
			        float dt = Globals.elapsedTime;
			        for(int i = 0; i < carPositions.Length; i++)
			        {
			            // Cars only move right and never wrap, so each one crosses the screen
			            // once.
			            carPositions[i].X += carSpeeds[i] * dt;
			        }
			
			        // The update thread sleeps 33 ms here while the screen is shown or
			        // transitioning on, and the main thread waits for that thread every frame, so
			        // each frame lasts at least that long.
			        if(ScreenState != ScreenState.Hidden && ScreenState != ScreenState.TransitionOff)
			        {
			            Thread.Sleep(33);
			        }
                }
		    }
	}
}
