/*
 * A convex volume in 3D kept as its list of face polygons. SetVolume starts it as the six faces of
 * a frustum. CreateIntersection cuts it by the six planes of a box: each face keeps the part
 * inside each plane, and the points where faces cross a plane close the cut with a new face.
 * ComputeBoundingBox bounds what is left; a hull cut away entirely gives the inverted box that
 * MathUtils.ResetBoundingBox makes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.VideoManagement
{
    public class ConvexHull
    {
        /// <summary>
        /// Corner indices of the six frustum faces (near, far, left, right, top, bottom), in the
        /// corner order of BoundingFrustum.GetCorners: near then far, each top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        private static readonly int[] frustumFaces = new int[]
        {
            0, 1, 2, 3,
            4, 7, 6, 5,
            0, 3, 7, 4,
            1, 5, 6, 2,
            0, 4, 5, 1,
            3, 2, 6, 7,
        };

        private List<List<Vector3>> polygons = new List<List<Vector3>>();

        /// <summary>
        /// Starting capacity of each face's point list. Every cut adds at most one point to a
        /// face, so a quad cut by two boxes holds at most 4 + 6 + 6 = 16.
        /// </summary>
        private int polygonCapacity;

        public ConvexHull()
        {
        }

        public void SetVolume(BoundingFrustum i_frustum, int i_polygonCapacity)
        {
            polygonCapacity = i_polygonCapacity;
            polygons.Clear();

            Vector3[] corners = i_frustum.GetCorners();
            for (int i = 0; i < frustumFaces.Length; i += 4)
            {
                List<Vector3> polygon = new List<Vector3>(polygonCapacity);
                for (int j = 0; j < 4; j++)
                {
                    polygon.Add(corners[frustumFaces[i + j]]);
                }
                polygons.Add(polygon);
            }
        }

        public void CreateIntersection(BoundingBox i_box)
        {
            // Normals point into the box, so inside points have a positive distance.
            Plane[] planes = new Plane[]
            {
                new Plane(Vector3.Right, -i_box.Min.X),
                new Plane(Vector3.Left, i_box.Max.X),
                new Plane(Vector3.Up, -i_box.Min.Y),
                new Plane(Vector3.Down, i_box.Max.Y),
                new Plane(Vector3.Backward, -i_box.Min.Z),
                new Plane(Vector3.Forward, i_box.Max.Z),
            };

            for (int p = 0; p < planes.Length; p++)
            {
                Plane plane = planes[p];
                List<List<Vector3>> clipped = new List<List<Vector3>>(polygons.Count + 1);
                List<Vector3> cap = new List<Vector3>(polygonCapacity);

                foreach (List<Vector3> polygon in polygons)
                {
                    // Sutherland-Hodgman against one plane: keep inside points and add the
                    // crossing point of every edge that goes in or out.
                    List<Vector3> result = new List<Vector3>(polygonCapacity);
                    for (int i = 0; i < polygon.Count; i++)
                    {
                        Vector3 a = polygon[i];
                        Vector3 b = polygon[(i + 1) % polygon.Count];
                        float da = plane.DotCoordinate(a);
                        float db = plane.DotCoordinate(b);

                        if (da >= 0.0f)
                        {
                            result.Add(a);
                        }

                        if ((da >= 0.0f) != (db >= 0.0f))
                        {
                            Vector3 crossing = a + (b - a) * (da / (da - db));
                            result.Add(crossing);
                            cap.Add(crossing);
                        }
                    }

                    if (result.Count >= 3)
                    {
                        clipped.Add(result);
                    }
                }

                if (cap.Count >= 3)
                {
                    // The crossing points all lie on the plane and bound a convex face, so sorting
                    // them by angle about their centre puts them in order around it.
                    Vector3 center = Vector3.Zero;
                    for (int i = 0; i < cap.Count; i++)
                    {
                        center += cap[i];
                    }
                    center /= cap.Count;

                    Vector3 axisU = MathUtils.PerpendicularVector(plane.Normal);
                    Vector3 axisV = Vector3.Cross(plane.Normal, axisU);
                    Vector3[] points = cap.ToArray();
                    float[] angles = new float[points.Length];
                    for (int i = 0; i < points.Length; i++)
                    {
                        Vector3 offset = points[i] - center;
                        angles[i] = (float)Math.Atan2(Vector3.Dot(offset, axisV), Vector3.Dot(offset, axisU));
                    }
                    Array.Sort(angles, points);

                    clipped.Add(new List<Vector3>(points));
                }

                polygons = clipped;
            }
        }

        public void ComputeBoundingBox(out BoundingBox o_box)
        {
            o_box = new BoundingBox();
            MathUtils.ResetBoundingBox(ref o_box);

            foreach (List<Vector3> polygon in polygons)
            {
                for (int i = 0; i < polygon.Count; i++)
                {
                    o_box.Min = Vector3.Min(o_box.Min, polygon[i]);
                    o_box.Max = Vector3.Max(o_box.Max, polygon[i]);
                }
            }
        }
    }
}
