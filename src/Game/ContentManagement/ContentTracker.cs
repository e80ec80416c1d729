/*
 * The game's content manager: every Load<T> in the game goes through it, from the main, update,
 * loading and preloading threads. Each asset is loaded once and then shared; its AssetStatus tells
 * the other threads whether to wait for a load in progress or take the loaded asset.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Content;

namespace Game.ContentManagement
{
    public class ContentTracker : ContentManager
    {
        private class TrackedAsset
        {
            public AssetStatus Status = AssetStatus.Unknown;
            public object Asset;
        }

        private Dictionary<string, TrackedAsset> assets = new Dictionary<string, TrackedAsset>();

        public ContentTracker(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        /// <summary>
        /// Asset names are compared without case or slash style, as the game writes the same
        /// asset both ways ("Textures/Menu_b..." and "textures/menu_background").
        /// </summary>
        public override T Load<T>(string assetName)
        {
            string key = typeof(T).FullName + ":" + assetName.Replace('\\', '/').ToLowerInvariant();
            TrackedAsset tracked;

            lock (assets)
            {
                if (!assets.TryGetValue(key, out tracked))
                {
                    tracked = new TrackedAsset();
                    assets.Add(key, tracked);
                }

                // Another thread is loading this asset: wait for it instead of loading it twice.
                while (tracked.Status == AssetStatus.Loading)
                {
                    Monitor.Wait(assets);
                }

                if (tracked.Status == AssetStatus.Active)
                {
                    return (T)tracked.Asset;
                }

                tracked.Status = AssetStatus.Loading;
            }

            try
            {
                T asset = base.Load<T>(assetName);
                lock (assets)
                {
                    tracked.Asset = asset;
                    tracked.Status = AssetStatus.Active;
                    Monitor.PulseAll(assets);
                }
                return asset;
            }
            catch
            {
                lock (assets)
                {
                    tracked.Status = AssetStatus.Unknown;
                    Monitor.PulseAll(assets);
                }
                throw;
            }
        }
    }
}
