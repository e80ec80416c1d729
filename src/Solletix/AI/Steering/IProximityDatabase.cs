/*
 * Generic proximity database. Each tracked object gets a token from AllocateToken, carrying the
 * object as its content, and that token is then used to report moves and query neighbours. Count
 * gives how many objects the database holds.
 */
using System;
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// This interface define a proximity database.
    /// </summary>
    /// <typeparam name="ContentType">Type of content object</typeparam>
    public interface IProximityDatabase<ContentType>
    {
        /// <summary>
        /// Allocate a token for this database.
        /// </summary>
        /// <param name="parentObject">content to be stored in the token</param>
        /// <returns>token allocated for this database.</returns>
        ITokenForProximityDatabase<ContentType> AllocateToken(ContentType parentObject);

        /// <summary>
        /// Current number of objects in the proximity database
        /// </summary>
        int Count
        {
            get;
        }
    }
}
