// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GamerServices gamers: local profiles signed in on the four
// player indices. GamerServicesComponent signs in "Player1" on PlayerIndex.One when it initializes; tests sign
// gamers in and out with the stand-in's SignedInGamer.SignIn/SignOut. Every gamer may purchase content.
// The SignedIn/SignedOut events are raised synchronously on the caller's thread.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private readonly string gamertag;

        internal Gamer(string gamertag)
        {
            this.gamertag = gamertag;
        }

        public string Gamertag
        {
            get { return gamertag; }
        }

        public override string ToString()
        {
            return gamertag;
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        private static readonly object gamersLock = new object();
        private static readonly SignedInGamer[] gamers = new SignedInGamer[4];

        private readonly PlayerIndex playerIndex;
        private readonly GamerPresence presence = new GamerPresence();
        private readonly GamerPrivileges privileges = new GamerPrivileges();
        private readonly AvatarDescription avatar = AvatarDescription.CreateRandom();

        private SignedInGamer(PlayerIndex playerIndex, string gamertag)
            : base(gamertag)
        {
            this.playerIndex = playerIndex;
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public event EventHandler<EventArgs> AvatarChanged;

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        public GamerPresence Presence
        {
            get { return presence; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }

        public AvatarDescription Avatar
        {
            get { return avatar; }
        }

        // Stand-in (tests): signs a gamer in on the index (signing out whoever was there) and raises SignedIn.
        public static SignedInGamer SignIn(PlayerIndex index, string gamertag)
        {
            SignOut(index);
            SignedInGamer gamer = new SignedInGamer(index, gamertag);
            lock (gamersLock)
            {
                gamers[(int)index] = gamer;
            }
            EventHandler<SignedInEventArgs> handler = SignedIn;
            if (handler != null)
            {
                handler(null, new SignedInEventArgs(gamer));
            }
            return gamer;
        }

        // Gamers stay signed in for the whole process: a new GamerServicesComponent announces those
        // already signed in, and signs one local gamer in on PlayerIndex.One when nobody is there.
        internal static void SignInLocalGamer()
        {
            SignedInGamer[] signedIn;
            lock (gamersLock)
            {
                signedIn = (SignedInGamer[])gamers.Clone();
            }
            if (signedIn[0] == null)
            {
                SignIn(PlayerIndex.One, "Player1");
                return;
            }
            EventHandler<SignedInEventArgs> handler = SignedIn;
            foreach (SignedInGamer gamer in signedIn)
            {
                if (gamer != null && handler != null)
                {
                    handler(null, new SignedInEventArgs(gamer));
                }
            }
        }

        // Stand-in (tests): signs out the gamer on the index, if any, and raises SignedOut.
        public static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer;
            lock (gamersLock)
            {
                gamer = gamers[(int)index];
                gamers[(int)index] = null;
            }
            EventHandler<SignedOutEventArgs> handler = SignedOut;
            if (gamer != null && handler != null)
            {
                handler(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        private readonly SignedInGamer gamer;

        public SignedInEventArgs(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        public SignedInGamer Gamer
        {
            get { return gamer; }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        private readonly SignedInGamer gamer;

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        public SignedInGamer Gamer
        {
            get { return gamer; }
        }
    }

    public enum GamerPresenceMode
    {
        AtAppTitleScreen = 48
    }

    public sealed class GamerPresence
    {
        internal GamerPresence()
        {
        }

        public GamerPresenceMode PresenceMode { get; set; }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            SignedInGamer.SignInLocalGamer();
        }
    }
}
