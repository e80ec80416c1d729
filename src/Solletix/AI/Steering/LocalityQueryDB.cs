/*
 * Spatial grid for proximity queries. An axis-aligned box, given by its origin (lowest corner) and
 * its dimensions, is cut into divx by divy by divz bins; one more bin holds everything outside the
 * box. Each client object is wrapped in a ClientProxy that remembers its position and its bin.
 * UpdateForNewLocation moves a proxy to the bin of its new position, RemoveFromBin takes it out,
 * and the two Map methods call a callback for every object, or for every object within a radius of
 * a point, passing the squared distance and the caller's state object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// Called once per object found by a LocalityQueryDB query
    /// </summary>
    /// <param name="clientObject">The object stored in the proxy</param>
    /// <param name="distanceSquared">Squared distance from the query center (0 for MapOverAllObjects)</param>
    /// <param name="clientQueryState">State object passed to the query</param>
    public delegate void LQCallBackFunction(object clientObject, float distanceSquared, object clientQueryState);

    /// <summary>
    /// A bin-lattice spatial database
    /// </summary>
    public class LocalityQueryDB
    {
        /// <summary>
        /// Stands for one client object in the database
        /// </summary>
        public class ClientProxy
        {
            /// <summary>
            /// The bin holding this proxy, or null when it is in none
            /// </summary>
            public List<ClientProxy> Bin;

            /// <summary>
            /// The client object
            /// </summary>
            public object Object;

            /// <summary>
            /// Last position given to UpdateForNewLocation
            /// </summary>
            public Vector3 Position;

            public ClientProxy(object clientObject)
            {
                Object = clientObject;
            }
        }

        private Vector3 origin;
        private Vector3 size;
        private int divx;
        private int divy;
        private int divz;

        // divx * divy * divz bins inside the box, indexed x-major
        private List<ClientProxy>[] bins;

        // objects outside the box
        private List<ClientProxy> other = new List<ClientProxy>();

        /// <summary>
        /// Creates a database covering the box from origin to origin + dimensions.
        /// </summary>
        public LocalityQueryDB(Vector3 origin, Vector3 dimensions, int divx, int divy, int divz)
        {
            this.origin = origin;
            this.size = dimensions;
            this.divx = divx;
            this.divy = divy;
            this.divz = divz;

            bins = new List<ClientProxy>[this.divx * this.divy * this.divz];
            for (int i = 0; i < bins.Length; i++)
            {
                bins[i] = new List<ClientProxy>();
            }
        }

        /// <summary>
        /// Records a proxy's new position and moves it to the matching bin.
        /// </summary>
        public void UpdateForNewLocation(ref ClientProxy proxy, Vector3 position)
        {
            List<ClientProxy> newBin = BinForLocation(position);
            proxy.Position = position;

            if (newBin != proxy.Bin)
            {
                RemoveFromBin(ref proxy);
                newBin.Add(proxy);
                proxy.Bin = newBin;
            }
        }

        /// <summary>
        /// Takes a proxy out of its bin, if it is in one.
        /// </summary>
        public void RemoveFromBin(ref ClientProxy proxy)
        {
            if (proxy.Bin != null)
            {
                proxy.Bin.Remove(proxy);
                proxy.Bin = null;
            }
        }

        /// <summary>
        /// Calls func for each object whose position lies strictly within radius of center.
        /// </summary>
        public void MapOverAllObjectsInLocality(Vector3 center, float radius, LQCallBackFunction func, object clientQueryState)
        {
            float radiusSquared = radius * radius;

            // bin coordinates of the query box, before clamping to the lattice
            int minX = Cell(center.X - radius, origin.X, size.X, divx);
            int minY = Cell(center.Y - radius, origin.Y, size.Y, divy);
            int minZ = Cell(center.Z - radius, origin.Z, size.Z, divz);
            int maxX = Cell(center.X + radius, origin.X, size.X, divx);
            int maxY = Cell(center.Y + radius, origin.Y, size.Y, divy);
            int maxZ = Cell(center.Z + radius, origin.Z, size.Z, divz);

            // a query box reaching outside the lattice may find objects in the outside bin
            if (minX < 0 || minY < 0 || minZ < 0 || maxX >= divx || maxY >= divy || maxZ >= divz)
            {
                MapOverBin(other, center, radiusSquared, func, clientQueryState);
            }

            minX = Math.Max(minX, 0);
            minY = Math.Max(minY, 0);
            minZ = Math.Max(minZ, 0);
            maxX = Math.Min(maxX, divx - 1);
            maxY = Math.Min(maxY, divy - 1);
            maxZ = Math.Min(maxZ, divz - 1);

            for (int i = minX; i <= maxX; i++)
            {
                for (int j = minY; j <= maxY; j++)
                {
                    for (int k = minZ; k <= maxZ; k++)
                    {
                        MapOverBin(bins[BinIndex(i, j, k)], center, radiusSquared, func, clientQueryState);
                    }
                }
            }
        }

        /// <summary>
        /// Calls func for every object in the database, with a distance of 0.
        /// </summary>
        public void MapOverAllObjects(LQCallBackFunction func, object clientQueryState)
        {
            foreach (List<ClientProxy> bin in bins)
            {
                foreach (ClientProxy proxy in bin)
                {
                    func(proxy.Object, 0, clientQueryState);
                }
            }
            foreach (ClientProxy proxy in other)
            {
                func(proxy.Object, 0, clientQueryState);
            }
        }

        private static void MapOverBin(List<ClientProxy> bin, Vector3 center, float radiusSquared,
            LQCallBackFunction func, object clientQueryState)
        {
            foreach (ClientProxy proxy in bin)
            {
                float distanceSquared = (proxy.Position - center).LengthSquared();
                if (distanceSquared < radiusSquared)
                {
                    func(proxy.Object, distanceSquared, clientQueryState);
                }
            }
        }

        private List<ClientProxy> BinForLocation(Vector3 position)
        {
            int i = Cell(position.X, origin.X, size.X, divx);
            int j = Cell(position.Y, origin.Y, size.Y, divy);
            int k = Cell(position.Z, origin.Z, size.Z, divz);

            if (i < 0 || j < 0 || k < 0 || i >= divx || j >= divy || k >= divz)
            {
                return other;
            }
            return bins[BinIndex(i, j, k)];
        }

        // Bin coordinate along one axis; negative or >= divisions when outside the box.
        private static int Cell(float value, float axisOrigin, float axisSize, int divisions)
        {
            return (int)Math.Floor((value - axisOrigin) / axisSize * divisions);
        }

        private int BinIndex(int i, int j, int k)
        {
            return (i * divy * divz) + (j * divz) + k;
        }
    }
}
