/*
 * Turns a chain of bounding spheres into a racing path. Each sphere becomes a control point with a
 * centre, radius and width, and each consecutive pair becomes a straight segment with its
 * direction, length and orientation, all summed into totalPathLength. Load must run first, since
 * every query reads the shared Points, Segments and totalPathLength it fills. Nearest-point,
 * nearest-segment and inside tests project a position onto each straight segment in turn, and
 * PathRadius blends the end radii at the projected fraction. Distance sums segment lengths between
 * two segment-and-fraction positions across laps, while the distance mappings walk segment lengths
 * to give a point on the straight chords or on a Catmull-Rom curve through the points.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game.SceneManagement
{
    /// <summary>
    /// This is a class that handles all the spline calculations and evaluations.
    /// <para><c>Note:</c> Certain methods run slowly and should only be called once or twice in level loading.</para>
    /// </summary>
    public class Spline
    {
        /// <summary>
        /// One sphere from Load: coord is its centre, radius its radius, and street_width twice the
        /// radius. The queries here read only coord and radius.
        /// </summary>
        public class ControlPoint
        {
            public Vector3 coord;
            public float radius;
            public float street_width;
        }

        /// <summary>
        /// Straight piece from Points[i] to Points[i+1]. distance holds that offset as a vector,
        /// not a scalar; normal is its unit direction, length its magnitude, and rotation an
        /// orientation facing along normal.
        /// </summary>
        public class Segment
        {
            public Quaternion rotation;
            public float length;
            public Vector3 normal, distance;
        }

        /// <summary>
        /// Filled by Load. Segments has one fewer entry than Points, and Segments[i] joins
        /// Points[i] to Points[i+1], with no segment leading from the last point back to the first.
        /// </summary>
        public ControlPoint[] Points;
        public Segment[] Segments;
        /// <summary>
        /// Sum of all segment lengths, which is the length of the straight-line path; the
        /// distance-to-point mappings wrap or clamp against it.
        /// </summary>
        public float totalPathLength;
        /// <summary>
        /// Chooses between wrapping and clamping indices or distances in EvaluateSpline and the
        /// distance mappings; Load always sets it to true.
        /// </summary>
        public bool cyclic;

        /// <summary>
        /// Creates the spline by using an array of BoundingSpheres as ControlPoints and the distances between spheres as Segments.
        /// </summary>
        /// <param name="spheres">Used to load certain parameters into the spline.</param>
        /// <param name="reverse">Flips the spheres used to create the spline.</param>
        /// <remarks>Some of the methods are not optimized, and should not be called outside of loading.</remarks>
        public void Load(BoundingSphere[] spheres, bool reverse)
        {
            cyclic = true;
            totalPathLength = 0;

            Points = new ControlPoint[spheres.Length];
            // An empty sphere array gives a size of -1 here and throws. A single sphere gives no
            // segments, so the searches return -1.
            Segments = new Segment[spheres.Length - 1];

            for (int i = 0; i < spheres.Length; i++)
            {
                Points[i] = new ControlPoint();

                if (!reverse)
                {
                    Points[i].coord = spheres[i].Center;
                    Points[i].street_width = spheres[i].Radius * 2.0f;
                    Points[i].radius = spheres[i].Radius;
                }
                else
                {
                    // With reverse set, Points[0] takes the last sphere and the final point takes
                    // the first, so the path and its direction of travel are flipped.
                    Points[i].coord = spheres[spheres.Length - i - 1].Center;
                    Points[i].street_width = spheres[spheres.Length - i - 1].Radius * 2.0f;
                    Points[i].radius = spheres[spheres.Length - i - 1].Radius;
                }
            }

            for (int i = 0; i < Segments.Length; i++)
            {
                Segments[i] = new Segment();

                // Offset from this point to the next; e.g. from (0,0,0) to (6,0,8) gives distance
                // (6,0,8), normal (0.6,0,0.8) and length 10.
                Segments[i].distance = Points[i + 1].coord - Points[i].coord;
                Segments[i].normal = Vector3.Normalize(Segments[i].distance);
                Segments[i].length = Segments[i].distance.Length();
                // CreateWorld with a zero position builds a pure rotation whose forward axis lies
                // along the segment and whose up is world Up; only that rotation is kept.
                Segments[i].rotation = Quaternion.CreateFromRotationMatrix(Matrix.CreateWorld(
                    Vector3.Zero, Segments[i].normal, Vector3.Up));

                totalPathLength += Segments[i].length;
            }
        }

        /// <summary>
        /// Evaluates the spline using the distance delta and the indexed points in the segment.
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="delta"></param>
        /// <returns>Returns a Vector3 position.</returns>
        public Vector3 EvaluateSpline(int segment, float delta)
        {
            // Catmull-Rom needs the points before and after the segment. The curve runs from
            // Points[segment] at delta 0 to Points[segment+1] at delta 1, shaped by the two
            // neighbours.
            int first = segment - 1;
            int second = segment;
            int third = segment + 1;
            int fourth = segment + 2;

            if (cyclic)
            {
                // C#'s % keeps the sign of the dividend, so Points.Length is added first to turn
                // -1 into the last index. With 5 points, segment 0 uses 4,0,1,2 and segment 3 uses
                // 2,3,4,0.
                first = (first + Points.Length) % Points.Length;
                second = (second + Points.Length) % Points.Length;
                third = (third + Points.Length) % Points.Length;
                fourth = (fourth + Points.Length) % Points.Length;
            }
            else
            {
                first %= Points.Length;
                second %= Points.Length;
                third %= Points.Length;
                fourth %= Points.Length;
            }

            return Vector3.CatmullRom(Points[first].coord, Points[second].coord,
                                      Points[third].coord, Points[fourth].coord, delta);
        }

        /// <summary>
        /// Returns the path segment starting coordinates.
        /// </summary>
        /// <returns>Returns Point[0].coord;</returns>
        public Vector3 StartPosition()
        {
            return Points[0].coord;
        }

        /// <summary>
        /// Returns the last path segment ending coordinates.
        /// </summary>
        /// <returns>Returns Point[last].coord;</returns>
        public Vector3 FinishPosition()
        {
            return Points[Points.Length - 1].coord;
        }


        /// <summary>
        /// Evaluates the nearest radius between 2 control points.
        /// If beyond segment, returns minimum nearest radius.
        /// </summary>
        /// <param name="segmentIndex"></param>
        /// <param name="normalizedProjection"></param>
        /// <returns></returns>
        public float PathRadius(int segmentIndex, float normalizedProjection)
        {
            // Linear blend of the two end radii, e.g. radii 4 and 6 at 0.25 give 4.5. segmentIndex
            // must be at most Points.Length - 2, or the second read falls outside the array.
            return MathHelper.Lerp(Points[segmentIndex].radius,
                Points[segmentIndex + 1].radius, normalizedProjection);
        }

        /// <summary>
        /// Evaluates the segment's path to the extents of the street.
        /// </summary>
        /// <param name="segmentIndex"></param>
        /// <param name="normalizedProjection"></param>
        /// <returns></returns>
        public Vector3 PathPoint(int segmentIndex, float normalizedProjection)
        {
            // Wraps the index by the segment count so lap-counted indices can be passed; with 5
            // points (4 segments), index 5 becomes 1. The result lies on the straight chord, not
            // on the Catmull-Rom curve.
            segmentIndex %= Points.Length - 1;
            return Vector3.Lerp(Points[segmentIndex].coord, Points[segmentIndex + 1].coord, normalizedProjection);
        }

        /// <summary>
        /// Calculates the shortest point on the path as well as the path radius.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="onPath"></param>
        /// <param name="distance"></param>
        /// <param name="pathRadius"></param>
        /// <param name="segmentIndex"></param>
        /// <param name="segmentDelta"></param>
        public void NearestPointOnPath(Vector3 point, out Vector3 onPath, out float distance, out float pathRadius,
            out int segmentIndex, out float segmentDelta)
        {
            // These defaults are kept when there are no segments: segmentIndex -1 and distance
            // float.MaxValue.
            segmentIndex = -1;
            pathRadius = 0.0f;
            segmentDelta = 0.0f;
            distance = float.MaxValue;
            onPath = Vector3.Zero;

            // Checks every segment, so the cost grows with the point count. The strict < keeps the
            // earlier segment on a tie, such as where two segments meet at a shared point.
            for (int i = 0; i < Segments.Length; i++)
            {
                float normProj;

                Vector3 pointOnPath;
                PointToSegmentDistance(point, i, out pointOnPath, out normProj);

                // The radius is taken at the clamped fraction, so a point beyond a segment end
                // gets that end's radius.
                float curPath = PathRadius(i, normProj);
                float currentDist = Vector3.Distance(point, pointOnPath);

                if (currentDist < distance)
                {
                    pathRadius = curPath;
                    distance = currentDist;
                    onPath = pointOnPath;
                    segmentIndex = i;
                    segmentDelta = normProj;
                }
            }
        }

        /// <summary>
        /// Measure the distance between a segment and a point in space.
        /// </summary>
        /// <remarks>Ideally, it finds the closest point along a segment.</remarks>
        /// <param name="point"></param>
        /// <param name="index"></param>
        /// <param name="chosenPoint"></param>
        /// <param name="segmentProjectionNormalized"></param>
        public void PointToSegmentDistance(Vector3 point, int index, out Vector3 chosenPoint,
                                                out float segmentProjectionNormalized)
        {
            // Returns no distance despite its name; callers measure from point to chosenPoint
            // themselves.
            Vector3 v1 = Points[index].coord;
            Vector3 v2 = Points[index + 1].coord;
            Vector3 segmentNormal = Segments[index].normal;

            float segmentLength = Segments[index].length;
            // Scalar projection of the point onto the segment direction, measured from v1. E.g. a
            // segment from (0,0,0) to (10,0,0) and the point (4,3,0) give 4, so chosenPoint is
            // (4,0,0) and the fraction is 0.4.
            float segmentProjection = Vector3.Dot(segmentNormal, point - v1);

            // Clamping keeps the chosen point on the segment: a projection of -2 maps to v1 with
            // fraction 0, and one of 12 maps to v2 with fraction 1.
            if (segmentProjection <= 0.0f) // project to v1 or point before path
            {
                chosenPoint = v1;
                segmentProjectionNormalized = 0.0f;
            }
            else if (segmentProjection >= segmentLength) // project to v2/point after path
            {
                chosenPoint = v2;
                segmentProjectionNormalized = 1.0f;
            }
            else // project to segment
            {
                chosenPoint = v1 + segmentNormal * segmentProjection;
                segmentProjectionNormalized = segmentProjection / segmentLength;
            }
        }

        /// <summary>
        /// Gets the index of the nearest segment corresponding to the point.
        /// </summary>
        /// <remarks>
        /// Why use this if you can get the segment index of the closest point on path?
        /// </remarks>
        /// <param name="point"></param>
        /// <returns></returns>
        public int IndexOfNearestSegment(Vector3 point)
        {
            // Same brute-force search as NearestPointOnPath, keeping only the index. It returns -1
            // when there are no segments, and ties go to the earlier segment.
            int indx = -1;
            float distance = float.MaxValue;
            float dontcare;

            for (int i = 0; i < Segments.Length; i++)
            {
                Vector3 candidate;
                PointToSegmentDistance(point, i, out candidate, out dontcare);

                float currentDist = Vector3.Distance(point, candidate);

                if (currentDist < distance)
                {
                    distance = currentDist;
                    indx = i;
                }
            }

            return indx;
        }

        /// <summary>
        /// Gets the dot product between 2 segments.
        /// </summary>
        /// <param name="segmentIndex0"></param>
        /// <param name="segmentIndex1"></param>
        /// <returns></returns>
        public float DotSegmentUnitTangents(int segmentIndex0, int segmentIndex1)
        {
            // Both normals are unit length, so this is the cosine of the angle between the
            // segments: 1 for the same direction, 0 for a right angle, -1 for opposite.
            return Vector3.Dot(Segments[segmentIndex0].normal, Segments[segmentIndex1].normal);
        }

        /// <summary>
        /// Gets the segment tangent at a point in space.
        /// It calculates the index of the nearest segment, then gets the normal.
        /// </summary>
        /// <remarks>
        /// This would be more appropriate to use when dealing with constant movement, rather
        /// than segments, as it uses the concept of distance to determine a point's segment.
        /// </remarks>
        /// <param name="point"></param>
        /// <returns></returns>
        public Vector3 TangentAt(Vector3 point)
        {
            // Gives the nearest segment's straight direction, which is the same all along that
            // segment. With no segments the index is -1 and the lookup throws.
            return Segments[IndexOfNearestSegment(point)].normal;
        }

        /// <summary>
        /// Determines of a point is inside a path segment by a constant distance to the curve.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        public bool IsInsidePathSegment(Vector3 point, int segmentIndex)
        {
            // Indices outside the segment array count as outside rather than throwing.
            if (segmentIndex < 0 || segmentIndex >= Segments.Length)
            {
                return false;
            }

            int index = segmentIndex;

            Vector3 pointOnPath;
            float proj;

            PointToSegmentDistance(point, index, out pointOnPath, out proj);

            float distFromPath = Vector3.Distance(point, pointOnPath);
            float currentPathWidth = PathRadius(index, proj);
            float distFromBounds = distFromPath - currentPathWidth;

            // Only strictly inside counts. E.g. distance 3 from the path where the radius is 5
            // gives -2 and true, while a point exactly on the radius gives false.
            return distFromBounds < 0.0f;
        }

        /// <summary>
        /// Returns the distance traveled between 2 points
        /// </summary>
        /// <param name="i_beginSegment">This is at what segment the distance the car begins.
        /// </param>
        /// <param name="i_beginSegmentFraction">This is at what fraction of a certain segment begins.
        /// </param>
        /// <param name="i_endSegment">This is at what final segment of the circuit
        /// that the distance will end.</param>
        /// <param name="i_endSegmentFraction">The fraction of forward progress of a certain segment.
        /// </param>
        /// <returns></returns>
        public float Distance(int i_beginSegment, float i_beginSegmentFraction,
                              int i_endSegment, float i_endSegmentFraction)
        {
            float distance = 0.0f;
            bool flipBegin = false;
            bool flipEnd = false;

            // Puts the pair in path order so the sum runs forwards. An earlier end segment swaps
            // both the segments and the fractions, while on the same segment only the fractions
            // swap, so argument order does not change the result.
            if (i_endSegment < i_beginSegment)
            {
                flipBegin = true;
                flipEnd = true;
            }
            else if (i_endSegment == i_beginSegment)
            {
                if (i_endSegmentFraction < i_beginSegmentFraction)
                {
                    flipEnd = true;
                }
            }

            if (flipBegin)
            {
                int i_tmpSegment = i_beginSegment;
                i_beginSegment = i_endSegment;
                i_endSegment = i_tmpSegment;
            }

            if (flipEnd)
            {
                float i_tmpFraction = i_beginSegmentFraction;
                i_beginSegmentFraction = i_endSegmentFraction;
                i_endSegmentFraction = i_tmpFraction;
            }

            // Segment indices may count past Segments.Length to mark laps, and integer division
            // gives the lap; e.g. with 4 segments, index 5 is lap 1, segment 1.
            int i_firstLoop = i_beginSegment / Segments.Length;
            int i_lastLoop = i_endSegment / Segments.Length;

            // Each lap sums its own range: the first lap starts at the begin segment, the last lap
            // ends at the end segment, and laps between cover every segment.
            for (int i_loop = i_firstLoop; i_loop <= i_lastLoop; ++i_loop)
            {
                int i_beginLoopSegment = 0;
                int i_endLoopSegment = Segments.Length - 1;
                if (i_loop == i_firstLoop)
                {
                    i_beginLoopSegment = i_beginSegment % Segments.Length;
                    // Negative indices leave a negative remainder, so adding the count brings them
                    // into range; e.g. -1 becomes 3 with 4 segments.
                    if (i_beginLoopSegment < 0)
                    {
                        i_beginLoopSegment += Segments.Length;
                    }
                }
                if (i_loop == i_lastLoop)
                {
                    i_endLoopSegment = i_endSegment % Segments.Length;
                    if (i_endLoopSegment < 0)
                    {
                        i_endLoopSegment += Segments.Length;
                    }
                }

                if (i_beginLoopSegment == 0 && i_endLoopSegment == Segments.Length)
                {
                    distance += totalPathLength;
                }
                else
                {
                    for (int i_s = i_beginLoopSegment; i_s <= i_endLoopSegment; ++i_s)
                    {
                        float segmentBegin = 0.0f;
                        float segmentEnd = 1.0f;
                        // Only the overall begin and end segments are partial. E.g. with 4
                        // segments of length 10, going from (3, 0.5) to (5, 0.5): lap 0 adds
                        // 10*0.5 for segment 3, and lap 1 adds 10 for segment 0 and 10*0.5 for
                        // segment 1, giving 20.
                        if (Segments.Length * i_loop + i_s == i_beginSegment)
                        {
                            segmentBegin = i_beginSegmentFraction;
                        }
                        if (Segments.Length * i_loop + i_s == i_endSegment)
                        {
                            segmentEnd = i_endSegmentFraction;
                        }
                        distance += Segments[i_s].length * (segmentEnd - segmentBegin);
                    }
                }
            }

            return distance;
        }

        /// <summary>
        /// Returns the position in world space that corresponds to the passed
        /// distance along the path. Note that the path is cyclic, so if you pass a distance
        /// that exceeds the total path length, you will receive a position that corresponds
        /// to pathDistance % TotalPathLength. Calling this on all the registered waypoints will
        /// yield the same values as the "Points" member.
        /// </summary>
        /// <param name="pathDistance">The distance to traverse from t
        /// he first waypoint of the path. Keep in mind that will be wrapping along
        /// the path as necessary, so there is no need to keep track of the total
        /// progress yourself.</param>
        /// <returns>The position reached after traversing the specified
        /// distance along the path.</returns>
        public Vector3 MapPathDistanceToPoint(float pathDistance)
        {
            float pd = pathDistance;

            if (cyclic)
            {
                // Wraps by the straight-line length, so a distance equal to totalPathLength
                // returns Points[0].
                pd = pathDistance % totalPathLength;
            }
            else
            {
                // Without cycling, distances before the start clamp to the first point and
                // distances past the end clamp to the last.
                if (pathDistance < 0.0f)
                {
                    return Points[0].coord;
                }
                else if (pathDistance >= totalPathLength)
                {
                    return Points[Points.Length - 1].coord;
                }
            }

            Vector3 pathPosition = Vector3.Zero;

            // Subtracts whole segment lengths until the remainder fits in one; e.g. lengths 10 and
            // 20 with a distance of 25 leave 15 in segment 1, a 0.75 blend from Points[1] to
            // Points[2].
            for (int i = 0; i < Segments.Length; ++i)
            {
                float length = Segments[i].length;
                // A remainder equal to the length stays in this segment with percentage 1, ending
                // exactly on Points[i+1].
                if (length < pd)
                {
                    pd -= length;
                    continue;
                }

                float percentage = pd / length;
                pathPosition = Vector3.Lerp(Points[i].coord, Points[i + 1].coord, percentage);
                break;
            }

            return pathPosition;
        }

        /// <summary>
        /// Returns the step to calculate the spline as well as the position in world space that correspond
        /// to the passed distance along the path.
        /// </summary>
        /// <param name="pathDistance">The distance to traverse from t
        /// he first waypoint of the path. Keep in mind that will be wrapping along
        /// the path as necessary, so there is no need to keep track of the total
        /// progress yourself.</param>
        public Vector3 EvaluateSplineFromPath(float pathDistance)
        {
            float pd = pathDistance;

            if (cyclic)
            {
                pd = pathDistance % totalPathLength;
            }
            else
            {
                if (pathDistance < 0.0f)
                {
                    return Points[0].coord;
                }
                else if (pathDistance >= totalPathLength)
                {
                    return Points[Points.Length - 1].coord;
                }
            }

            // These stay at segment 0, fraction 0 (Points[0]) if the walk finds no segment.
            int index = 0;
            float percentage = 0.0f;

            // Same walk as MapPathDistanceToPoint, but the chord fraction goes to EvaluateSpline
            // as the curve parameter. That parameter is not arc length, so equal distance steps
            // need not move equal distances along the curve.
            for (int i = 0; i < Segments.Length; ++i)
            {
                float length = Segments[i].length;
                if (length < pd)
                {
                    pd -= length;
                    continue;
                }

                percentage = pd / length;
                index = i;
                break;
            }

            return EvaluateSpline(index, percentage);
        }
    }
}
