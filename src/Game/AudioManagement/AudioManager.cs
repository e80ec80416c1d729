/*
 * Loads the XACT audio engine and its sound and music banks, scales four sound categories by
 * master and per-context volumes, and switches background music. Initialize must run first. It
 * reads the settings and turns Enabled off when audio is disabled or any bank fails to load. Every
 * method that touches the engine checks Enabled first. Volume setters and SetMusic only record
 * changes. Synchronize, called repeatedly, pushes pending volumes to the categories, swaps the
 * playing cue when Music changed, and ticks the engine.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Game.AudioManagement
{
    public class AudioManager
    {
        private float masterSoundVolume = 1;
        private float masterMusicVolume = 1;

        private float menuVolume = 1;
        private float gameVolume = 1;

        public bool Enabled;

        /// <summary>
        /// Dirty flag. It starts true so the first Synchronize applies the volumes that Initialize
        /// wrote straight into the fields without going through the setters.
        /// </summary>
        private bool updateVolumes = true;

        public AudioEngine audioEngine;

        public WaveBank soundsWaveBank;
        public SoundBank soundsSoundBank;

        public WaveBank musicWaveBank;
        public SoundBank musicsSoundBank;

        /// <summary>
        /// Cue currently playing; Synchronize compares it by reference with Music to detect a
        /// change of track.
        /// </summary>
        private Cue playingMusic = null;
        /// <summary>
        /// Requested track; when it differs from playingMusic, Synchronize stops the old cue and
        /// plays this one.
        /// </summary>
        public Cue Music = null;

        /// <summary>
        /// Each volume setter only stores the value and marks updateVolumes, so the change takes
        /// effect at the next Synchronize.
        /// </summary>
        public float MasterSoundVolume
        {
            get
            {
                return masterSoundVolume;
            }
            set
            {
                masterSoundVolume = value;
                updateVolumes = true;
            }

        }

        public float MasterMusicVolume
        {
            get
            {
                return masterMusicVolume;
            }
            set
            {
                masterMusicVolume = value;
                updateVolumes = true;
            }
        }

        public float MenuVolume
        {
            get
            {
                return menuVolume;
            }
            set
            {
                menuVolume = value;
                updateVolumes = true;
            }
        }

        public float GameVolume
        {
            get
            {
                return gameVolume;
            }
            set
            {
                gameVolume = value;
                updateVolumes = true;
            }
        }

        public void Initialize()
        {
            Enabled = Globals.settings.GetBool("a_enableaudio");

            masterSoundVolume = Globals.settings.GetFloat("a_soundvolume");
            masterMusicVolume = Globals.settings.GetFloat("a_musicvolume");

            if (Enabled)
            {
                try
                {
                    audioEngine = new AudioEngine("Content/Sounds/GlobalSettings.xgs");

                    soundsWaveBank = new WaveBank(audioEngine, "Content/Sounds/Sfx.xwb");
                    // The four-argument constructor makes this a streaming wave bank, read from
                    // offset 0 with packet size 16.
                    musicWaveBank = new WaveBank(audioEngine, "Content/Sounds/Musics.xwb", 0, 16);

                    soundsSoundBank = new SoundBank(audioEngine, "Content/Sounds/Sfx.xsb");
                    musicsSoundBank = new SoundBank(audioEngine, "Content/Sounds/Musics.xsb");
                }
                catch (Exception)
                {
                    // Any failure while creating the engine or a bank leaves audio off, so the
                    // game runs without sound instead of stopping on the exception.
                    Enabled = false;
                }
            }
        }

        /// <summary>
        /// Releases the banks before the engine that owns them; nothing is released when audio is
        /// not enabled.
        /// </summary>
        protected void Dispose()
        {
            if (Enabled)
            {
                soundsSoundBank.Dispose();
                soundsWaveBank.Dispose();
                musicsSoundBank.Dispose();
                musicWaveBank.Dispose();
                audioEngine.Dispose();
            }
        }

        public void Update()
        {

        }

        public void Synchronize()
        {
            if (!Enabled)
                return;

            if (updateVolumes)
            {
               // Sfx and Ambient both use master sound times game volume, Menu uses master sound
               // times menu volume, and Music uses the master music volume alone; for example
               // master sound 0.8 and game 0.5 give Sfx 0.4.
               AudioCategory sfxCategory = audioEngine.GetCategory("Sfx");
               sfxCategory.SetVolume(MasterSoundVolume * gameVolume);

               AudioCategory ambientCategory = audioEngine.GetCategory("Ambient");
               ambientCategory.SetVolume(MasterSoundVolume * gameVolume);

               AudioCategory menuCategory = audioEngine.GetCategory("Menu");
               menuCategory.SetVolume(MasterSoundVolume * menuVolume);

               AudioCategory musicCategory = audioEngine.GetCategory("Music");
               musicCategory.SetVolume(MasterMusicVolume);

               updateVolumes = false;
            }

            // SetMusic keeps the same cue for the same name, so only a real track change reaches
            // this branch; the old cue stops AsAuthored, following its authored stop behaviour.
            if (playingMusic != Music)
            {
                if (playingMusic != null)
                    playingMusic.Stop(AudioStopOptions.AsAuthored);
                Music.Play();
                playingMusic = Music;
            }

            // The engine has to be ticked regularly for cues and category changes to advance.
            audioEngine.Update();
        }

        /// <summary>
        /// Returns null when audio is off or the name is null or empty, leaving Music unchanged;
        /// asking for the track already in Music returns that cue, so it is not restarted.
        /// </summary>
        public Cue SetMusic(string name)
        {
            if(!Enabled)
                return null;

            if (name == null || name == "")
                return null;

            if (Music == null || Music.Name != name)
                Music = musicsSoundBank.GetCue(name);

            return Music;
        }

        public void PlaySound(string name)
        {
            if (Enabled)
                soundsSoundBank.GetCue(name).Play();
        }
    }
}
