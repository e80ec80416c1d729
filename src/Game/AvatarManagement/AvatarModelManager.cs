/*
 * Holds a pool of 16 random avatar models and four small sets of shared clap, wave, celebrate and
 * stand animations, and advances those animations on a worker thread. Initialize must run first:
 * it builds the animations and models and starts the thread. Each frame the caller calls Update to
 * release one round of animation updates, then Synchronize to wait for that round to finish, so
 * the two AutoResetEvents pair one Update with one Synchronize. Dispose and the game's Exiting
 * event both abort the thread.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace Game.AvatarManagement
{
	public class AvatarModelManager : IDisposable
	{
		public void Dispose()
		{
			if ( IsDisposed )
				return;
			IsDisposed = true;
			if ( thread != null )
			{
				thread.Abort();
				thread.Join();
			}
			foreach ( AvatarModel model in AvatarModels )
				model.Dispose();
			signalStartUpdate.Close();
			signalEndSync.Close();
		}

		public void InitializeAnimations()
		{
			for ( int i = 0; i < 3; i++ )
			{
				AvatarAnimation clap = new AvatarAnimation( AvatarAnimationPreset.Clap );
				// Each copy starts at a random point in the clip so avatars sharing a preset do
				// not move in step.
				float randomTime = RandomGenerator.RandomFloat() * (float)clap.Length.TotalSeconds;
				clap.CurrentPosition = TimeSpan.FromSeconds( randomTime );
				ClapAnimations.Add( clap );
			}

			for ( int i = 0; i < 3; i++ )
			{
				AvatarAnimation wave = new AvatarAnimation( AvatarAnimationPreset.Wave );
				float randomTime = RandomGenerator.RandomFloat() * (float)wave.Length.TotalSeconds;
				wave.CurrentPosition = TimeSpan.FromSeconds( randomTime );
				WaveAnimations.Add( wave );
			}


			for ( int i = 0; i < 3; i++ )
			{
				AvatarAnimation celebrate = new AvatarAnimation( AvatarAnimationPreset.Celebrate );
				float randomTime = RandomGenerator.RandomFloat() * (float)celebrate.Length.TotalSeconds;
				celebrate.CurrentPosition = TimeSpan.FromSeconds( randomTime );
				CelebrateAnimations.Add( celebrate );
			}

			for ( int i = 0; i < 3; i++ )
			{
				AvatarAnimation stand = new AvatarAnimation( AvatarAnimationPreset.Stand0 );
				float randomTime = RandomGenerator.RandomFloat() * (float)stand.Length.TotalSeconds;
				stand.CurrentPosition = TimeSpan.FromSeconds( randomTime );
				StandAnimations.Add( stand );
			}
		}

		public AvatarAnimation GetRandomClapAnimation()
		{
			// Returns one of the shared instances, so several avatars may play the very same
			// animation object and stay in step with each other.
			return ClapAnimations[RandomGenerator.RandomInt( 0, ClapAnimations.Count - 1 )];
		}

		public AvatarAnimation GetRandomWaveAnimation()
		{
			return WaveAnimations[RandomGenerator.RandomInt( 0, WaveAnimations.Count - 1 )];
		}

		public AvatarAnimation GetRandomCelebrateAnimation()
		{
			return CelebrateAnimations[RandomGenerator.RandomInt( 0, CelebrateAnimations.Count - 1 )];
		}

		public AvatarAnimation GetRandomStandAnimation()
		{
			return StandAnimations[RandomGenerator.RandomInt( 0, StandAnimations.Count - 1 )];
		}

		public void Initialize()
		{
			InitializeAnimations();

			for ( int i = 0; i < 16; i++ )
			{
				AvatarModels.Add( new AvatarModel( AvatarDescription.CreateRandom() ) );
			}
			thread = new Thread( ThreadMain ) { Name = "AvatarModelManager Thread", Priority = ThreadPriority.Normal };
			Globals.game.Exiting += delegate( object sender, EventArgs e )
			{
				if ( thread != null )
					thread.Abort();
			};
			thread.Start();
		}

		public AvatarModel GetModel( int index )
		{
			// The index wraps modulo the pool size: with 16 models, index 17 returns model 1.
			return AvatarModels[index % AvatarModels.Count];
		}

		private void UpdateAnimations()
		{
			foreach ( AvatarAnimation anim in ClapAnimations )
				anim.Update( TimeSpan.FromSeconds( Globals.elapsedTime ), true );

			foreach ( AvatarAnimation anim in CelebrateAnimations )
				anim.Update( TimeSpan.FromSeconds( Globals.elapsedTime ), true );

			foreach ( AvatarAnimation anim in WaveAnimations )
				anim.Update( TimeSpan.FromSeconds( Globals.elapsedTime ), true );

			foreach ( AvatarAnimation anim in StandAnimations )
				anim.Update( TimeSpan.FromSeconds( Globals.elapsedTime ), true );
		}

		public Thread thread;

		void ThreadMain()
		{
			// SetProcessorAffinity is the Xbox 360 XNA call that pins this thread to hardware
			// thread 4.
			Thread.CurrentThread.SetProcessorAffinity( new[] { 4 } );
			while ( true )
			{
				// Blocks until Update signals; each Set releases exactly one pass because the
				// event resets itself when the wait returns.
				signalStartUpdate.WaitOne();
				// Makes sure this thread sees values such as Globals.elapsedTime written by the
				// main thread before the signal.
				Thread.MemoryBarrier();

				UpdateAnimations();

				// Releases one waiting Synchronize call.
				signalEndSync.Set();
			}
		}

		public void Update()
		{
			signalStartUpdate.Set();
		}

		public void Synchronize()
		{
			// Blocks the caller until the worker finishes the pass started by Update; without a
			// preceding Update this wait does not return.
			signalEndSync.WaitOne();
		}

		AutoResetEvent signalStartUpdate = new AutoResetEvent( false );
		AutoResetEvent signalEndSync = new AutoResetEvent( false );
		public List<AvatarModel> AvatarModels = new List<AvatarModel>();
		public List<AvatarAnimation> ClapAnimations = new List<AvatarAnimation>();
		public List<AvatarAnimation> CelebrateAnimations = new List<AvatarAnimation>();
		public List<AvatarAnimation> WaveAnimations = new List<AvatarAnimation>();
		public List<AvatarAnimation> StandAnimations = new List<AvatarAnimation>();

		private bool IsDisposed = false;
	}
}
