/*
 * Wraps a signed-in gamer and keeps an avatar model in step with that gamer's avatar. The
 * constructor sets the presence mode, subscribes to AvatarChanged and builds the first model.
 * Every change rebuilds the model through the same method, and Dispose releases it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Game.MenuManagement;
using Game.ProfileManagement;
using Game.AvatarManagement;

//
// Profile and persistence stuff.

namespace Game.ProfileManagement
{
    public class Profile : IDisposable
    {

        //
        // Fields

        public SignedInGamer gamer;
        public AvatarModel model;


        //
        // Constructor

        public Profile(SignedInGamer i_gamer)
        {
            this.gamer = i_gamer;

            // Set default presence to use string in RCRacing360.app
            this.gamer.Presence.PresenceMode = GamerPresenceMode.AtAppTitleScreen;

            // Create avatar now
            this.gamer.AvatarChanged += this.InitializeAvatar;
            this.InitializeAvatar();
        }


        //
        // InitializeStorage

        void InitializeStorage()
        {
        }


        //
        // InitializeAvatar

        void InitializeAvatar()
        {
            // Returns early when the avatar, its description or its validity is missing, leaving
            // any existing model untouched.
            if (this.gamer.Avatar == null || this.gamer.Avatar.Description == null || !this.gamer.Avatar.IsValid)
            {
                return;
            }

            // The old model is disposed before its replacement is created, so only one model is
            // held at a time.
            if (this.model != null)
            {
                this.model.Dispose();
                this.model = null;
            }

            this.model = new AvatarModel(this.gamer.Avatar);
        }


        //
        // InitializeAvatar

        void InitializeAvatar(object sender, EventArgs e)
        {
            // Event adapter so that AvatarChanged can reuse the parameterless rebuild.
            this.InitializeAvatar();
        }


        //
        // PromptForStorageContainer

        public void PromptForStorageContainer()
        {
        }


        //
        // Dispose

        public void Dispose()
        {
            this.gamer.AvatarChanged -= this.InitializeAvatar;
            this.gamer = null;

            if (this.model != null)
            {
                this.model.Dispose();
                this.model = null;
            }
        }


        //
        // Update

        public void Update()
        {
        }


        //
        // Synchronize

        public void Synchronize()
        {
        }
    }

}
