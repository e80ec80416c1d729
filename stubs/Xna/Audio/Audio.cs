// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Audio (XACT): no sound is played and no file is read. The
// engine, banks and cues keep their state: a cue plays from Play() until Stop(), its variables hold the
// values set, and categories keep their volumes.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored = 0
    }

    public class AudioEngine : IDisposable
    {
        internal readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

        /// <summary>
        /// The settings file is ignored and never opened, unlike XNA, whose engine reads it and
        /// throws when it is missing.
        /// </summary>
        public AudioEngine(string settingsFile)
        {
        }

        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(this, name);
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }

    public struct AudioCategory
    {
        private readonly AudioEngine engine;
        private readonly string name;

        internal AudioCategory(AudioEngine engine, string name)
        {
            this.engine = engine;
            this.name = name;
        }

        public void SetVolume(float volume)
        {
            lock (engine.CategoryVolumes)
            {
                engine.CategoryVolumes[name] = volume;
            }
        }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }

        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize)
        {
        }

        public void Dispose()
        {
        }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public Cue GetCue(string name)
        {
            // Any name yields a cue here, unlike XNA, which throws for a name that is not in the
            // bank.
            return new Cue(name);
        }

        public void Dispose()
        {
        }
    }

    public sealed class Cue : IDisposable
    {
        private readonly string name;
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>();
        private bool isPlaying;
        private bool isStopped;

        internal Cue(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
        }

        public bool IsStopped
        {
            get { return isStopped; }
        }

        public void Play()
        {
            // A cue may be played again after it stops here, whereas an XNA cue plays only once
            // and throws on a second Play.
            isPlaying = true;
            isStopped = false;
        }

        public void Stop(AudioStopOptions options)
        {
            isPlaying = false;
            isStopped = true;
        }

        public void SetVariable(string name, float value)
        {
            lock (variables)
            {
                variables[name] = value;
            }
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
        }

        public void Dispose()
        {
            isPlaying = false;
            isStopped = true;
        }
    }

    public class AudioEmitter
    {
        public AudioEmitter()
        {
            Forward = Vector3.Forward;
            Up = Vector3.Up;
        }

        public Vector3 Forward { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 Velocity { get; set; }
    }

    public class AudioListener
    {
        public AudioListener()
        {
            Forward = Vector3.Forward;
            Up = Vector3.Up;
        }

        public Vector3 Forward { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 Velocity { get; set; }
    }
}
