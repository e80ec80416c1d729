/*
 * Adapts a LocalityQueryDB spatial grid to the IProximityDatabase interface used by the steering
 * code. Each object gets a TokenType holding a ClientProxy in the grid; the owner reports moves
 * with UpdateForNewPosition and asks FindNeighbors for objects within a radius, and disposing the
 * token takes it out of the grid. Counts and neighbor lists are gathered through static callbacks
 * that receive the caller's state object.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
	public class LocalityQueryProximityDatabase<ContentType> : IProximityDatabase<ContentType>
		where ContentType : class
	{
		private LocalityQueryDB lq;

		/// <summary>
		/// Creates a LocalityQueryProximityDatabase that will contain objects in the 
		/// axis aligned box defined by the center; and dimensions.
		/// </summary>
		/// <param name="center">The center of the LQDatabase</param>
		/// <param name="dimensions">The X/Y/Z distance of the LQDatabase</param>
		/// <param name="divisions">The number of divisions along the X/Y/Z axis. These values will be
		/// rounded to the nearest whole number.</param>
		public LocalityQueryProximityDatabase( Vector3 center, Vector3 dimensions, Vector3 divisions )
		{
			Vector3 halfDim = dimensions * 0.5f;
			Vector3 lowerLeft = center - halfDim;
			// The grid's origin is the lower-left corner: center (0,0,0) with dimensions
			// (100,10,100) gives origin (-50,-5,-50). Math.Round rounds halves to even, so 9.5
			// divisions become 10 and 10.5 also become 10.
			lq = new LocalityQueryDB( lowerLeft, dimensions, (int)System.Math.Round( divisions.X ), (int)System.Math.Round( divisions.Y ), (int)System.Math.Round( divisions.Z ) );
		}

		public ITokenForProximityDatabase<ContentType> AllocateToken( ContentType parentObject )
		{
			return new TokenType( parentObject, this );
		}

		public int Count
		{
			get
			{
				// A one-element array acts as a mutable counter that the callback can reach
				// through the object-typed state.
				int[] count = new int[1];
				lq.MapOverAllObjects( CounterCallBackFunction, count );
				return count[0];
			}
		}

		public static void CounterCallBackFunction( object clientObject, float distanceSquared, object clientQueryState )
		{
			int[] count = clientQueryState as int[];
			if ( count != null )
				count[0]++;
		}

		public class TokenType : ITokenForProximityDatabase<ContentType>, System.IDisposable
		{
			private LocalityQueryDB.ClientProxy proxy;
			private LocalityQueryDB lq;

			public TokenType( ContentType parentObject, LocalityQueryProximityDatabase<ContentType> database )
			{
				proxy = new LocalityQueryDB.ClientProxy( parentObject );
				this.lq = database.lq;
			}

			#region IDisposable Members
			public void Dispose()
			{
				Dispose( true );
				System.GC.SuppressFinalize( this );
			}

			protected virtual void Dispose( bool disposing )
			{
				// The proxy is set to null after removal, so a second Dispose does nothing.
				if ( !( proxy == null ) )
				{
					// Remove proxy from database
					lq.RemoveFromBin( ref proxy );
					proxy = null;
				}
			}
			#endregion

			#region ITokenForProximityDatabase<ContentType> Members
			public void UpdateForNewPosition( Vector3 p )
			{
				lq.UpdateForNewLocation( ref proxy, p );
			}

			public void FindNeighbors( Vector3 center, float radius, ref System.Collections.Generic.List<ContentType> results )
			{
				// Matches are appended to results without clearing it, so the caller must clear
				// the list between queries.
				lq.MapOverAllObjectsInLocality( center, radius, perNeighborCallBackFunction, results );
			}
			#endregion

			public static void perNeighborCallBackFunction( object clientObject, float distanceSquared, object clientQueryState )
			{
				List<ContentType> list = (List<ContentType>)( clientQueryState );
				list.Add( (ContentType)( clientObject ) );
			}

		}
	}
}
