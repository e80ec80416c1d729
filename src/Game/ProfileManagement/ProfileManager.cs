/*
 * Keeps one Profile per controller slot, indexed by PlayerIndex, creating and disposing profiles
 * as GamerServices reports sign-ins and sign-outs. Initialize must be called once to subscribe to
 * those events. Update and Synchronize both call Update on every live profile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;


namespace Game.ProfileManagement
{
	public class ProfileManager
	{
		public Profile[] profile = new Profile[4];

		public ProfileManager()
		{

		}

		public void Initialize()
		{

			SignedInGamer.SignedIn += new System.EventHandler<SignedInEventArgs>(GamerSignedIn);
			SignedInGamer.SignedOut += new System.EventHandler<SignedOutEventArgs>(GamerSignedOut);
		}

		public void Update()
		{

			for (int i = 0; i < 4; ++i)
			{
				if (profile[i] != null)
				{
					profile[i].Update();
				}
			}
		}

		public void Synchronize()
		{
			for (int i = 0; i < 4; ++i)
			{
				if (profile[i] != null)
				{
					profile[i].Update();
				}
			}
		}


		void GamerSignedIn(object sender, SignedInEventArgs e)
		{
			// A repeat sign-in on the same slot disposes the old profile before replacing it.
			int i = (int)e.Gamer.PlayerIndex;
			if (profile[i] != null)
			{
				profile[i].Dispose();
				profile[i] = null;
			}
			profile[i] = new Profile(e.Gamer);
		}


		void GamerSignedOut(object sender, SignedOutEventArgs e)
		{
			int i = (int)e.Gamer.PlayerIndex;
			// Expects a profile at this slot, created by an earlier sign-in event.
			profile[i].Dispose();
			profile[i] = null;
		}


	}
}
