/*
 * Keeps the emitters and listeners that make up one sound scene, pushes emitter state out on each
 * Synchronize, and picks the listener closest to a point. Disposing the context disposes every
 * emitter. Once Enabled is false or the context is disposed, Synchronize does nothing.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Game.AudioManagement
{
    public class SoundContext : IDisposable
    {
        #region Fields

        public bool Enabled;

        public List<SoundEmitter> emitters = new List<SoundEmitter>();
        public List<SoundListener> listeners = new List<SoundListener>();

        public bool IsDisposed;

        #endregion

        #region Methods

        public SoundContext()
        {
        }

        public void Dispose()
        {
            // A second Dispose call returns here, so emitters are never disposed twice through the
            // context.
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;

            // The loop only ends if each emitter's Dispose removes that emitter from this list. It
            // always takes the last entry, so removal never shifts the index it reads next.
            while (this.emitters.Count > 0)
            {
                this.emitters[this.emitters.Count - 1].Dispose();
            }
        }


        /// <summary>
        /// Returns the closest active SoundListener to the given position
        /// </summary>
        public SoundListener GetNearestListener(Vector3 i_position)
        {
            // The search starts at float.MaxValue so that the first listener always wins. With an
            // empty list the method returns null.
            float minListenerDistance = float.MaxValue;
            SoundListener nearestListener = null;
            float listenerDistance;
            foreach (SoundListener listener in this.listeners)
            {
                listenerDistance = Vector3.Distance(i_position, listener.Position);
                // The comparison is strict, so on a tie the listener earlier in the list is kept.
                // For example, listeners at distance 3 and 3 give the first one.
                if (listenerDistance < minListenerDistance)
                {
                    minListenerDistance = listenerDistance;
                    nearestListener = listener;
                }
                
            }
            return nearestListener;
        }

        public void Synchronize()
        {
            if (!Enabled || IsDisposed)
            {
                return;
            }

            foreach (SoundEmitter emitter in this.emitters)
            {
                emitter.Synchronize();
            }
        }

        #endregion
    }
}
