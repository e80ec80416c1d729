/*
 * Builds a menu screen with a title, a music cue name, four entries and two button hints. Each
 * entry's Selected event adds a new screen to the screen manager, passing along the player who
 * made the selection; this screen is not removed here. LoadContent loads a background texture that
 * Draw stretches over the whole viewport, faded by the transition alpha, before the base class
 * draws the menu itself.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Game.MenuManagement;
#endregion

namespace Game.Screens
{
    /// <summary>
    /// The help menu screen is brought up over the top of the main menu
    /// screen, and leads the user to the how-to-play, controls,
    /// preferences and credits screens.
    /// </summary>
    class HelpMenuScreen : MenuScreen
    {
        /// <summary>
        /// This is set only in LoadContent, which must run before Draw uses it.
        /// </summary>
        private Texture2D backgroundTexture;

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpMenuScreen(PlayerIndex? i_controllingPLayer)
            : base("Help & Options",@"music_menuForkSpoon",i_controllingPLayer)
        {


        	// The first argument is the label shown, and the second is the content path of the
        	// entry's icon texture.
        	var menuEntryOptionsHowToPlay = new MenuEntry(@"How to play",@"textures/Menu_ico_HowToPlay");
            var menuEntryOptionsControls = new MenuEntry(@"Controls",@"textures/Menu_ico_controls");
            var menuEntryOptionsPreferences = new MenuEntry(@"Preferences",@"textures/Menu_ico_preferences");
            var menuEntryOptionsCredits = new MenuEntry(@"Credits",@"textures/Menu_ico_credits");

            
            // The entries are added in this order, which is the order in MenuEntries.
            MenuEntries.Add(menuEntryOptionsHowToPlay);
            MenuEntries.Add(menuEntryOptionsControls);
            MenuEntries.Add(menuEntryOptionsPreferences);
            MenuEntries.Add(menuEntryOptionsCredits);
            
            // Each handler opens a different screen for the player index carried in the event
            // arguments.
            menuEntryOptionsHowToPlay.Selected += HowToPlayMenuEntrySelected;
            menuEntryOptionsControls.Selected += ControlsMenuEntrySelected;
            menuEntryOptionsPreferences.Selected += PreferencesMenuEntrySelected;
            menuEntryOptionsCredits.Selected += CreditsMenuEntrySelected;
            // These set the labels and icon textures for the accept and back hints.
            SetHint1("Accept", @"textures/menu_accept");
            SetHint2("Back", @"textures/menu_back");
        }
        #endregion

        /// <summary>
        /// Load graphics content for the game screen.
        /// </summary>
        public override void LoadContent()
        {
            // The texture comes from the shared global content manager, and nothing here unloads
            // it.
            backgroundTexture = Globals.contentManager.Load<Texture2D>(@"textures/menu_background");
        }

        #region Handle Input

        /// <summary>
        /// Event handler for when the How to play menu entry is selected.
        /// </summary>
        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Passing e.PlayerIndex gives control of the new screen to the player who selected the
            // entry.
            Globals.screenManager.AddScreen(new HowToPlayScreen(e.PlayerIndex));
        }

        void ControlsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new ControlsScreen(e.PlayerIndex));
        }

        void PreferencesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new PreferencesScreen(e.PlayerIndex));
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Globals.screenManager.AddScreen(new CreditsScreen(e.PlayerIndex));
        }
        
        /// <summary>
        /// Draws the background screen. 
        /// </summary>
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;
            // A rectangle the size of the viewport stretches the texture to fill the screen at any
            // resolution.
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // TransitionAlpha runs from 0 to 255 and becomes the tint's alpha. For example, at 128
            // the background is drawn about half transparent under the default alpha blending.
            byte fade = TransitionAlpha;

            Color color = new Color(255, 255, 255, fade);

            // The batch is ended before base.Draw, so the background is submitted first and the
            // menu is drawn over it.
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, fullscreen, color);
            spriteBatch.End();
            
            base.Draw();
        }
        #endregion
    }
}
