using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Game.SceneManagement;

namespace Game.AudioManagement
{
    /// <summary>
    /// 3D Sound listener
    /// </summary>
    public class SoundListener : AudioListener
    {
		private SoundContext context;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SoundListener(SoundContext i_context)
        {
			context = i_context;

			context.listeners.Add(this);
		}

		~SoundListener()
		{
			context.listeners.Remove(this);
		}

        /// <summary>
        /// Updates the transform associated with the listener.
        /// </summary>
        public void SetTransform(Transform i_transform)
        {
			this.Velocity = i_transform.Position - this.Position;
			this.Position = i_transform.Position;
			this.Up = i_transform.Up;
			this.Forward = i_transform.Forward;
		}
	}
}
