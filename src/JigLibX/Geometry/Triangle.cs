/*
 * Stores a triangle as one corner plus two edge vectors leaving that corner, and derives
 * everything else on demand from those three vectors: corners, interior points, centre, projected
 * span, plane and normal. GetPoint is the building block that GetSpan and Plane reuse. Because
 * corners 1 and 2 are stored relative to the origin, setting Origin moves the whole triangle while
 * keeping its shape, whereas setting an edge moves only one corner.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    /// <summary>
    /// Triangle defined by an origin and two edge vectors.
    /// </summary>
    public struct Triangle
    {
        /// <summary>
        /// Corner 0; edge0 and edge1 both start here, so corner 1 is origin + edge0 and corner 2 is
        /// origin + edge1.
        /// </summary>
        private Vector3 origin;
        private Vector3 edge0;
        private Vector3 edge1;

        /// <summary>
        /// Constructor for triangle from 3 points
        /// </summary>
        public Triangle(Vector3 pt0, Vector3 pt1, Vector3 pt2)
        {
            origin = pt0;
            edge0 = pt1 - pt0;
            edge1 = pt2 - pt0;
        }

        /// <summary>
        /// Constructor for triangle from 3 points
        /// </summary>
        public Triangle(ref Vector3 pt0, ref Vector3 pt1, ref Vector3 pt2)
        {
            this.origin = pt0;
            this.edge0 = pt1 - pt0;
            this.edge1 = pt2 - pt0;
        }

        /// <summary>
        /// Gets the corner point with the given index.
        /// </summary>
        public Vector3 GetPoint(int i)
        {
            // Only 1 and 2 add an edge; every other index, including negative or larger ones,
            // falls through to corner 0.
            if (i ==  1)
            {
                return origin + this.edge0;
            }
            if(i == 2)
            {
                return origin + this.edge1;
            }
            return origin;
        }

        // *** out version

        /// <summary>
        /// Gets the corner point with the given index.
        /// </summary>
        public void GetPoint(int i, out Vector3 point)
        {
            if (i ==  1)
            {
                point = origin + this.edge0;
                return;
            }
            if(i == 2)
            {
                point = origin + this.edge1;
                return;
            }
            point = origin;
        }

        /// <summary>
        /// Gets a point on the triangle from edge parameters.
        /// </summary>
        public Vector3 GetPoint(float t0, float t1)
        {
            // t0 and t1 weight edge0 and edge1, so (0, 0) is corner 0, (1, 0) is corner 1, and
            // (0.5, 0.5) is the midpoint of the side from corner 1 to corner 2; the point lies on
            // the triangle when both are non-negative and their sum is at most 1.
            return origin + ( t0 * edge0) + (t1 * edge1);
        }

        /// <summary>
        /// Gets the span of the triangle projected onto an axis.
        /// </summary>
        public void GetSpan(out float min, out float max, Vector3 axis)
        {
            // The axis is not normalised here, so the returned span scales with its length;
            // callers comparing spans along different axes need unit axes.
            float d0 = Vector3.Dot(GetPoint(0), axis);
            float d1 = Vector3.Dot(GetPoint(1), axis);
            float d2 = Vector3.Dot(GetPoint(2), axis);

            min = JiggleMath.Min(d0, d1, d2);
            max = JiggleMath.Max(d0, d1, d2);
        }

        /// <summary>
        /// Gets the centre coordinates of the triangle.
        /// </summary>
        public Vector3 Centre
        {
            get
            {
                // Mean of the three corners: (origin + (origin + edge0) + (origin + edge1)) / 3
                // simplifies to origin + (edge0 + edge1) / 3.
                return origin + (0.33333334f * (edge0 + edge1));
            }
        }

        /// <summary>
        /// Gets/ sets the origin
        /// </summary>
        public Vector3 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        /// <summary>
        /// Gets / sets the edge vector
        /// </summary>
        public Vector3 Edge0
        {
            get { return edge0; }
            set { edge0 = value; }
        }

        /// <summary>
        /// Sets / gets the edge vector
        /// </summary>
        public Vector3 Edge1
        {
            get { return edge1; }
            set { edge1 = value; }
        }

        /// <summary>
        /// Gets the edge vector
        /// </summary>
        public Vector3 Edge2
        {
            // Runs from corner 1 to corner 2, since (origin + edge1) - (origin + edge0) = edge1 -
            // edge0.
            get { return edge1 - edge0; }
        }

        /// <summary>
        /// Gets the Plane that contains the triangle.
        /// </summary>
        public Plane Plane
        {
            // Built from the corners in the order 0, 1, 2, the same winding Normal uses with edge0
            // then edge1; swapping edges or corners flips the orientation.
            get{ return new Plane(GetPoint(0), GetPoint(1), GetPoint(2)); }
        }

        /// <summary>
        /// The normal to the triangle.
        /// </summary>
        public Vector3 Normal
        {
            get
            {
                // The cross product is zero when the edges are parallel or either edge is zero, so
                // for such a triangle the result depends on how NormalizeSafe treats a zero
                // vector.
                Vector3 normal = Vector3.Cross(edge0, edge1);
                JiggleMath.NormalizeSafe(ref normal);
                return normal;
            }
        }
    }
}
