using System;

using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// Creates a capsule-shape obstacle 
    /// </summary>
    public class CapsuleObstacle : IObstacle
    {
        private SeenFromState seenFrom;

        public float Radius;
        public float L;
        public Vector3 A;
        public Vector3 B;
        public Vector3 N;
        public Vector3 D;

        public CapsuleObstacle(float r, Vector3 a, Vector3 b)
        {
            Radius = r;
            A = a;
            B = b;
            D = B - A;
            L = D.Length();
            N = Vector3.Normalize(D);
        }

        #region ATTRIBUTES EXPOSED BY IOBSTACLE
        public SeenFromState SeenFrom
        {
            get { return seenFrom; }
            set { seenFrom = value; }
        }
        #endregion

        /// <summary>
        /// Compute natural (steering) force to avoid obstacle
        /// </summary>
        /// <param name="v">A valid IVehicle instance</param>
        /// <param name="minTimeToCollision">Time to collision threshold</param>
        /// <returns>
        /// An avoidance steering force if the raycast collides with the obstacle, 
        /// and "Vector3.Zero" otherwise
        /// </returns>
        public Vector3 SteerToAvoid(IVehicle v, float minTimeToCollision)
        {
            Vector3 c;

            // first find the point on the center line nearest to the sphere center
            Vector3 d = v.Position - A;
            c = A + N * MathHelper.Clamp(Vector3.Dot(d, N), 0, L);

            // compute avoidance steering force: take into account the nearest point
            // and both object and "threatened" sphere radii

            float steerToAvoidDistance = minTimeToCollision * v.Speed;
            float steerToAvoidSphereRadius = steerToAvoidDistance + Radius;
            float combinedRadius = Radius + v.Radius;

            // vector from center of avoiding object to center of obstacle
            Vector3 offset = c - v.Position;

            // distance along forward axis to obstacle's center line
            float forwardDistance = Vector3.Dot(offset, v.Forward);

            // offset from forward axis to obstacle's center line
            Vector3 offForward = v.Forward * forwardDistance;
            Vector3 offCenter = offset - offForward;

            bool intersectCenterLine = offCenter.Length() < combinedRadius;
            bool nearFuture = forwardDistance < steerToAvoidSphereRadius;
            bool inFront = forwardDistance > 0;

            //  if (yes) apply avoidance steering
            if (intersectCenterLine && nearFuture && inFront)
            {
                // steer away from obstacle along Side, toward Side when its center line is on the path
                float sideDot = Vector3.Dot(offCenter, v.Side);
                return (v.Side * ((sideDot > 0) ? -1.0f : 1.0f));
            }
            //  otherwise (no) no avoidance is needed
            else
            {
                return Vector3.Zero;
            }
        }//SteerToAvoid()
    }
}
