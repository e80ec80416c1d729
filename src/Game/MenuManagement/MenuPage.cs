using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Game.MenuManagement
{
    /// <summary>
    /// MenuPage is the base class for all screens.
    /// </summary>
    public abstract class MenuPage : IDisposable
    {
        public MenuPage(PlayerIndex? i_playerIndex)
        {
            this.ControllingPlayer = i_playerIndex;
        }

        public virtual void Dispose() {}

        #region Properties

        /// <summary>
        /// Set in accordance to DX's "isPopup" property - determines whether the screens that are
        /// still on the screens stack are part of the shown screens
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }
        private bool isPopup = false;

        /// <summary>
        /// Set to "true" once the screen is going to be removed from the screens stack
        /// </summary>
        public bool CanBeRemoved
        {
            get { return canBeRemoved; }
            protected internal set { canBeRemoved = value; }
        }
        private bool canBeRemoved = false;

        /// <summary>
        /// Time to fade the screen on
        /// </summary>
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }
        private TimeSpan transitionOnTime = TimeSpan.Zero;

        /// <summary>
        /// Time to fade the screen off
        /// </summary>
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }
        private TimeSpan transitionOffTime = TimeSpan.Zero;

        /// <summary>
        /// Start with value of "1", it indicates how much the screen is disappearing
        /// 0 ... fully visible
        /// 1 ... out of the screen
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }
        private float transitionPosition = 1.0f;

        /// <summary>
        /// Returns the screen state the screen is currently in
        /// </summary>
        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }
        private ScreenState screenState;

        /// <summary>
        /// Screen state captured at the last synchronization
        /// </summary>
        public ScreenState RenderState
        {
            get { return renderState; }
            protected set { renderState = value; }
        }
        private ScreenState renderState;

        /// <summary>
        /// Indicates whether the screen is exiting to transition off
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }
        private bool isExiting = false;

        /// <summary>
        /// Indicates whether the screen is loaded or not
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            protected internal set { isLoaded = value; }
        }
        private bool isLoaded = false;

        /// <summary>
        /// Indicates whether the screen is active
        /// </summary>
        public bool IsActive
        {
            get { return (!otherScreenHasFocus &&
                          ((screenState == ScreenState.TransitionOn) ||
                           (screenState == ScreenState.Active))); }
        }
        private bool otherScreenHasFocus = false;

        /// <summary>
        /// Byte value determining the screen's transparency
        /// </summary>
        public byte TransitionAlpha;

        /// <summary>
        /// Determines which controller the screen belongs to
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }
        private PlayerIndex? controllingPlayer;

        #endregion

        #region Methods

        /// <summary>
        /// Loads content specific to the screen - should be overriden in subclasses
        /// </summary>
        public virtual void LoadContent() {}

        /// <summary>
        /// Unloads content specific to the screen - should be overriden in subclasses
        /// </summary>
        public virtual void UnloadContent() {}

        /// <summary>
        /// Updates the screen
        /// </summary>
        /// <param name="otherScreenHasFocus">Indicates whether another screen has focus</param>
        /// <param name="coveredByOtherScreen">Indicates whether the screen next on the stack
        /// covers the current screen</param>
        public virtual void Update(bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;                

            if (IsExiting)
            {
                // If the screen is exiting
                ScreenState = ScreenState.TransitionOff;

                if (!UpdateTransition(transitionOffTime, 1))
                {
                    // Once transitioning off completes
                    canBeRemoved = true;
                }
            }
            else if (coveredByOtherScreen)
            {
                // If the current screen is covered by another
                // Update the transition position according to the "TransitionOffTime" property
                if (UpdateTransition(transitionOffTime, 1))
                {
                    ScreenState = ScreenState.TransitionOff;
                }
                else
                {
                    ScreenState = ScreenState.Hidden;
                }
            } // if
            else
            {
                // Update hte transition according to the "TransitionOnTime" property - the screen
                // is on top of the screens stack also not exiting
                if (UpdateTransition(transitionOnTime, -1))
                {
                    ScreenState = ScreenState.TransitionOn;
                }
                else
                {
                    ScreenState = ScreenState.Active;
                }
            }  // else              
        }

        /// <summary>
        /// Auxillaary function for updating the screen transition state
        /// </summary>
        /// <param name="time">Time to transition on/off</param>
        /// <param name="direction">Determines whether we're transitioning on or off</param>
        /// <returns>"true" if the transitioning state is on, "false" otherwise</returns>
        private bool UpdateTransition(TimeSpan time, int direction)
        {
            // Indicates how much the transition position should change
            float transitionDelta;

            if (time == TimeSpan.Zero)
            {
                transitionDelta = 1;
            }
            else
            {
                transitionDelta = Globals.elapsedTime / (float)time.TotalSeconds;
            }

            // Update transition position
            float potentialTransitionPosition = transitionPosition + transitionDelta * direction;

            // Check whether the transition is completed
            if (((direction < 0) && (potentialTransitionPosition <= 0)) ||
                ((direction > 0) && (potentialTransitionPosition >= 1)))
            {
                transitionPosition = MathHelper.Clamp(potentialTransitionPosition, 0, 1);
                return false;
            }

            transitionPosition = potentialTransitionPosition;
            return true;
        }

        /// <summary>
        /// Handles screen specific input
        /// </summary>
        /// <param name="input">InputState object to read input from</param>
        public virtual void HandleInput(InputState input) {}

        /// <summary>
        /// Prepares the screen for drawing - should be overriden in subclasses
        /// </summary>
        public virtual void PrepareForDraw() {}

        /// <summary>
        /// Draws the screen
        /// </summary>
        public virtual void Draw() {}

        /// <summary>
        /// Synchronize
        /// </summary>
        public virtual void Synchronize()
        {
            // Update transparency
            TransitionAlpha = (byte)(255f - (MathHelper.Clamp((TransitionPosition * 2), 0, 1) * 255f));                
            renderState = screenState;
        }

        /// <summary>
        /// Exits the screen
        /// If the transition time is zero, then it indicates that we can remove the
        /// screen since there is an immediate system query after exiting the screen
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                canBeRemoved = true;
                return;
            } // if

            isExiting = true;
        }

     #endregion
    }
}
