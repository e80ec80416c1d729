/*
 * Shows a pulsing "Saving..." popup while a background thread writes the saved game. The first
 * Update starts the thread, which runs a loop driven by status: try to save, show an error box,
 * wait for the player's answer, or cancel. A Guide message box callback records the answer in
 * PlayerDecisionArrived and PlayerDecisionRetry, and the thread polls those flags. When the thread
 * leaves its loop it sets finished_saving, and the next Update closes the screen.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Game.MenuManagement;

namespace Game.Screens
{
    /// <summary>
    /// Popup screen that saves the user data on a separate thread and
    /// asks the player whether to retry when saving fails.
    /// </summary>
    public class SavingScreen : MenuScreen
    {
        #region Fields

        const string message = "Saving...";
        bool finished_saving;
        bool started_saving;
        
        /// <summary>
        /// Held by the saving thread while it reads the player's decision flags and picks the next
        /// status.
        /// </summary>
        Mutex mutex = new Mutex();
        /// <summary>
        /// Starts at the enum default, TryToSave, so the thread's first pass tries to save.
        /// </summary>
        SavingStatus status;
        bool PlayerDecisionArrived;
        bool PlayerDecisionRetry;

        Thread savingContentThread;
        float loadAnimationTimer = 0.0f;
        #endregion

        #region Initialization

        public SavingScreen(PlayerIndex? i_controllingPLayer)
            : base(null, null, i_controllingPLayer)
        {
            IsPopup = true;
            finished_saving = false;
            started_saving = false;
        }

        /// <summary>
        /// Loads graphics content for this game screen.
        /// </summary>
        public override void LoadContent()
        {
        }
        #endregion

        #region Saving Thread

        /// <summary>
        /// The states of the saving thread's loop; only the saving thread itself changes status.
        /// </summary>
        enum SavingStatus
        {
            TryToSave,
            Cancel,
            ShowErrorMessage,
            WaitForUserDecision
        }

        /// <summary>
        /// Called when the message box closes. Button 0 is "Yes" because the buttons are passed as
        /// { "Yes", "No" }; a null result, meaning the box was dismissed, counts as No and leads to
        /// Cancel.
        /// </summary>
        private void RetrySavingProcessCallback(IAsyncResult ar)
        {
            int? retrySaving = Guide.EndShowMessageBox(ar);
            
            //trys saving again
            if (retrySaving.HasValue && retrySaving.Value == 0)
            {
                PlayerDecisionRetry = true;
            }
            else
            {
                PlayerDecisionRetry = false;
            }

            // Set last, after PlayerDecisionRetry, since the thread reads the retry choice only
            // once this flag is true.
            PlayerDecisionArrived = true;
        }

        private void StartSavingProcess()
        {
            // Set before the thread is created, so later Updates never start a second saving
            // thread.
            started_saving = true;

            // Save the game on a seperate thread
            savingContentThread = new Thread(() =>
            {
                // On Xbox 360 this pins the thread to hardware thread 5.
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });

                Thread.MemoryBarrier();
                while (true)
                {
                    if (status == SavingStatus.TryToSave)
                    {
                        StorageDevice device = Globals.storageManager.Device;

                        // With no device, or a disconnected one, the thread waits a second and
                        // stays in TryToSave, so it keeps waiting until a device becomes
                        // available.
                        if (device == null || device.IsConnected == false)
                        {
                            Thread.Sleep(1000);
                        }
                        else if (Globals.gameManager.SavedGame.Save(Globals.storageManager.Device))
                        {
                            // A successful save is one of only two ways out of the loop; Cancel is
                            // the other.
                            break;
                        }
                        else
                        {
                            //saving process ended with an error
                            status = SavingStatus.ShowErrorMessage;
                        }
                    }
                    else if (status == SavingStatus.Cancel)
                    {
                        break;
                    }
                    else if (status == SavingStatus.ShowErrorMessage)
                    {
                        try
                        {
                            // The box is only requested while no Guide UI is showing; otherwise,
                            // or if the request throws, the thread retries once a second.
                            if (Guide.IsVisible == false)
                            {
                                // Cleared before the box opens, so a decision left over from an
                                // earlier error is not read as the new answer.
                                PlayerDecisionArrived = false;
                                Guide.BeginShowMessageBox(ControllingPlayer == null? PlayerIndex.One:ControllingPlayer.Value, "Error", "An error occurred during the saving process of user data. Do you want to retry?", new string[] { "Yes", "No" }, 0, MessageBoxIcon.Error, RetrySavingProcessCallback, null);
                                // Status changes only after the request has been accepted, so a
                                // failed request is tried again on the next pass.
                                status = SavingStatus.WaitForUserDecision;
                            }
                            else
                            {
                                Thread.Sleep(1000);
                            }
                        }
                        catch (Exception e)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else if (status == SavingStatus.WaitForUserDecision)
                    {
                        mutex.WaitOne();
                        Thread.MemoryBarrier();
                        // Polls once a second until the callback has delivered the answer; Yes
                        // goes back to saving, No cancels.
                        if (PlayerDecisionArrived)
                        {
                            if (PlayerDecisionRetry)
                            {
                                status = SavingStatus.TryToSave;
                            }
                            else
                            {
                                status = SavingStatus.Cancel;
                            }
                            mutex.ReleaseMutex();
                        }
                        else
                        {
                            mutex.ReleaseMutex();
                            Thread.Sleep(1000);
                        }
                    }
                }
                
                
                
                
                // Runs after either a successful save or a cancel, so the screen closes in both
                // cases.
                savingContentThread = null;

                // Signal the screen that saving has finished.
                finished_saving = true;
            });

            savingContentThread.Priority = ThreadPriority.Normal;
            savingContentThread.Name = "Saving Thread";

            // Start saving.
            savingContentThread.Start();
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the saving screen.
        /// </summary>
        public override void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Call the base update method and option selection
            base.Update(otherScreenHasFocus, coveredByOtherScreen);

            // The thread is started from the first Update rather than the constructor, once the
            // screen is being updated.
            if (!started_saving)
            {
                StartSavingProcess();
            }

            // finished_saving is written by the saving thread; this check is what closes the
            // popup.
            if (finished_saving)
            {
                // Once saving has finished, close this screen.
                ExitScreen();
            }
        }

        /// <summary>
        /// Draws the saving screen.
        /// </summary>
        public override void Draw()
        {
            SpriteBatch spriteBatch = Globals.spriteBatch;
            SpriteFont font = Globals.screenManager.MenuTitleFont;

            loadAnimationTimer += Globals.elapsedTime;
            // The anchor point is at 95% of the safe area's width and height, near the
            // bottom-right corner; the text is centred on it.
            Vector2 messageAnchor = new Vector2(Globals.safeViewport.Left + Globals.safeViewport.Width * 0.95f,
                Globals.safeViewport.Top + Globals.safeViewport.Height * 0.95f);

            Vector2 stringSize = font.MeasureString(message);
            Vector2 messagePos = messageAnchor - stringSize / 2;

            // The blend weight 0.5 + 0.5·sin(10t) swings between 0 and 1 about every 0.63 s,
            // pulsing the text between white and orange-red.
            Color mixedColor = Color.Lerp(Color.White, new Color(
                255, 51, 0, 0), 0.5f + 0.5f * MathUtils.Sin(10 * loadAnimationTimer));
            // The alpha is replaced with the transition alpha, so the pulse changes only the
            // colour while the fade still applies.
            mixedColor.A = TransitionAlpha;
            spriteBatch.Begin();
            Globals.videoManager.DrawShadowedString(message, font, messagePos,
                1f, mixedColor);
            spriteBatch.End();
            base.Draw();
        }
        #endregion

        #region Input

        /// <summary>
        /// Empty, so the player can't close the popup; only the end of the saving thread does.
        /// </summary>
        public override void HandleInput(InputState input)
        {
        }

        #endregion

        public override void Synchronize()
        {
            base.Synchronize();

            // If the thread is not visible, sleep for one frame.
            if (ScreenState != ScreenState.Active && ScreenState != ScreenState.TransitionOff)
            {
                Thread.Sleep(33);
            }
        }
    }
}
