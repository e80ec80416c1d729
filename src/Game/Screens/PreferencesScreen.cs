/*
 * Edits sound volume, music volume, vibration and sensitivity on working copies taken from the
 * saved game, and keeps a second copy of the starting values. Volume changes reach the audio
 * manager at once so they can be heard. Accepting writes back only the changed values and saves if
 * any changed; cancelling restores the starting volumes and rumble setting. Left and right presses
 * are rate limited using the time that Update copies from Globals.time.
 */
using Game.MenuManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Game.Screens
{
    class PreferencesScreen : MenuScreen
    {
        Texture2D backgroundTexture;

        MenuEntry soundVolumeMenuEntry;
        MenuEntry musicVolumeMenuEntry;
        MenuEntry vibrationMenuEntry;
        MenuEntry sensibilityMenuEntry;

        /// <summary>
        /// Working values shown in the entries; they reach the saved game only when the screen is
        /// accepted.
        /// </summary>
        bool vibration = false;
        int soundVolume = 0;
        int musicVolume = 0;
        int sensibilityLevel = 0;

        /// <summary>
        /// Starting values, used on cancel to undo the live audio changes.
        /// </summary>
        bool vibrationPrev = false;
        int soundVolumePrev = 0;
        int musicVolumePrev = 0;
        int sensibilityLevelPrev = 0;

        /// <summary>
        /// Time is refreshed by Update; lastHandledInputTime is when a left or right press was last
        /// acted on.
        /// </summary>
        float Time;
        float lastHandledInputTime;

        public PreferencesScreen(PlayerIndex? i_controllingPLayer)
            : base("Preferences", "music_menuForkSpoon", i_controllingPLayer)
        {
            vibration = Globals.gameManager.SavedGame.RumbleEnabled;
            soundVolume = Globals.gameManager.SavedGame.SoundVolume;
            musicVolume = Globals.gameManager.SavedGame.MusicVolume;
            sensibilityLevel = Globals.gameManager.SavedGame.SensibilityLevel;

            vibrationPrev = vibration;
            soundVolumePrev = soundVolume;
            musicVolumePrev = musicVolume;
            sensibilityLevelPrev = sensibilityLevel;

            // The entries start with empty text, and SetMenuEntryText fills in the labels from the
            // working values.
            soundVolumeMenuEntry = new MenuEntry(string.Empty);
            musicVolumeMenuEntry = new MenuEntry(string.Empty);
            vibrationMenuEntry = new MenuEntry(string.Empty);
            sensibilityMenuEntry = new MenuEntry(string.Empty);

            SetMenuEntryText();
            soundVolumeMenuEntry.NextChoice += soundVolumeMenuEntryNext;
            soundVolumeMenuEntry.PreviousChoice += soundVolumeMenuEntryPrev;
            musicVolumeMenuEntry.NextChoice += musicVolumeMenuEntryNext;
            musicVolumeMenuEntry.PreviousChoice += musicVolumeMenuEntryPrev;
            // Vibration has only two states, so both directions toggle it.
            vibrationMenuEntry.NextChoice += vibrationMenuEntrySelected;
            vibrationMenuEntry.PreviousChoice += vibrationMenuEntrySelected;
            sensibilityMenuEntry.NextChoice += sensibilityMenuEntryNext;
            sensibilityMenuEntry.PreviousChoice += sensibilityMenuEntryPrev;

            MenuEntries.Add(soundVolumeMenuEntry);
            MenuEntries.Add(musicVolumeMenuEntry);
            MenuEntries.Add(vibrationMenuEntry);
            MenuEntries.Add(sensibilityMenuEntry);

            SetHint1("Accept", "textures/menu_accept");
            SetHint2("Back", "textures/menu_back");
        }

        public override void LoadContent()
        {
            backgroundTexture = Globals.contentManager.Load<Texture2D>("textures/menu_background");
        }

        /// <summary>
        /// Besides setting the labels, this pushes both volumes to the audio manager, turning 0 to
        /// 100 percent into 0 to 1 (70 becomes 0.7). A sensibility outside 0 to 2 would give an
        /// empty label, but the step handlers keep it within that range.
        /// </summary>
        private void SetMenuEntryText()
        {
            soundVolumeMenuEntry.Text = "Sound volume: " 
                + soundVolume.ToString() + "%";
            musicVolumeMenuEntry.Text = "Music volume: " 
                + musicVolume.ToString() + "%";
            vibrationMenuEntry.Text = "Vibration: " 
                + (vibration ? "on" : "off");
            sensibilityMenuEntry.Text= "Sensibility: "
                + (sensibilityLevel == 0 ? "Low" : (sensibilityLevel == 1 ? "Medium" : (sensibilityLevel == 2 ? "High" : "")));

            Globals.audioManager.MasterSoundVolume = soundVolume / 100.0f;
            Globals.audioManager.MasterMusicVolume = musicVolume / 100.0f;
        }

        /// <summary>
        /// Steps of 10, clamped at 100: from 95 the value becomes 105 and is clamped to 100.
        /// </summary>
        void soundVolumeMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            soundVolume += 10;

            if (soundVolume > 100)
                soundVolume = 100;

            SetMenuEntryText();
        }

        /// <summary>
        /// Steps of 10, clamped at 0: from 5 the value becomes -5 and is clamped to 0.
        /// </summary>
        void soundVolumeMenuEntryPrev(object sender, PlayerIndexEventArgs e)
        {
            soundVolume -= 10;

            if (soundVolume < 0)
                soundVolume = 0;

            SetMenuEntryText();
        }

        void musicVolumeMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            musicVolume += 10;

            if (musicVolume > 100)
                musicVolume = 100;

            SetMenuEntryText();
        }

        void musicVolumeMenuEntryPrev(object sender, PlayerIndexEventArgs e)
        {
            musicVolume -= 10;

            if (musicVolume < 0)
                musicVolume = 0;

            SetMenuEntryText();
        }

        /// <summary>
        /// Levels 0, 1 and 2 show as Low, Medium and High; the value stops at 2 rather than
        /// wrapping around.
        /// </summary>
        void sensibilityMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            sensibilityLevel++;

            if (sensibilityLevel > 2)
                sensibilityLevel = 2;

            SetMenuEntryText();
        }

        void sensibilityMenuEntryPrev(object sender, PlayerIndexEventArgs e)
        {
            sensibilityLevel--;

            if (sensibilityLevel < 0)
                sensibilityLevel = 0;

            SetMenuEntryText();
        }

        /// <summary>
        /// Only the working value changes here; rumble reaches the input manager when the screen is
        /// accepted.
        /// </summary>
        void vibrationMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            vibration = !vibration;

            SetMenuEntryText();
        }

        public override void HandleInput(InputState input)
        {
            if (ScreenState != ScreenState.Active)
                return;

            PlayerIndex playerIndex;

            // Accept the preferences
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Each setting is compared with the saved game and written only if it differs, so
                // accepting without changes does not save.
                bool somethingChanged = false;

                if (Globals.gameManager.SavedGame.RumbleEnabled != vibration)
                {
                    Globals.gameManager.SavedGame.RumbleEnabled = vibration;

                    // Rumble takes effect through the input manager at once.
                    Globals.inputManager.RumbleEnabled = vibration;

                    somethingChanged = true;
                }

                if (Globals.gameManager.SavedGame.SoundVolume != soundVolume)
                {
                    Globals.gameManager.SavedGame.SoundVolume = soundVolume;

                    Globals.audioManager.MasterSoundVolume = soundVolume / 100.0f;

                    somethingChanged = true;
                }

                if (Globals.gameManager.SavedGame.MusicVolume != musicVolume)
                {
                    Globals.gameManager.SavedGame.MusicVolume = musicVolume;

                    Globals.audioManager.MasterMusicVolume = musicVolume / 100.0f;

                    somethingChanged = true;
                }

                if (Globals.gameManager.SavedGame.SensibilityLevel != sensibilityLevel)
                {
                    Globals.gameManager.SavedGame.SensibilityLevel = sensibilityLevel;

                    somethingChanged = true;
                }

                // One save covers all the changed settings.
                if (somethingChanged)
                    Globals.gameManager.SaveGameData(ControllingPlayer);

                ExitScreen();

                Globals.audioManager.PlaySound("menu_buttonA");
            }
            // Revert back our value.
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Cancel leaves the saved game untouched and returns audio and rumble to their
                // values when the screen opened.
                Globals.inputManager.RumbleEnabled = vibrationPrev;

                Globals.audioManager.MasterSoundVolume = soundVolumePrev / 100.0f;

                Globals.audioManager.MasterMusicVolume = musicVolumePrev / 100.0f;

                ExitScreen();

                Globals.audioManager.PlaySound("menu_buttonB");
            }
            else if (input.IsMenuLeftPressed(ControllingPlayer, out playerIndex) && Time > lastHandledInputTime + 0.1f)
            {
                // A left press acts only if more than 0.1 has passed on Time since the last
                // handled press. For example, with the last press at 2.00, a press at 2.05 is
                // skipped. A press that comes too soon falls through to the later branches and, if
                // none match, to base.HandleInput.
                Globals.audioManager.PlaySound("menu_selectionHorizontal");

                // The count check avoids passing an entry when the menu is empty; the base routine
                // then works on the highlighted entry.
                if (MenuEntries.Count > 0)
                    OnPrevChoiceEntry(selectedEntry, playerIndex);

                lastHandledInputTime = Time;
            }
            else if (input.IsMenuRightPressed(ControllingPlayer, out playerIndex) && Time > lastHandledInputTime + 0.1f)
            {
                // Uses the same 0.1 throttle as the left press, but moves the highlighted entry to
                // its next choice.
                Globals.audioManager.PlaySound("menu_selectionHorizontal");

                if (MenuEntries.Count > 0)
                    OnNextChoiceEntry(selectedEntry, playerIndex);

                lastHandledInputTime = Time;
            }
            else
            {
                base.HandleInput(input);
            }
        }

        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            // Copied after the base update, so the throttle in HandleInput compares against a
            // current time.
            Time = Globals.time;
        }

        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            Viewport viewport = Globals.graphicsDevice.Viewport;

            Rectangle backgroundRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);

            Color color = new Color(255, 255, 255, TransitionAlpha);

            // The background is drawn first, faded with TransitionAlpha, and base.Draw then draws
            // the entries on top.
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, backgroundRectangle, color);
            spriteBatch.End();

            base.Draw();
        }
    }
}
