/*
 * A built octree node, filled by Octree.IntermediateOctreeNode.Build. Leaves hold welded
 * triangles: Vertices, three Indices per triangle and one plane per triangle, whose normal is the
 * triangle's front side. Inner nodes hold only Children, and empty leaves have no Indices. Every
 * query tests the node's box first and skips the whole subtree when the box is missed.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Game.SceneManagement
{
    public class OctreeNode
    {
        public BoundingBox Bounds;
        public Vector3 Center;
        public OctreeNode[] Children;

        public Vector3[] Vertices;
        public int[] Indices;
        public Plane[] Planes;

        /// <summary>
        /// Adds every leaf with triangles that is not outside the frustum, with its squared
        /// distance to the camera for sorting. Once a node lies wholly inside, checkFrustum is
        /// passed down as false and its children are added without a test.
        /// </summary>
        /// <returns>true if at least one node was added</returns>
        public bool FrustumCull(BoundingFrustum frustum, ref Vector3 cameraPosition,
            ref List<VisibleOctreeNode> visibleNodeList, bool checkFrustum)
        {
            if (checkFrustum)
            {
                ContainmentType containment = frustum.Contains(Bounds);
                if (containment == ContainmentType.Disjoint)
                {
                    return false;
                }

                if (containment == ContainmentType.Contains)
                {
                    checkFrustum = false;
                }
            }

            bool found = false;
            if (Indices != null && Indices.Length > 0)
            {
                visibleNodeList.Add(new VisibleOctreeNode(Vector3.DistanceSquared(cameraPosition, Center), this));
                found = true;
            }

            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    if (Children[i].FrustumCull(frustum, ref cameraPosition, ref visibleNodeList, checkFrustum))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Adds every leaf with triangles whose box touches bbox.
        /// </summary>
        public bool GetIntersectingNodes(ref BoundingBox bbox, ref List<OctreeNode> intersection)
        {
            BoundingBox box = bbox;
            return AddTouchedLeaves(bounds => bounds.Contains(box) != ContainmentType.Disjoint, intersection);
        }

        /// <summary>
        /// Adds every leaf with triangles whose box touches the sphere.
        /// </summary>
        public bool GetIntersectingNodes(ref BoundingSphere sphere, ref List<OctreeNode> intersection)
        {
            BoundingSphere volume = sphere;
            return AddTouchedLeaves(bounds => bounds.Intersects(volume), intersection);
        }

        /// <summary>
        /// Adds every leaf with triangles under this node whose box touches the volume; false
        /// when none does.
        /// </summary>
        private bool AddTouchedLeaves(Func<BoundingBox, bool> touches, List<OctreeNode> intersection)
        {
            if (!touches(Bounds))
            {
                return false;
            }

            bool found = false;
            if (Indices != null && Indices.Length > 0)
            {
                intersection.Add(this);
                found = true;
            }

            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    if (Children[i].AddTouchedLeaves(touches, intersection))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Ray against the triangles of this node and its children. Only triangles whose front
        /// faces the ray are hit. intersection keeps the nearest hit so far (none while its Node is
        /// null) and is replaced only by a nearer one.
        /// </summary>
        /// <returns>true if this call stored a hit in intersection</returns>
        public bool GetIntersectingPolygon(ref Ray ray, ref OctreeIntersection intersection)
        {
            if (!ray.Intersects(Bounds).HasValue)
            {
                return false;
            }

            bool found = false;
            if (Planes != null)
            {
                for (int i = 0; i < Planes.Length; i++)
                {
                    Plane plane = Planes[i];
                    float facing = Vector3.Dot(plane.Normal, ray.Direction);
                    if (facing >= 0.0f)
                    {
                        continue;
                    }

                    float t = -plane.DotCoordinate(ray.Position) / facing;
                    if (t < 0.0f)
                    {
                        continue;
                    }

                    Vector3 point = ray.Position + ray.Direction * t;
                    Vector3 a = Vertices[Indices[i * 3 + 0]];
                    Vector3 b = Vertices[Indices[i * 3 + 1]];
                    Vector3 c = Vertices[Indices[i * 3 + 2]];

                    // The plane was made from a, c, b, so that order turns counterclockwise
                    // about the normal and an inside point lies left of each of those edges.
                    if (Vector3.Dot(Vector3.Cross(c - a, point - a), plane.Normal) < 0.0f ||
                        Vector3.Dot(Vector3.Cross(b - c, point - c), plane.Normal) < 0.0f ||
                        Vector3.Dot(Vector3.Cross(a - b, point - b), plane.Normal) < 0.0f)
                    {
                        continue;
                    }

                    float distanceSquared = Vector3.DistanceSquared(ray.Position, point);
                    if (intersection.Node != null && distanceSquared >= intersection.DistanceSquared)
                    {
                        continue;
                    }

                    intersection.Node = this;
                    intersection.PolygonIndex = i;
                    intersection.IntersectType = OctreeIntersectionType.Inside;
                    intersection.IntersectionPoint = point;
                    intersection.IntersectionNormal = plane.Normal;
                    intersection.IntersectionDepth = 0.0f;
                    intersection.DistanceSquared = distanceSquared;
                    found = true;
                }
            }

            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    if (Children[i].GetIntersectingPolygon(ref ray, ref intersection))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Adds one entry per triangle the sphere touches, found as UpdateIntersection finds it;
        /// the caller sorts the list.
        /// </summary>
        public bool GetIntersectingPolygons(ref BoundingSphere sphere, ref Vector3 velocityNormal,
            ref List<OctreeIntersection> intersection)
        {
            if (!Bounds.Intersects(sphere))
            {
                return false;
            }

            bool found = false;
            if (Planes != null)
            {
                for (int i = 0; i < Planes.Length; i++)
                {
                    OctreeIntersection polygonIntersection = new OctreeIntersection();
                    polygonIntersection.Node = this;
                    polygonIntersection.PolygonIndex = i;

                    if (UpdateIntersection(ref polygonIntersection, ref sphere, ref velocityNormal))
                    {
                        intersection.Add(polygonIntersection);
                        found = true;
                    }
                }
            }

            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    if (Children[i].GetIntersectingPolygons(ref sphere, ref velocityNormal, ref intersection))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Tests the sphere against triangle intersection.PolygonIndex of this node and, on a hit,
        /// rewrites the point (nearest point of the triangle), the type (Inside, Edge or Point, by
        /// where that point lies), the normal to push the sphere out along, the depth and the
        /// squared distance. Triangles are one-sided: a velocity leaving the front side gives no
        /// hit, and a centre behind the plane but within the radius is pushed out to the front.
        /// </summary>
        public bool UpdateIntersection(ref OctreeIntersection intersection, ref BoundingSphere sphere,
            ref Vector3 velocityNormal)
        {
            int i = intersection.PolygonIndex;
            Plane plane = Planes[i];

            if (Vector3.Dot(plane.Normal, velocityNormal) > 0.0f)
            {
                return false;
            }

            float planeDistance = plane.DotCoordinate(sphere.Center);
            if (planeDistance < -sphere.Radius || planeDistance > sphere.Radius)
            {
                return false;
            }

            Vector3 a = Vertices[Indices[i * 3 + 0]];
            Vector3 b = Vertices[Indices[i * 3 + 1]];
            Vector3 c = Vertices[Indices[i * 3 + 2]];
            Vector3 p = sphere.Center;

            // Nearest point of the triangle: the Voronoi region of p is found from the dot
            // products of p against the corners and edges (vertex, then edge, else face).
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 closest;
            OctreeIntersectionType type;

            float d1 = Vector3.Dot(ab, p - a);
            float d2 = Vector3.Dot(ac, p - a);
            float d3 = Vector3.Dot(ab, p - b);
            float d4 = Vector3.Dot(ac, p - b);
            float d5 = Vector3.Dot(ab, p - c);
            float d6 = Vector3.Dot(ac, p - c);
            float vc = d1 * d4 - d3 * d2;
            float vb = d5 * d2 - d1 * d6;
            float va = d3 * d6 - d5 * d4;

            if (d1 <= 0.0f && d2 <= 0.0f)
            {
                closest = a;
                type = OctreeIntersectionType.Point;
            }
            else if (d3 >= 0.0f && d4 <= d3)
            {
                closest = b;
                type = OctreeIntersectionType.Point;
            }
            else if (d6 >= 0.0f && d5 <= d6)
            {
                closest = c;
                type = OctreeIntersectionType.Point;
            }
            else if (vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f)
            {
                closest = a + ab * (d1 / (d1 - d3));
                type = OctreeIntersectionType.Edge;
            }
            else if (vb <= 0.0f && d2 >= 0.0f && d6 <= 0.0f)
            {
                closest = a + ac * (d2 / (d2 - d6));
                type = OctreeIntersectionType.Edge;
            }
            else if (va <= 0.0f && d4 - d3 >= 0.0f && d5 - d6 >= 0.0f)
            {
                closest = b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
                type = OctreeIntersectionType.Edge;
            }
            else
            {
                float denominator = 1.0f / (va + vb + vc);
                closest = a + ab * (vb * denominator) + ac * (vc * denominator);
                type = OctreeIntersectionType.Inside;
            }

            Vector3 offset = p - closest;
            float distanceSquared = offset.LengthSquared();
            if (distanceSquared > sphere.Radius * sphere.Radius)
            {
                return false;
            }

            float distance = (float)System.Math.Sqrt(distanceSquared);

            intersection.IntersectType = type;
            intersection.IntersectionPoint = closest;
            intersection.DistanceSquared = distanceSquared;
            // On the face the push follows the plane and the depth counts from the plane's front,
            // so a centre already behind it is pushed back out in front. On an edge or corner the
            // push goes straight away from the nearest point.
            if (type == OctreeIntersectionType.Inside || distance < 0.0001f)
            {
                intersection.IntersectionNormal = plane.Normal;
                intersection.IntersectionDepth = sphere.Radius - planeDistance;
            }
            else
            {
                intersection.IntersectionNormal = offset / distance;
                intersection.IntersectionDepth = sphere.Radius - distance;
            }
            return true;
        }
    }
}
