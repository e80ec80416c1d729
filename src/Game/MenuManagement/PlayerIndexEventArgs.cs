/*
 * Event data for menu events that carries the index of the player who raised the event. The index
 * is set once in the constructor and read through the PlayerIndex property.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game.MenuManagement
{
    /// <summary>
    /// Helper class represents the EventArgs used with menu Acceptd and Cancel events,
    /// which include the <see cref="PlayerIndex"/>
    /// that caused the event to be raised.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="playerIndex">The player who raised the event.</param>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }


        /// <summary>
        /// Gets the player who raised the event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        /// <summary>
        /// Backing field, assigned only in the constructor.
        /// </summary>
        PlayerIndex playerIndex;
    }
}
