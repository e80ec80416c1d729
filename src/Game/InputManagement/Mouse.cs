/*
 * Wraps the XNA mouse and keeps the current and previous readings so callers can compare frames.
 * Update moves the current state into lastState before reading a new one. SetPosition moves the
 * cursor and rereads the state, so Position and GetPoint report the new spot without waiting for
 * Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.InputManagement
{
    /// <summary>
    /// Represents the Mouse, the container for the Mouse state.
    /// Includes helper methods and properties to simplify handling.
    /// </summary>
    public class Mouse
    {
        #region Public Properties

        // The Mouse state.
        public MouseState state = new MouseState();
        
        // The previous Mouse state.
        public MouseState lastState = new MouseState();
        
        // Determines whether a Mouse was detected or not.
        public bool mouseDetected = false;

        public Vector2 Position
        {
            // Builds a new vector from the integer coordinates of the current state on every read.
            get { return new Vector2(state.X, state.Y); }            
        }

        /// <summary>
        /// Converts the current Mouse position to a Point.
        /// </summary>
        /// <returns>Returns the Mouse position as a Point.</returns>
        public Point GetPoint()
        {
            return new Point(state.X, state.Y);
        }

        /// <summary>
        /// Does a forced set of Mouse position.
        /// </summary>
        /// <param name="x">The new X-Position for the mouse cursor.</param>
        /// <param name="y">The new Y-Position for the mouse cursor.</param>
        public void SetPosition(int x, int y)
        {
            Microsoft.Xna.Framework.Input.Mouse.SetPosition(x, y);
            // lastState is left unchanged, so the next Update stores this forced state as the
            // previous one.
            state = Microsoft.Xna.Framework.Input.Mouse.GetState();
        }

        /// <summary>
        /// Stores the mouse wheel value.
        /// </summary>
        public int mouseWheelValue = 0;

        /// <summary>
        /// Stores the mouse wheel delta,
        /// </summary>
        public int mouseWheelDelta = 0;

        /// <summary>
        /// The Point at which the user started dragging the Mouse.
        /// </summary>
        public Point startDraggingPos = new Point();

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the Mouse state.
        /// </summary>
        public void Update()
        {
            // Copying first keeps the previous frame's reading, which any comparison between state
            // and lastState depends on.
            lastState = state;
            state = Microsoft.Xna.Framework.Input.Mouse.GetState();            
        }

        #endregion

    }
}
