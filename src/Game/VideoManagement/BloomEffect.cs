/*
 * Produces a blurred glow texture from a rendered scene in three fullscreen passes at half
 * resolution. Initialize loads the two effects, fixes the threshold and blur tables and allocates
 * two render targets. ApplyEffect extracts bright pixels into the first target, blurs them
 * horizontally into the second, then blurs them vertically back into the first, where GetTexture
 * reads them. Initialize must run before ApplyEffect, and after Dispose ApplyEffect does nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace Game.VideoManagement {
    public class BloomEffect : IDisposable {

    public enum IntermediateBuffer
    {
        PreBloom,
        BlurredHorizontally,
        BlurredBothWays,
        FinalResult,
    }
    // Controls the appearance of the bloom post-process effect.
    public float BloomThreshold = 0.25f;
    public float BlurAmount = 4;
    public float BloomIntensity = 1.25f;
    public float BaseIntensity = 1;
    public float BloomSaturation = 1;
    public float BaseSaturation = 2;

    // Objects used by this post-process process.
    Effect bloomEffect;
    EffectTechnique bloomExtractTechnique;
    EffectParameter bloomBaseMapParameter;
    public bool IsDisposed;

    Effect gaussianBlurEffect;
    EffectTechnique gaussianBlurTechnique;
    EffectParameter gaussianBlurEffectWeightsParameter;
    EffectParameter gaussianBlurEffectOffsetsParameter;
    EffectParameter gaussianBlurEffectTextureParameter;

    /// <summary>
    /// Tap count: it picks the technique name (GaussianBlur5) and sizes the tap arrays, so it must
    /// be set before CreateBlurEffectParameters runs.
    /// </summary>
    int taps;
    float[] sampleWeightsH;
    Vector2[] sampleOffsetsH;
    float[] sampleWeightsV;
    Vector2[] sampleOffsetsV;

    RenderTarget2D renderTarget1;
    RenderTarget2D renderTarget2;

    public void Dispose()
    {
        if (IsDisposed) return;
        IsDisposed = true;
        if (renderTarget1 != null) renderTarget1.Dispose();
        if (renderTarget2 != null) renderTarget2.Dispose();

    }

    public void Initialize(int i_rtWidth, int i_rtHeight, SurfaceFormat format)
    {

        bloomEffect = Globals.contentManager.Load<Effect>("Effects/Bloom");
        bloomExtractTechnique = bloomEffect.Techniques["BloomExtract"];
        bloomBaseMapParameter = bloomEffect.Parameters["BaseMap"];
        bloomEffect.Parameters["g_fBloomThreshold"].SetValue(BloomThreshold);
        // Stretches what passes the threshold back to full range: at 0.25 the multiplier is 1/0.75
        // ≈ 1.33, and the threshold must stay below 1.
        bloomEffect.Parameters["g_fBloomMultiplier"].SetValue(1/(1-BloomThreshold));
        // Computed from the full source size, before the halving below, because BaseMap is the
        // full-size source.
        bloomEffect.Parameters["g_vHalfInvBaseMapSize"].SetValue(new Vector2(1.0f / i_rtWidth, 1.0f / i_rtHeight) * 0.5f);


        taps = 5;
        gaussianBlurEffect = Globals.contentManager.Load<Effect>("Effects/GaussianBlur");
        gaussianBlurTechnique = gaussianBlurEffect.Techniques["GaussianBlur"+taps.ToString()];
        gaussianBlurEffectWeightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
        gaussianBlurEffectOffsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];
        gaussianBlurEffectTextureParameter = gaussianBlurEffect.Parameters["TextureMap"];
        gaussianBlurEffect.CurrentTechnique = gaussianBlurTechnique;

        // For a 1280×720 source both targets are 640×360, and the blur offsets below are measured
        // in these half-size texels.
        i_rtWidth /= 2;
        i_rtHeight /= 2;

        
        renderTarget1 = new RenderTarget2D(Globals.graphicsDevice, i_rtWidth, i_rtHeight, 1, format, RenderTargetUsage.PlatformContents);
        renderTarget2 = new RenderTarget2D(Globals.graphicsDevice, i_rtWidth, i_rtHeight, 1, format, RenderTargetUsage.PlatformContents);

        CreateBlurEffectParameters(1.0f/i_rtWidth, 0,out sampleWeightsH, out sampleOffsetsH);
        CreateBlurEffectParameters(0, 1.0f/i_rtHeight, out sampleWeightsV, out sampleOffsetsV);
        // One weight table serves both passes because the weights depend only on BlurAmount and
        // tap index, so the horizontal and vertical tables are equal. Only the offsets change
        // between passes.
        gaussianBlurEffectWeightsParameter.SetValue(sampleWeightsV);

    }


    protected void UnloadContent()
    {
        renderTarget1.Dispose();
        renderTarget2.Dispose();
    }

    public Texture2D GetTexture()
    {
        return renderTarget1.GetTexture();
    }
    public void ApplyEffect(RenderTarget2D i_srcRenderTarget)
    {
        if (IsDisposed) return;
        Globals.graphicsDevice.DepthStencilBuffer = null;
        Globals.graphicsDevice.RenderState.AlphaBlendEnable = false;
        Globals.graphicsDevice.RenderState.AlphaTestEnable = false;
        Globals.graphicsDevice.RenderState.DepthBufferEnable = false;
        Globals.graphicsDevice.RenderState.CullMode = CullMode.None;
        Globals.graphicsDevice.RenderState.DepthBufferWriteEnable = false;

        Globals.graphicsDevice.SetRenderTarget(0, renderTarget1);
        Texture2D baseTexture = i_srcRenderTarget.GetTexture();
        bloomBaseMapParameter.SetValue(baseTexture);

        bloomEffect.CurrentTechnique = bloomExtractTechnique;
        bloomEffect.Begin();
        bloomExtractTechnique.Passes[0].Begin();
        Globals.fullscreenQuadDrawer.Draw();

        bloomExtractTechnique.Passes[0].End();
        bloomEffect.End();

        // The two targets alternate because a target cannot be sampled while it is being rendered
        // to. The vertical pass below writes the result back into renderTarget1.
        Globals.graphicsDevice.SetRenderTarget(0, renderTarget2);

        gaussianBlurEffectOffsetsParameter.SetValue(sampleOffsetsH);
        gaussianBlurEffectTextureParameter.SetValue(renderTarget1.GetTexture());

        gaussianBlurEffect.Begin();
        gaussianBlurEffect.CurrentTechnique.Passes[0].Begin();

        Globals.fullscreenQuadDrawer.FastDraw();

        gaussianBlurEffect.CurrentTechnique.Passes[0].End();
        gaussianBlurEffect.End();

        Globals.graphicsDevice.SetRenderTarget(0, renderTarget1);
        gaussianBlurEffectOffsetsParameter.SetValue(sampleOffsetsV);
        gaussianBlurEffectTextureParameter.SetValue(renderTarget2.GetTexture());

        gaussianBlurEffect.Begin();
        gaussianBlurEffect.CurrentTechnique.Passes[0].Begin();

        Globals.fullscreenQuadDrawer.FastDraw();

        gaussianBlurEffect.CurrentTechnique.Passes[0].End();
        gaussianBlurEffect.End();
    }

    /// <summary>
    /// Slot 0 is the centre, followed by pairs at ±1, ±3 … texels along (dx, dy), all shifted by
    /// half a texel. taps must be odd so that the pairs plus the centre fill the arrays exactly.
    /// With taps 5 and dx = 1/640 the offsets are 0.5, 1.5, −0.5, 3.5 and −2.5 texels.
    /// </summary>
    void CreateBlurEffectParameters(float dx, float dy,out float[] sampleWeights, out  Vector2[] sampleOffsets)
    {
        int samples = taps;



        // Create temporary arrays for computing our filter settings.
        sampleWeights = new float[samples];
        sampleOffsets = new Vector2[samples];

        // The first sample always has a zero offset.
        Vector2 normalizeFactor = new Vector2(0.5f*dx, 0.5f*dy);
        sampleWeights[0] = ComputeGaussian(0);
        sampleOffsets[0] = Vector2.Zero + normalizeFactor;

        // Maintain a sum of all the weighting values.
        float totalWeights = sampleWeights[0];

        // Add pairs of additional sample taps, positioned
        // along a line in both directions from the center.
        for (int i = 0; i < samples / 2; i++)
        {

            float weight = ComputeGaussian(i + 1);
            sampleWeights[i * 2 + 1] = weight;
            sampleWeights[i * 2 + 2] = weight;
            totalWeights += weight * 2.0f;

            float sampleOffset = i * 2 + 1;
            Vector2 offset = new Vector2(dx, dy) * sampleOffset;
            sampleOffsets[i * 2 + 1] = offset+normalizeFactor;
            sampleOffsets[i * 2 + 2] = -offset + normalizeFactor;
        }

        // Normalize the list of sample weightings, so they will always sum to one.
        for (int i = 0; i < sampleWeights.Length; i++)
        {
            // Example with BlurAmount 4: raw values 1, 0.969, 0.969, 0.882 and 0.882 (times a
            // shared constant) sum to 4.70, giving weights of about 0.213, 0.206 and 0.188; the
            // shared constant cancels out here.
            sampleWeights[i] /= totalWeights;
        }
   
    }

    /// <summary>
    /// A larger BlurAmount widens the curve, so the outer taps weigh closer to the centre tap.
    /// </summary>
    float ComputeGaussian(float n)
    {
        float theta = BlurAmount;
        return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
    }


    }

}
