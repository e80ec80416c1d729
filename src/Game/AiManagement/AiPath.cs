/*
 * Lets the steering library follow the track spline. The constructor queues the path with the
 * AiContext, which makes it live on the next Synchronize. Points are mapped to the nearest point
 * on the spline's straight segments, with the tangent of that segment and the distance outside
 * the track radius there (negative inside). Distances along the path are measured from the first
 * control point and wrap around the length of the segments, since the track is a loop.
 */
using System;
using Solletix.AI.Steering;
using Game.SceneManagement;
using Microsoft.Xna.Framework;

namespace Game.AiManagement
{
    /// <summary>
    /// A steering path along the track spline
    /// </summary>
    public class AiPath : Pathway
    {
        private Spline spline;

        public AiPath(AiContext i_context, Spline i_spline)
        {
            spline = i_spline;
            i_context.RegisterPath(this);
        }

        /// <summary>
        /// Nearest point on the path, and how far the point lies outside the track radius there
        /// (negative when inside)
        /// </summary>
        public Vector3 MapPointToPath(Vector3 point, out float outside)
        {
            Vector3 tangent;
            return MapPointToPath(point, out tangent, out outside);
        }

        public override Vector3 MapPointToPath(Vector3 point, out Vector3 tangent, out float outside)
        {
            Vector3 onPath;
            float distance;
            float pathRadius;
            int segmentIndex;
            float segmentDelta;

            spline.NearestPointOnPath(point, out onPath, out distance, out pathRadius,
                out segmentIndex, out segmentDelta);

            tangent = spline.Segments[segmentIndex].normal;
            outside = distance - pathRadius;
            return onPath;
        }

        /// <summary>
        /// Direction of the path at the segment nearest to point, reversed for a negative direction
        /// </summary>
        public Vector3 TangentAt(Vector3 point, int direction)
        {
            return spline.TangentAt(point) * Math.Sign(direction);
        }

        public override Vector3 MapPathDistanceToPoint(float pathDistance)
        {
            // the spline wraps distances past the end; distances before the start wrap here
            if (spline.cyclic)
            {
                pathDistance %= spline.totalPathLength;
                if (pathDistance < 0)
                {
                    pathDistance += spline.totalPathLength;
                }
            }
            return spline.MapPathDistanceToPoint(pathDistance);
        }

        public override float MapPointToPathDistance(Vector3 point)
        {
            Vector3 onPath;
            float distance;
            float pathRadius;
            int segmentIndex;
            float segmentDelta;

            spline.NearestPointOnPath(point, out onPath, out distance, out pathRadius,
                out segmentIndex, out segmentDelta);

            float pathDistance = segmentDelta * spline.Segments[segmentIndex].length;
            for (int i = 0; i < segmentIndex; i++)
            {
                pathDistance += spline.Segments[i].length;
            }
            return pathDistance;
        }

        public override bool IsCyclic()
        {
            return spline.cyclic;
        }

        public override float Length()
        {
            return spline.totalPathLength;
        }
    }
}
