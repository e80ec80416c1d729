/*
 * Renders each camera view of a scene into its own off-screen target, then tiles those targets
 * onto the back buffer. Initialize sizes the targets from the view count and creates only the
 * effect renderers that the settings and force flags allow. Each frame the caller runs DrawView
 * for every view index. DrawView culls, draws shadows, scene, lens flare and bloom into the shared
 * rtCameraView, then composes the result into a ping or pong target. ComposeFinalView then draws
 * all views and advances frame_counter, whose parity keeps the previous frame's output available
 * as the motion blur source. Synchronize rebuilds the draw caches after model instances are added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Model = Game.SceneManagement.Model;
using System.Collections.Generic;

namespace Game.VideoManagement
{

	/// <summary>
	/// This is the main rendring component where objects, sky, bloom, shadows, lansflare, everything takes place
	/// </summary>
	public class SceneRenderer : System.IDisposable
	{
		public GraphicsDevice device;
		/// <summary>
		/// Every instance made through CreateModelInstance lands here, and the main and shadow
		/// renderers build their caches from this list in UpdateCache.
		/// </summary>
		public List<ModelInstance> modelInstances = new List<ModelInstance>();
		public bool Enabled, IsDisposed;
		/// <summary>
		/// Forwards to mainRenderer, which exists only after Initialize, so this must be set after
		/// Initialize.
		/// </summary>
		public bool EnableSkyDomeRendering { set { mainRenderer.EnableSkyDomeRendering = value; } }
		/// <summary>
		/// Runtime toggles: an effect runs only when its toggle and the matching flag fixed in
		/// Initialize are both true, so turning one on cannot start an effect whose renderer was
		/// never created.
		/// </summary>
		public bool BloomActive = true, MotionBlurActive = true, ShadowActive = true, LensFlareActive = true;
		/// <summary>
		/// MotionBlurIntensity is the weight passed to composition for the previous frame's image.
		/// TimeMultiplier scales the sky's time only, not cloud movement.
		/// </summary>
		public float MotionBlurIntensity = 0.5f, TimeMultiplier = 1.0f;
		public SceneContext scene;
		int cameraViewCount = 0;
		/// <summary>
		/// Set when a model instance is added and cleared by UpdateCache, so several additions lead
		/// to one rebuild.
		/// </summary>
		public bool MustRebuildCache = false;
		/// <summary>
		/// Counts composed frames; its parity picks which of the ping and pong arrays is written
		/// this frame, and zero means no previous frame exists for motion blur.
		/// </summary>
		int frame_counter = 0;
		/// <summary>
		/// One pair of targets per view, sized like the view and without multisampling; the current
		/// one receives the composed image and the other holds last frame's.
		/// </summary>
		public RenderTarget2D[] rtCameraViewPing;
		public RenderTarget2D[] rtCameraViewPong;
		/// <summary>
		/// Scratch target and depth buffer shared by all views in turn, where the scene is drawn
		/// before composition.
		/// </summary>
		public RenderTarget2D rtCameraView;
		public DepthStencilBuffer zbCameraView;
		public BloomEffect bloom;
		public ShadowMapRenderer shadowMapRenderer;
		public MainRenderer mainRenderer;
		public LensFlareRenderer lensFlareRenderer;
		public SkyDomeRenderer skyDomeRenderer;
		/// <summary>
		/// Fixed in Initialize from the settings and force flags; they decide which sub-renderers
		/// are created at all.
		/// </summary>
		bool BloomEnabled, MotionBlurEnabled, ShadowEnabled, LensFlareEnabled, SkyEnabled;

		/// <summary>
		/// Fills the empty bottom right quadrant when three views are shown.
		/// </summary>
		Texture2D background;

		Effect compositingEffect; //used for multiple effects together
		/// <summary>
		/// Named by a bloom digit, then a motion blur digit, with 1 meaning on; ComposeView picks
		/// one from its two flags.
		/// </summary>
		EffectTechnique compositingTechnique00;
		EffectTechnique compositingTechnique01;
		EffectTechnique compositingTechnique10;
		EffectTechnique compositingTechnique11;
		EffectParameter compositingBaseMapParameter;
		EffectParameter compositingBloomMapParameter;
		EffectParameter compositingMotionBlurMapParameter;
		EffectParameter compositingMotionBlurParameter;
		EffectParameter compositingHalfInvRenderTargetSizeParameter;
		EffectParameter compositingBloomIntensityParameter;
		EffectParameter compositingBaseIntensityParameter;
		EffectParameter compositingBloomSaturationParameter;
		EffectParameter compositingBaseSaturationParameter;
		EffectParameter compositingBrightnessParameter;
		EffectParameter compositingContrastParameter;
		EffectParameter compositingSaturationParameter;
		EffectParameter compositingHueParameter;

		public SceneRenderer(SceneContext i_scene)
		{
			scene = i_scene;
			device = Globals.graphicsDevice;
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;

			IsDisposed = true;
			foreach (RenderTarget2D rt in rtCameraViewPing)
				if (rt != null) rt.Dispose();
			foreach (RenderTarget2D rt in rtCameraViewPong)
				if (rt != null) rt.Dispose();
			if (rtCameraView != null) rtCameraView.Dispose();
			if (zbCameraView != null) zbCameraView.Dispose();
			if (zbCameraView != null) zbCameraView.Dispose();
			if (bloom != null) bloom.Dispose();
			if (shadowMapRenderer != null) shadowMapRenderer.Dispose();
			if (mainRenderer != null) mainRenderer.Dispose();
		}

		/// <summary>
		/// Must run before any draw or cache call, since it creates every target and sub-renderer
		/// those methods use. Each Force flag can only turn an effect off, never on against the
		/// settings.
		/// </summary>
		public void Initialize(int i_views, bool ForceBloomDisabled, bool ForceShadowDisabled, bool ForceMotionBlurDisabled, bool ForceLensFlareDisabled, bool ForceSkyDisabled)
		{
			cameraViewCount = i_views;
			background = Globals.contentManager.Load<Texture2D>("textures/menu_draletec");

			bool fullscreen = Globals.settings.GetBool("v_fullscreen");
			PresentationParameters pp = Globals.graphicsDevice.PresentationParameters;
			int backbufferWidth = pp.BackBufferWidth;
			int backbufferHeight = pp.BackBufferHeight;

			int msaa_value = fullscreen ? Globals.settings.GetInt("v_fullscreen_msaa") : Globals.settings.GetInt("v_windowed_msaa");
			MultiSampleType msaa;
			// Only 2 and 4 select multisampling; any other value, including the 0 that GetInt
			// returns for a missing key, gives none.
			if (msaa_value == 2)
				msaa = MultiSampleType.TwoSamples;
			else if (msaa_value == 4)
				msaa = MultiSampleType.FourSamples;
			else
				msaa = MultiSampleType.None;

			BloomEnabled = Globals.settings.GetBool("v_bloom") && !ForceBloomDisabled;
			ShadowEnabled = Globals.settings.GetBool("v_shadow") && !ForceShadowDisabled;
			MotionBlurEnabled = Globals.settings.GetBool("v_motionblur") && !ForceMotionBlurDisabled;
			LensFlareEnabled = Globals.settings.GetBool("v_lensflare") && !ForceLensFlareDisabled;
			// The sky has no setting, so only the force flag turns it off.
			SkyEnabled = !ForceSkyDisabled;

			int viewportWidth, viewportHeight;
			// View size follows the split. With a 1280x720 back buffer, one view is 1280x720, two
			// views stack at 1280x360 each, and three or four views take 640x360 quadrants. Split
			// screen also switches the game to a fixed 30 steps per second, while one view runs a
			// variable step with a 60 per second target.
			if (i_views == 1)
			{
				viewportWidth = backbufferWidth;
				viewportHeight = backbufferHeight;
				Globals.game.TargetElapsedTime = System.TimeSpan.FromSeconds(1.0 / 60.0);
				Globals.game.IsFixedTimeStep = false;
			}
			else if (i_views == 2)
			{
				viewportWidth = backbufferWidth;
				viewportHeight = backbufferHeight / 2;
				Globals.game.TargetElapsedTime = System.TimeSpan.FromSeconds(1.0 / 30.0);
				Globals.game.IsFixedTimeStep = true;
			}
			else
			{
				viewportWidth = backbufferWidth / 2;
				viewportHeight = backbufferHeight / 2;
				Globals.game.TargetElapsedTime = System.TimeSpan.FromSeconds(1.0 / 30.0);
				Globals.game.IsFixedTimeStep = true;
			}

			SurfaceFormat format = SurfaceFormat.Color;

			// Only this shared scratch target and its depth buffer are multisampled.
			rtCameraView = new RenderTarget2D(device, viewportWidth, viewportHeight, 1, format, msaa, 0, RenderTargetUsage.PlatformContents);
			zbCameraView = new DepthStencilBuffer(device, viewportWidth, viewportHeight, DepthFormat.Depth24, msaa, 0);
			rtCameraViewPing = new RenderTarget2D[i_views];
			rtCameraViewPong = new RenderTarget2D[i_views];
			for (int i = 0; i < i_views; i++)
			{
				rtCameraViewPing[i] = new RenderTarget2D(device, viewportWidth, viewportHeight, 1, format, MultiSampleType.None, 0, RenderTargetUsage.PlatformContents);
				rtCameraViewPong[i] = new RenderTarget2D(device, viewportWidth, viewportHeight, 1, format, MultiSampleType.None, 0, RenderTargetUsage.PlatformContents);
			}

			if (BloomEnabled)
			{
				bloom = new BloomEffect();
				// Bloom is sized to the full back buffer, not to the view.
				bloom.Initialize(backbufferWidth, backbufferHeight, format);
			}
			// Created only when enabled; UpdateCache and DrawView check the same flag before
			// touching it.
			if (ShadowEnabled)
			{
				shadowMapRenderer = new ShadowMapRenderer();
				shadowMapRenderer.Initialize(1144);
			}
			if (LensFlareEnabled)
			{
				lensFlareRenderer = new LensFlareRenderer();
				lensFlareRenderer.Initialize();
			}

			mainRenderer = new MainRenderer();
			mainRenderer.Initialize();

			if (!ForceSkyDisabled)
			{
				skyDomeRenderer = new SkyDomeRenderer();
				skyDomeRenderer.Initialize(scene.weather, scene.sun);
			}

			// Runs last because it reads bloom's intensity and saturation, which exist only once
			// bloom is created above.
			InitializeCompositing();
		}

		/// <summary>
		/// Marks the caches stale instead of rebuilding now; the renderers' caches include the
		/// instance only after the next UpdateCache.
		/// </summary>
		public ModelInstance CreateModelInstance(Model i_model)
		{
			ModelInstance instance = new ModelInstance(i_model);
			this.modelInstances.Add(instance);
			this.MustRebuildCache = true;
			return instance;
		}

		/// <summary>
		/// Does nothing unless an instance was added since the last rebuild. The shadow cache is
		/// built only when shadows were enabled, because its renderer otherwise does not exist.
		/// </summary>
		public void UpdateCache()
		{
			if (!MustRebuildCache)
				return;

			if (ShadowEnabled)
				shadowMapRenderer.UpdateCache(modelInstances);
			mainRenderer.UpdateCache(modelInstances);

			MustRebuildCache = false;
		}

		/// <summary>
		/// Tests each world surface's bounding box against the camera frustum and writes the result
		/// into the scene's shared surfaceVisibility, indexed by surface id. It grows the camera's
		/// visibleBox to enclose every surface not fully outside, then lets scene objects test
		/// themselves. The results fit only this camera, so each view must call this before
		/// drawing, as DrawView does.
		/// </summary>
		public void UpdateVisibility(CameraObject i_camera)
		{
			MathUtils.ResetBoundingBox(ref i_camera.renderData.visibleBox);

			foreach (WorldLayer layer in scene.model.layers)
			{
				foreach (WorldSurface surface in layer.surfaces)
				{
					// Surfaces partly inside count as visible; only Disjoint hides them.
					if (i_camera.renderData.frustum.Contains(surface.aabb) == ContainmentType.Disjoint)
						scene.surfaceVisibility[surface.id] = false;
					else
					{
						scene.surfaceVisibility[surface.id] = true;
						i_camera.renderData.visibleBox = BoundingBox.CreateMerged(i_camera.renderData.visibleBox, surface.aabb);
					}
				}
			}

			foreach (SceneObject obj in scene.objects)
			{
				obj.CheckVisibility(i_camera);
			}
		}

		public RenderTarget2D GetRenderTarget(int view_index)
		{
			// On even frames view 1 writes rtCameraViewPing[1] while GetPreviousRenderTarget
			// returns rtCameraViewPong[1]; odd frames swap the roles, so one frame's output
			// becomes the next frame's motion blur source without copying.
			return frame_counter % 2 == 0 ? rtCameraViewPing[view_index] : rtCameraViewPong[view_index];
		}

		public RenderTarget2D GetPreviousRenderTarget(int view_index)
		{
			return frame_counter % 2 == 1 ? rtCameraViewPing[view_index] : rtCameraViewPong[view_index];
		}

		private void InitializeCompositing()
		{
			// Techniques and parameters are looked up by name, so these names must match the
			// compiled effect.
			compositingEffect = Globals.contentManager.Load<Effect>("effects/compositing");
			compositingTechnique00 = this.compositingEffect.Techniques["Combine_Bloom0MotionBlur0"];
			compositingTechnique01 = this.compositingEffect.Techniques["Combine_Bloom0MotionBlur1"];
			compositingTechnique10 = this.compositingEffect.Techniques["Combine_Bloom1MotionBlur0"];
			compositingTechnique11 = this.compositingEffect.Techniques["Combine_Bloom1MotionBlur1"];
			compositingHalfInvRenderTargetSizeParameter = this.compositingEffect.Parameters["g_vHalfInvRenderTargetSize"];
			compositingMotionBlurMapParameter = this.compositingEffect.Parameters["MotionBlurMap"];
			compositingMotionBlurParameter = this.compositingEffect.Parameters["g_fMotionBlurWeigth"];
			compositingBaseMapParameter = this.compositingEffect.Parameters["BaseMap"];
			compositingBloomMapParameter = this.compositingEffect.Parameters["BloomMap"];

			compositingBloomIntensityParameter = this.compositingEffect.Parameters["g_fBloomIntensity"];
			compositingBaseIntensityParameter = this.compositingEffect.Parameters["g_fBaseIntensity"];
			compositingBloomSaturationParameter = this.compositingEffect.Parameters["g_fBloomSaturation"];
			compositingBaseSaturationParameter = this.compositingEffect.Parameters["g_fBaseSaturation"];

			compositingBrightnessParameter = this.compositingEffect.Parameters["g_Brightness"];
			compositingContrastParameter = this.compositingEffect.Parameters["g_Contrast"];
			compositingSaturationParameter = this.compositingEffect.Parameters["g_Saturation"];
			compositingHueParameter = this.compositingEffect.Parameters["g_Hue"];

			// Bloom parameters are set only when bloom exists. The colour adjustments are read
			// from the video manager once here, and this class does not set them again.
			if (bloom != null)
			{
				this.compositingBloomIntensityParameter.SetValue(bloom.BloomIntensity);
				this.compositingBaseIntensityParameter.SetValue(bloom.BaseIntensity);
				this.compositingBloomSaturationParameter.SetValue(bloom.BloomSaturation);
				this.compositingBaseSaturationParameter.SetValue(bloom.BaseSaturation);
			}

			this.compositingBrightnessParameter.SetValue(Globals.videoManager.Brightness);
			this.compositingContrastParameter.SetValue(Globals.videoManager.Contrast);
			this.compositingSaturationParameter.SetValue(Globals.videoManager.Saturation);
			this.compositingHueParameter.SetValue(Globals.videoManager.Hue);
		}

		/// <summary>
		/// Writes one view's final image into the current ping or pong target by drawing a
		/// full-screen quad with the technique matching the two flags. It samples rtCameraView as
		/// the base, the previous frame's target for motion blur and bloom's texture. Depth and
		/// blending are off so the quad simply overwrites the target.
		/// </summary>
		public void ComposeView(int index, bool ReallyEnableBloom, bool ReallyEnableMotionBlur)
		{
			EffectTechnique technique;

			if (!ReallyEnableBloom && !ReallyEnableMotionBlur)
				technique = this.compositingTechnique00;
			else if (!ReallyEnableBloom && ReallyEnableMotionBlur)
				technique = this.compositingTechnique01;
			else if (ReallyEnableBloom && !ReallyEnableMotionBlur)
				technique = this.compositingTechnique10;
			else if (ReallyEnableBloom && ReallyEnableMotionBlur)
				technique = this.compositingTechnique11;
			else
				technique = null;


			RenderTarget2D rt = this.GetRenderTarget(index);

			Globals.graphicsDevice.SetRenderTarget(0, rt);
			Globals.graphicsDevice.DepthStencilBuffer = null;
			Globals.graphicsDevice.RenderState.DepthBufferEnable = false;
			Globals.graphicsDevice.RenderState.AlphaBlendEnable = false;
			Globals.graphicsDevice.RenderState.AlphaTestEnable = false;

			// Half a texel in texture coordinates; a 640x360 target gives 0.00078125 by about
			// 0.0013889.
			compositingHalfInvRenderTargetSizeParameter.SetValue(new Vector2(.5f / rt.Width, .5f / rt.Height));
			compositingBaseMapParameter.SetValue(rtCameraView.GetTexture());
			// Maps are bound only when used, so bloom's texture is never requested when bloom was
			// not created.
			if (ReallyEnableMotionBlur)
			{
				compositingMotionBlurMapParameter.SetValue(GetPreviousRenderTarget(index).GetTexture());
				compositingMotionBlurParameter.SetValue(MotionBlurIntensity);
			}
			if (ReallyEnableBloom)
				compositingBloomMapParameter.SetValue(bloom.GetTexture());

			compositingEffect.CurrentTechnique = technique;
			compositingEffect.Begin();
			technique.Passes[0].Begin();
			Globals.fullscreenQuadDrawer.Draw();
			technique.Passes[0].End();
			compositingEffect.End();
		}

		/// <summary>
		/// Draws one view and returns the target it composed into, or null after disposal. All
		/// steps share rtCameraView, so each view is composed before the next one reuses it.
		/// </summary>
		public RenderTarget2D DrawView(int index, CameraObject i_camera, Texture2D backgroundTexture)
		{
			if (IsDisposed)
				return null;

			RenderTarget2D renderTarget = GetRenderTarget(index);
			LightObject light = scene.sun;

			// Motion blur stays off on the first frame because no previous composed image exists
			// yet.
			bool ReallyEnableMotionBlur = MotionBlurActive && MotionBlurEnabled && frame_counter > 0;
			bool ReallyEnableBloom = BloomActive && BloomEnabled;
			bool ReallyEnableShadow = ShadowActive && ShadowEnabled;
			bool ReallyEnableLensFlare = LensFlareActive && LensFlareEnabled;

			UpdateVisibility(i_camera);

			// The shadow map is drawn only while the sun's forward vector points downward, with a
			// negative Y.
			if (ReallyEnableShadow && light.renderData.worldMatrix.Forward.Y < 0f)
				shadowMapRenderer.DrawShadowMap(scene, light, i_camera);

			// Cleared to black for each view because rtCameraView is shared by all views.
			device.SetRenderTarget(0, this.rtCameraView);
			device.DepthStencilBuffer = this.zbCameraView;
			device.Clear(Color.Black);

			// An optional image stretched over the whole view beneath the scene; when one is
			// given, bloom is skipped below.
			if (backgroundTexture != null)
			{
				Rectangle wr = new Rectangle(0, 0, rtCameraView.Width, rtCameraView.Height);
				Globals.spriteBatch.Begin();
				Globals.spriteBatch.Draw(backgroundTexture, wr, Color.White);
				Globals.spriteBatch.End();
			}

			mainRenderer.DrawScene(scene, i_camera, light);

			if (ReallyEnableLensFlare)
			{
				lensFlareRenderer.View = i_camera.renderData.viewMatrix;
				lensFlareRenderer.Projection = i_camera.renderData.projectionMatrix;
				// The flare gets the direction toward the sun, the reverse of its forward vector.
				lensFlareRenderer.LightDirection = -scene.sun.renderData.worldMatrix.Forward;
				lensFlareRenderer.Draw();
			}

			if (ReallyEnableBloom && backgroundTexture == null)
				bloom.ApplyEffect(rtCameraView);

			ComposeView(index, ReallyEnableBloom, ReallyEnableMotionBlur);

			return renderTarget;
		}

		/// <summary>
		/// Draws every view's current target into its slot on the back buffer, then advances
		/// frame_counter. It must therefore follow the DrawView calls of all views for the frame,
		/// or it would show old images and flip the ping and pong roles too soon.
		/// </summary>
		public void ComposeFinalView(float TransitionAlpha)
		{
			if (IsDisposed)
				return;

			PresentationParameters pp = Globals.graphicsDevice.PresentationParameters;
			int backbufferWidth = pp.BackBufferWidth;
			int backbufferHeight = pp.BackBufferHeight;
			Color color = Color.White;

			device.SetRenderTarget(0, null);
			device.DepthStencilBuffer = Globals.defaultDepthStencilBuffer;
			// Fully opaque drawing skips blending; otherwise alpha scales the tint, so
			// TransitionAlpha 0.5 gives 127 after truncating 127.5.
			if (TransitionAlpha != 1.0f)
				color.A = (byte)(255f * TransitionAlpha);

			Globals.spriteBatch.Begin(TransitionAlpha == 1.0f ? SpriteBlendMode.None : SpriteBlendMode.AlphaBlend);

			// A view count outside 1 to 4 draws nothing here, yet the counter still advances.
			if (cameraViewCount == 1)
				Globals.spriteBatch.Draw(GetRenderTarget(0).GetTexture(),
					new Rectangle(0, 0, backbufferWidth, backbufferHeight),
					color);
			else if (cameraViewCount == 2)
			{
				Globals.spriteBatch.Draw(GetRenderTarget(0).GetTexture(),
					new Rectangle(0, 0, backbufferWidth, backbufferHeight / 2),
					color);

				Globals.spriteBatch.Draw(GetRenderTarget(1).GetTexture(),
					new Rectangle(0, backbufferHeight / 2, backbufferWidth, backbufferHeight / 2),
					color);
			}
			else if (cameraViewCount == 3)
			{
				Globals.spriteBatch.Draw(GetRenderTarget(0).GetTexture(),
					new Rectangle(0, 0, backbufferWidth / 2, backbufferHeight / 2),
					color);

				Globals.spriteBatch.Draw(GetRenderTarget(1).GetTexture(),
					new Rectangle(backbufferWidth / 2, 0, backbufferWidth / 2, backbufferHeight / 2),
					color);

				Globals.spriteBatch.Draw(GetRenderTarget(2).GetTexture(),
					new Rectangle(0, backbufferHeight / 2, backbufferWidth / 2, backbufferHeight / 2),
					color);

				// With three views the unused quadrant shows the background texture.
				Globals.spriteBatch.Draw(background,
					new Rectangle(backbufferWidth / 2, backbufferHeight / 2, backbufferWidth / 2, backbufferHeight / 2),
					color);
			}
			else if (cameraViewCount == 4)
			{
				Globals.spriteBatch.Draw(GetRenderTarget(0).GetTexture(),
					new Rectangle(0, 0, backbufferWidth / 2, backbufferHeight / 2),
					color);

				Globals.spriteBatch.Draw(GetRenderTarget(1).GetTexture(),
					new Rectangle(backbufferWidth / 2, 0, backbufferWidth / 2, backbufferHeight / 2),
					color);

				Globals.spriteBatch.Draw(GetRenderTarget(2).GetTexture(),
					new Rectangle(0, backbufferHeight / 2, backbufferWidth / 2, backbufferHeight / 2),
					color);

				Globals.spriteBatch.Draw(GetRenderTarget(3).GetTexture(),
					new Rectangle(backbufferWidth / 2, backbufferHeight / 2, backbufferWidth / 2, backbufferHeight / 2),
					color);
			}

			Globals.spriteBatch.End();
			frame_counter++;
		}

		public void Update(float i_elapsedTime)
		{
			// Sky time runs at TimeMultiplier speed while clouds use the real elapsed time; both
			// are skipped when the sky was force disabled.
			if (skyDomeRenderer != null)
			{
				skyDomeRenderer.Update(i_elapsedTime * TimeMultiplier);
				skyDomeRenderer.UpdateClouds(i_elapsedTime);
			}
		}

		/// <summary>
		/// Applies pending cache rebuilds and lets the sky synchronize; DrawView does not call
		/// UpdateCache itself.
		/// </summary>
		public void Synchronize()
		{
			UpdateCache();
			if (skyDomeRenderer != null)
				skyDomeRenderer.Synchronize();
		}
	}
}
