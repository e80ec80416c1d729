/*
 * Sets up the graphics device from user settings and draws each frame through the screen manager,
 * while counting frames and measuring frames per second. Initialize reads the full-screen or
 * windowed size and vsync, creates the GraphicsDeviceManager, and stores the device, title-safe
 * area, full-screen quad drawer and SpriteBatch in Globals for the rest of the game. All
 * DrawSprite and DrawString helpers go to that shared SpriteBatch, so they must be called between
 * its Begin and End. ModelInstance pairs a model with a transform and keeps world-space bounds for
 * it.
 */
using System;
using Game.SceneManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Model = Game.SceneManagement.Model;

namespace Game.VideoManagement
{
	#region VideoManager
	public class VideoManager
	{
		/// <summary>
		/// Total frames drawn since start; never reset.
		/// </summary>
		public int frames;
		/// <summary>
		/// Frames per second, recomputed about once a second by UpdateFps.
		/// </summary>
		public float fps;
		/// <summary>
		/// Time of the last fps sample; framesDoneFromCheckTime counts frames drawn since then.
		/// </summary>
		private float fpsCheckTime;
		private int framesDoneFromCheckTime;

		// settable rendering states
		public float Saturation;
		public float Hue;
		public float Brightness = 1.0f;
		public float Contrast = 1.0f;
		
		public VideoManager()
		{
		}

		public void Initialize()
		{
			// graphics
			bool fullScreen = Globals.settings.GetBool( "v_fullscreen" );
			// Size and vsync come from either the full-screen or the windowed settings group,
			// depending on v_fullscreen.
			int backBufferWidth = fullScreen ? Globals.settings.GetInt( "v_fullscreen_width" ) : Globals.settings.GetInt( "v_windowed_width" );
			int backBufferHeight = fullScreen ? Globals.settings.GetInt( "v_fullscreen_height" ) : Globals.settings.GetInt( "v_windowed_height" );
			if ( !fullScreen )
			{
				Globals.settings.GetInt( "v_windowed_msaa" );
			}
			else
			{
				Globals.settings.GetInt( "v_fullscreen_msaa" );
			}
			bool vsync = fullScreen ? Globals.settings.GetBool( "v_fullscreen_vsync" ) : Globals.settings.GetBool( "v_windowed_vsync" );
			Globals.graphicsDeviceManager = new GraphicsDeviceManager( Globals.game );
			// Requires at least shader model 2.0 for both vertex and pixel shaders.
			Globals.graphicsDeviceManager.MinimumVertexShaderProfile = ShaderProfile.VS_2_0;
			Globals.graphicsDeviceManager.MinimumPixelShaderProfile = ShaderProfile.PS_2_0;
			Globals.graphicsDeviceManager.SynchronizeWithVerticalRetrace = vsync;
			Globals.graphicsDeviceManager.IsFullScreen = fullScreen;
			Globals.graphicsDeviceManager.PreferMultiSampling = false;
			Globals.graphicsDeviceManager.PreferredBackBufferWidth = backBufferWidth;
			Globals.graphicsDeviceManager.PreferredBackBufferHeight = backBufferHeight;
			// The handler is attached before ApplyChanges so it runs when the device is created.
			Globals.graphicsDeviceManager.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>( PreparingDeviceSettings );
			Globals.graphicsDeviceManager.ApplyChanges();
			Globals.graphicsDevice = Globals.graphicsDeviceManager.GraphicsDevice;
			Globals.defaultDepthStencilBuffer = Globals.graphicsDevice.DepthStencilBuffer;

			// Title-safe area of the viewport, for placing HUD elements away from the screen
			// edges.
			Globals.safeViewport = Globals.graphicsDevice.Viewport.TitleSafeArea;
			Globals.fullscreenQuadDrawer = new FullScreenQuad();

			Globals.spriteBatch = new SpriteBatch( Globals.graphicsDevice );
		}

		private void PreparingDeviceSettings( object sender, PreparingDeviceSettingsEventArgs e )
		{
			// Applies the size of the full-screen or windowed settings group, as Initialize chose
			// it, and turns multisampling off.
			bool fullScreen = Globals.settings.GetBool( "v_fullscreen" );
			int backBufferWidth = fullScreen ? Globals.settings.GetInt( "v_fullscreen_width" ) : Globals.settings.GetInt( "v_windowed_width" );
			int backBufferHeight = fullScreen ? Globals.settings.GetInt( "v_fullscreen_height" ) : Globals.settings.GetInt( "v_windowed_height" );
			e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = backBufferWidth;
			e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = backBufferHeight;
			e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
			e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.None;
		}

		public void LoadContent()
		{
		}

		private void UpdateFps()
		{
			float currentTime = Globals.time;
			float fpsTimer = ( currentTime - fpsCheckTime );
			framesDoneFromCheckTime++;

			// Once more than one unit of Globals.time has passed, fps is frames divided by elapsed
			// time; for example 61 frames over 1.02 gives about 59.8, and then the sample
			// restarts.
			if ( fpsTimer > 1.0f )
			{
				fps = framesDoneFromCheckTime / fpsTimer;
				fpsCheckTime = Globals.time;
				framesDoneFromCheckTime = 0;
			}
		}

		public void Draw()
		{
			frames++;

			// Screens draw first; UpdateFps then counts this frame.
			Globals.screenManager.Draw();

			UpdateFps();
		}

		public void DrawSprite( Texture2D texture, int x, int y, int width, int height, Color color )
		{
			// Stretches the texture to fill the given rectangle.
			Globals.spriteBatch.Draw( texture, new Rectangle( x, y, width, height ), color );
		}

		public void DrawSprite( Texture2D texture, Vector2 pos, int width, int height, Color color )
		{
			// The int casts truncate the position to whole pixels.
			Globals.spriteBatch.Draw( texture, new Rectangle( (int)pos.X, (int)pos.Y, width, height ), color );
		}

		public void DrawSprite( Texture2D texture, Vector2 pos, Vector2 size, Color color )
		{
			Globals.spriteBatch.Draw( texture, new Rectangle( (int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y ), color );
		}

		public void DrawString( string text, SpriteFont font, float x, float y, float scale )
		{
			DrawString( text, font, new Vector2( x, y ), scale, Color.White );
		}

		public void DrawString( string text, SpriteFont font, float x, float y, float scale, Color color )
		{
			DrawString( text, font, new Vector2( x, y ), scale, color );
		}

		public void DrawString( string text, SpriteFont font, Vector2 position, float scale )
		{
			DrawString( text, font, position, scale, Color.White );
		}

		public void DrawString( string text, SpriteFont font, Vector2 position, float scale, Color color )
		{
			// Rotation 0, origin at top-left and layer depth 0; scale multiplies the font's own
			// size.
			Globals.spriteBatch.DrawString( font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0 );
		}

		public void DrawShadowedString( string text, SpriteFont font, float x, float y, float scale )
		{
			DrawShadowedString( text, font, new Vector2( x, y ), scale, Color.White );
		}

		public void DrawShadowedString( string text, SpriteFont font, float x, float y, float scale, Color color )
		{
			DrawShadowedString( text, font, new Vector2( x, y ), scale, color );
		}

		public void DrawShadowedString( string text, SpriteFont font, Vector2 position, float scale )
		{
			DrawShadowedString( text, font, position, scale, Color.White );
		}

		public void DrawShadowedString( string text, SpriteFont font, Vector2 position, float scale, Color color )
		{
			// The shadow is a black copy 2 pixels right and down that keeps the text's alpha, so
			// fading text fades its shadow too; it is drawn first so the colored text sits over
			// it.
			Globals.spriteBatch.DrawString( font, text, position + new Vector2( 2, 2 ), new Color( 0, 0, 0, color.A ), 0, Vector2.Zero, scale, SpriteEffects.None, 0 );
			Globals.spriteBatch.DrawString( font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0 );
		}
	}
	#endregion // End of Class VideoManager
	#region ModelInstance
	public class ModelInstance
	{
		public ModelRenderData renderData;
		public Model model;
		/// <summary>
		/// World-space bounding sphere and box, refreshed only by SetTransform.
		/// </summary>
		public BoundingSphere aabs;
		public BoundingBox aabb;
		private Transform transform;

		public ModelInstance( Model i_model )
		{
			model = i_model;
		}

		/// <summary>
		/// Transforms the model's local bounds by the transform's current world matrix; later
		/// changes to the transform do not reach the stored bounds until this is called again.
		/// </summary>
		public void SetTransform( Transform i_transform )
		{
			transform = i_transform;
			Matrix world = transform.WorldMatrix;
			MathUtils.TransformBoundingBox( ref world, ref model.aabb, out aabb );
			MathUtils.TransformBoundingSphere( ref world, ref model.aabs, out aabs );
		}
	}
	#endregion // End of Class ModelInstance
}
