/*
 * Wraps one sound-bank cue so game code can ask for play and stop at any time, while the real cue
 * work happens only in Synchronize, which is called each update. The constructor adds the emitter
 * to its SoundContext's list and Dispose takes it out again. Play and Stop only set flags that
 * cancel each other. Synchronize turns the flags into cue calls, drops cues that have finished,
 * and for 3D emitters feeds the position from SetTransform to Apply3D through one shared
 * AudioEmitter.
 */
using System;
using Game.SceneManagement;
using Microsoft.Xna.Framework.Audio;

namespace Game.AudioManagement
{
    ///<summary>
    /// The main class of the AudioManager system. Supports 2D and positional (3D) sounds.
    /// Applies distance simulation effects: attenuation (lowpass filter and volume fallout),
    /// Doppler shift, etc.
    /// </summary>
    public class SoundEmitter : IDisposable
    {
        /// <summary>
        /// A single static instance is shared by all emitters, so Apply3D needs no allocation each
        /// update. Its fields are overwritten just before every call, so it keeps no meaningful
        /// state between emitters.
        /// </summary>
        private static AudioEmitter emitterParams = new AudioEmitter();

        public SoundContext context;
        public string cueName;

        public bool IsDisposed;

        /// <summary>
        /// Cue associated with this emitter. Cue is a collection of
        /// sounds (multiple .wav, for instance) and a set of instructions
        /// about how these sounds should be blended and transformed when played.
        /// </summary>
        public Cue Cue;
        
        
        
        /// <summary>
        /// The sound should be played during the next Synchronize cycle.
        /// </summary>
        public bool SendPlayCommand;

        /// <summary>
        /// The sound should be stopped during the next Synchronize cycle.
        /// </summary>
        public bool SendStopCommand;

        /// <summary>
        /// The sound is playing at the moment (periodic update)
        /// </summary>
        public bool IsPlaying;
        
        /// <summary>
        /// Is this a sound without 3d properties?
        /// </summary>
        public bool Is2D=true;

        /// <summary>
        /// 3D position of the emitter.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 Position;
        public Microsoft.Xna.Framework.Vector3 Forward;
        public Microsoft.Xna.Framework.Vector3 Up;
        public Microsoft.Xna.Framework.Vector3 Velocity;
        
        /// <summary>
        /// Construct a new SoundEmitter.
        /// </summary>
        public SoundEmitter(SoundContext i_context,
                            string i_name)
        {
            context=i_context;
            cueName = i_name;
            // Every emitter built here stays in the context's list until Dispose removes it.
            context.emitters.Add(this);

            // While audio is disabled the cue stays null. Synchronize fetches one on demand once
            // audio is enabled and a play is pending.
            if (Globals.audioManager.Enabled)
            {
                //Create the cue, but don't play it yet.
                Cue = Globals.audioManager.soundsSoundBank.GetCue(cueName);
            }
        }

        /// <summary>
        /// Update position, speed, attitude from an outside transform node.
        /// </summary>
        public void SetTransform(Transform i_transform)
        {

            // Velocity is the displacement since the previous SetTransform call. For example,
            // moving from (0,0,0) to (2,0,0) gives (2,0,0), whatever time has passed. The first
            // call measures from the default Position of zero.
            Velocity = i_transform.Position - this.Position;
            Position = i_transform.Position;
            Up = i_transform.Up;
            Forward = i_transform.Forward;
            // Nothing sets Is2D back to true, so an emitter stays positional after its first
            // transform.
            Is2D=false;

        }
        public void Dispose()
        {
        	// A second Dispose call returns here and does nothing.
        	if (IsDisposed == true)
        	{
        		return;
        	}
        	IsDisposed=true;
        	
        	context.emitters.Remove(this);
            if (Cue != null)
            {
                //Stop the associated cue, free the XACT resources.
                Cue.Stop(AudioStopOptions.AsAuthored);
                Cue.Dispose();
                Cue = null;
            }
        }

        /// <summary>
        /// Play the sound in the next periodic update cycle.
        /// </summary>
        public void Play()
        {
        	// A Play that follows a Stop in the same cycle wins. While the sound is already
        	// playing no new command is sent, so Play never restarts it.
        	if (SendStopCommand)
        	{
        		SendStopCommand = false;
        	}
        	if (IsPlaying == false)
        	{
        		SendPlayCommand = true;
        	}
        }

        /// <summary>
        /// Stop the sound in the next periodic update cycle.
        /// </summary>
        public void Stop()
        {
        	if (SendPlayCommand)
        	{
        		SendPlayCommand = false;
        	}
        	
        	// This is set even when nothing is playing. Synchronize then just clears the flags,
        	// because the cue may be null.
        	SendStopCommand = true;
        }

   

        /// <summary>
        /// Called to check if one should perform an enforced synchronization 
        /// (SendPlayCommand, SendStopCommand from the main thread) or if a local
        /// emitter is already playing, to update its position in 3d with 
        /// the Apply3D function.
        /// Should be called on every "beat" from the main thread.
        /// </summary>
        public void Synchronize()
        {
        	// While audio is disabled the flags are left untouched, and they are acted on once it
        	// is enabled again.
        	if (IsDisposed || (Globals.audioManager.Enabled == false))
        	{
        		return;
        	}
        	
        	//has the track stopped?
            if ((Cue != null) && (Cue.IsStopped))
            {
	            // A cue that ended on its own is released here. A later Play then fetches a fresh
	            // cue from the sound bank.
	            Cue.Dispose();
	            Cue = null;
	
	            //sync the sound flags
	            IsPlaying = false;
	            SendStopCommand = false;
           }
            
            // do the 3d update, if necessary.
            if (IsPlaying || SendPlayCommand)
            {
                // create a new cue from the sound bank, if none currently exist,
                // but the sound should be playing
                if (Cue == null)
                {
                    Cue = Globals.audioManager.soundsSoundBank.GetCue(cueName);
                }
                
                if (Is2D == false)
                {
                // With no listener the whole method returns here, skipping both Play and the stop
                // block below. Pending play and stop flags therefore stay set until a listener
                // exists.
                AudioListener listener =context.GetNearestListener(Position);
                if (listener == null)
                {
	               return;
                }
                

                // The shared emitter is filled from this instance right before use, so values left
                // by another emitter never leak into this call.
                emitterParams.Position = this.Position;
                emitterParams.Forward = this.Forward;
                emitterParams.Up = this.Up;
                emitterParams.Velocity = this.Velocity;
                Cue.Apply3D(listener, emitterParams);
                }

                // This runs after Apply3D, so a positional cue starts with its 3D settings already
                // in place.
                if (SendPlayCommand)
                {
                    Cue.Play();
                    this.SendPlayCommand = false;
                    IsPlaying = true;
                }
            }
            
            
            // The stop block runs after the play block. Play and Stop clear each other's flag, so
            // normally only one of the two is pending.
            if (SendStopCommand)
            {
	            if (Cue!=null)
	            {
	            	Cue.Stop(AudioStopOptions.AsAuthored);
	            	Cue.Dispose();
                	Cue=null;
	            }
	            
	            IsPlaying = false;
	            SendStopCommand = false;
            }

        }


    }
}
