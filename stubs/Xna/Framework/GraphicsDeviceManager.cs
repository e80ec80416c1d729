// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GraphicsDeviceManager: owns the (drawing-nothing) graphics device.
// The device exists from construction (1280x720 back buffer); ApplyChanges raises PreparingDeviceSettings
// with the preferred settings and applies the resulting back buffer size to the device and its viewport.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager
    {
        private readonly GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            // The device is made here, in the constructor, so GraphicsDevice is set at once; in
            // XNA the manager creates it only when the game starts running, and GraphicsDevice is
            // null until then.
            device = new GraphicsDevice();
            PreferredBackBufferWidth = device.PresentationParameters.BackBufferWidth;
            PreferredBackBufferHeight = device.PresentationParameters.BackBufferHeight;
            SynchronizeWithVerticalRetrace = true;
            if (game != null)
            {
                game.Services.AddService(typeof(GraphicsDeviceManager), this);
            }
        }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public GraphicsDevice GraphicsDevice
        {
            get { return device; }
        }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        public bool IsFullScreen { get; set; }

        public bool PreferMultiSampling { get; set; }

        public bool SynchronizeWithVerticalRetrace { get; set; }

        public ShaderProfile MinimumVertexShaderProfile { get; set; }

        public ShaderProfile MinimumPixelShaderProfile { get; set; }

        /// <summary>
        /// IsFullScreen, SynchronizeWithVerticalRetrace and both minimum shader profiles are only
        /// stored: this stub passes none of them to the device, whereas XNA's ApplyChanges applies
        /// them.
        /// </summary>
        public void ApplyChanges()
        {
            PresentationParameters parameters = new PresentationParameters();
            parameters.BackBufferWidth = PreferredBackBufferWidth > 0 ? PreferredBackBufferWidth : 1280;
            parameters.BackBufferHeight = PreferredBackBufferHeight > 0 ? PreferredBackBufferHeight : 720;
            parameters.MultiSampleType = PreferMultiSampling ? MultiSampleType.FourSamples : MultiSampleType.None;
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.PresentationParameters = parameters;

            EventHandler<PreparingDeviceSettingsEventArgs> handler = PreparingDeviceSettings;
            if (handler != null)
            {
                handler(this, new PreparingDeviceSettingsEventArgs(information));
            }
            device.Reset(information.PresentationParameters);
        }
    }
}
