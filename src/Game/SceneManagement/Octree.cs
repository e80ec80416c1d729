/*
 * Builds a static triangle octree from indexed mesh data and answers ray, sphere, box and frustum
 * queries against it. OctreeBuilder turns vertex and index arrays into triangles, clips them to
 * each node's box and recurses into eight children until a node holds few enough triangles or
 * reaches the depth limit. Build then converts that IntermediateOctreeNode tree into OctreeNode
 * objects with welded vertices, index lists and per-triangle planes. Octree forwards every query
 * to its Root node, moving rays, spheres and frustums into tree space first when a world matrix is
 * given. MoveSphere uses the sphere query to push a moving sphere out of geometry and damp its
 * horizontal velocity.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;


namespace Game.SceneManagement

{

    /// <summary>
    /// Holds only the root node and delegates every query to it, so Root must be assigned
    /// (OctreeBuilder.Build does this) before any method is called.
    /// </summary>
    public class Octree
    {
        public OctreeNode Root;


        /// <summary>

        /// Get the closest ray/triangle intersection

        /// </summary>

        /// <param name="ray"></param>

        /// <returns>true if an intersection was found; the intersection information is returned in intersection</returns>

        public bool GetIntersectingPolygon(Ray ray, Matrix world, out OctreeIntersection intersection)
        {
            // An out parameter must be assigned on every path, including when nothing is hit.
            intersection = default(OctreeIntersection);

            // The tree stores geometry in its own space, so the ray is moved there: the position
            // takes the full inverse transform, while TransformNormal ignores translation for the
            // direction.
            Matrix worldInverse = Matrix.Invert(world);
            ray.Position = Vector3.Transform(ray.Position, worldInverse);
            ray.Direction = Vector3.TransformNormal(ray.Direction, worldInverse);

            // A scaling world matrix changes the direction's length, so it is renormalized before
            // the tree test.
            ray.Direction.Normalize();

            bool foundCollision = Root.GetIntersectingPolygon(ref ray, ref intersection);
            if (foundCollision)
            {
                // Results come back in tree space and are mapped to world space here; the normal
                // is renormalized for the same scaling reason as the ray.
                intersection.IntersectionPoint = Vector3.Transform(intersection.IntersectionPoint, world);
                intersection.IntersectionNormal = Vector3.TransformNormal(intersection.IntersectionNormal, world);
                intersection.IntersectionNormal.Normalize();
                intersection.IntersectType = OctreeIntersectionType.Inside;
                // ray.Position is still in tree space at this point; transforming it by world
                // restores the world origin, so the distance is measured in world units.
                intersection.DistanceSquared = Vector3.DistanceSquared(Vector3.Transform(ray.Position, world), intersection.IntersectionPoint);
                
            }

            return foundCollision;
        }



        /// <summary>
        /// No transform is applied: the ray must already be in tree space, and the hit holds only
        /// what Root fills in, without the world-space fields set by the other overload.
        /// </summary>
        public bool GetIntersectingPolygon(ref Ray ray,
            out OctreeIntersection intersection)
        {
            intersection = default(OctreeIntersection);
            return Root.GetIntersectingPolygon(ref ray, ref intersection);
        }


        public bool GetIntersectingNodes(ref BoundingBox bbox, ref List<OctreeNode> intersection)
        {
            return Root.GetIntersectingNodes(ref bbox, ref intersection);
        }

        public bool GetIntersectingNodes(ref BoundingSphere sphere, ref Matrix world, ref List<OctreeNode> intersection)
        {
            // Only the center is moved into tree space; the radius is passed unchanged.
            BoundingSphere localSphere = new BoundingSphere(Vector3.Transform(sphere.Center, Matrix.Invert(world)), sphere.Radius);
            return Root.GetIntersectingNodes(ref localSphere, ref intersection);
        }

        public bool GetIntersectingNodes(ref BoundingSphere sphere, ref List<OctreeNode> intersection)
        {
            return Root.GetIntersectingNodes(ref sphere, ref intersection);
        }

        public bool GetIntersectingPolygons(ref BoundingSphere sphere, ref Vector3 velocityNormal,
            ref List<OctreeIntersection> intersection)
        {
            // Results are sorted by OctreeIntersection's own ordering, and only when at least one
            // was found.
            bool foundCollision = Root.GetIntersectingPolygons(ref sphere, ref velocityNormal, ref intersection);
            if (foundCollision)
            {
                intersection.Sort();
            }
            return foundCollision;
        }


        public void MoveSphere(ref BoundingSphere sphere, ref Vector3 sphereVelocity, float Friction)
        {
            // Convenience overload for callers that do not need the list of touched triangles.
            List<OctreeIntersection> sphereColliders = new List<OctreeIntersection>();
            MoveSphere(ref sphere, ref sphereVelocity, Friction, ref sphereColliders);
        }

        /// <summary>
        /// Moves the sphere by its velocity and resolves penetration, writing the resolved sphere
        /// and the damped velocity back through the ref parameters. Triangles touched are appended
        /// to sphereColliders without duplicates, and entries already in the list are kept.
        /// </summary>
        public void MoveSphere(ref BoundingSphere sphere, ref Vector3 sphereVelocity, float Friction,
            ref List<OctreeIntersection> sphereColliders)
        {
            Vector3 velocity = sphereVelocity;

            Vector3 velocityNormal = Vector3.Normalize(velocity);

            // Broad phase: the query sphere sits at the destination with its radius grown by the
            // travel distance. For radius 1 and velocity (0,0,3) it has radius 4, 3 from the
            // start, so it also covers the starting sphere and the whole path.
            BoundingSphere boundingSphere = new BoundingSphere(sphere.Center + velocity, sphere.Radius);

            // get all intersections within the sphere radius extended by the velocity length
            List<OctreeIntersection> intersections = new List<OctreeIntersection>();
            boundingSphere.Radius = sphere.Radius + velocity.Length();

            GetIntersectingPolygons(ref boundingSphere, ref velocityNormal, ref intersections);

            // Back to the true radius for the per-triangle tests below; the center stays at the
            // destination.
            boundingSphere.Radius = sphere.Radius;

            // At most five resolution passes; a pass that pushes the sphere nowhere ends the loop
            // early.
            for (int i = 0; i < 5; i++)
            {

                // intersect sphere with triangles
                int intersectionCount = 0;
                for (int inter = 0; inter < intersections.Count; inter++)
                {
                    OctreeIntersection intersection = intersections[inter];
                    // The owning node recomputes this cached hit for the sphere's current
                    // position, and the point and depth used below come from that call.
                    if (intersection.Node.UpdateIntersection(ref intersection, ref boundingSphere, ref velocityNormal)
                        )
                    {
                        if (boundingSphere.Contains(intersection.IntersectionPoint) !=
                            Microsoft.Xna.Framework.ContainmentType.Disjoint)
                        {
                            intersectionCount++;

                            // Pushes the sphere out along the surface normal by the penetration
                            // depth plus a 0.001 margin, so it ends slightly clear of the surface.
                            Vector3 shove = intersection.IntersectionNormal * (intersection.IntersectionDepth + 0.001f);
                            boundingSphere.Center += shove;

                            // Velocity becomes the total displacement from the original center,
                            // pushes included, so the caller receives the corrected motion.
                            velocity = boundingSphere.Center - sphere.Center;
                            velocityNormal = Vector3.Normalize(velocity);

                            // don't add intersection if there is one already in the list
                            bool found = false;
                            // The same triangle can be hit in several passes, so node plus polygon
                            // index identifies it and stops it being added twice.
                            for (int j = 0; j < sphereColliders.Count; j++)
                            {
                                if (sphereColliders[j].Node == intersection.Node &&
                                    sphereColliders[j].PolygonIndex == intersection.PolygonIndex)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                sphereColliders.Add(intersection);
                            }
                        }
                    }
                }

                if (intersectionCount == 0)
                {
                    break;
                }
            }

            bool slopeAffectGravity = false;

            for (int i = 0; i < sphereColliders.Count; i++)
            {
                // A normal whose dot with Up exceeds 0.5 lies within 60 degrees of vertical and
                // counts as ground. Multiplying by (1,0,1) damps only X and Z: velocity (2,-1,0)
                // with Friction 0.25 becomes (1.5,-1,0).
                if (Vector3.Dot(sphereColliders[i].IntersectionNormal, Vector3.Up) > 0.5f)
                {
                    velocity -= velocity * (Vector3.One - Vector3.Up) * Friction;
                    slopeAffectGravity = true;
                    break;
                }
            }

            if (!slopeAffectGravity)
            {
                // Without ground contact only half the friction is applied, again leaving the
                // vertical component untouched.
                velocity -= velocity * (Vector3.One - Vector3.Up) * Friction * 0.5f;
            }

            sphereVelocity = velocity;

            // The caller gets the resolved center with the original radius.
            sphere = boundingSphere;
        }

        /// <summary>

        /// Get all nodes which intersect with the frustum

        /// </summary>

        /// <param name="frustum"></param>

        /// <returns> </returns>

        public bool FrustumCull(BoundingFrustum frustum, Vector3 cameraPosition, ref Matrix world,
            ref List<VisibleOctreeNode> visibleNodeList)
        {

            // Composing world with the view-projection gives a frustum in tree space;
            // cameraPosition is passed through without being transformed.
            frustum = new BoundingFrustum(world * frustum.Matrix);

            return Root.FrustumCull(frustum, ref cameraPosition, ref visibleNodeList, true);
        }



        public bool FrustumCull(BoundingFrustum frustum, Vector3 cameraPosition,
            ref List<VisibleOctreeNode> visibleNodeList)
        {



            // Frustum and camera position must already be in tree space.
            return Root.FrustumCull(frustum, ref cameraPosition, ref visibleNodeList, true);
        }





        #region Intermediate octree nodes

        /// <summary>
        /// Build-time node: only leaves receive Polys, inner nodes receive Children, and Build
        /// converts the whole tree into OctreeNode objects.
        /// </summary>
        public class IntermediateOctreeNode
        {
            public BoundingBox Bounds;
            public OCTPoly[] Polys;
            public IntermediateOctreeNode[] Children;


            /// <summary>
            /// Welds the leaf's triangle corners into a shared vertex list, drops degenerate
            /// triangles, builds one plane per kept triangle and recurses into children with the
            /// same weld tolerance. A node with null or empty Polys gets no Indices, Vertices or
            /// Planes.
            /// </summary>
            public OctreeNode Build(float WeldDelta)
            {
                OctreeNode ret = new OctreeNode();
                ret.Bounds = this.Bounds;
                ret.Center = (Bounds.Min + Bounds.Max) * 0.5f;

                if (Polys != null && Polys.Length > 0)
                {
                    List<Vector3> tempVertices = new List<Vector3>();
                    List<int> tempIndices = new List<int>();
                    for (int i = 0; i < Polys.Length; i++)
                    {
                        for (int ino = 0; ino < 3; ino++)
                        {
                            Vector3 testVert = Polys[i].Verts[ino];
                            int found = -1;

                            // Linear search, so welding is quadratic in the leaf's vertex count;
                            // the first stored vertex within WeldDelta is reused.
                            for (int j = 0; j < tempVertices.Count; j++)
                            {
                                if (MathUtils.NearlyEqual(tempVertices[j], testVert, WeldDelta))
                                {
                                    found = j;
                                    break;
                                }
                            }

                            if (found != -1)
                            {
                                tempIndices.Add(found);
                            }
                            else
                            {
                                tempVertices.Add(Polys[i].Verts[ino]);
                                tempIndices.Add(tempVertices.Count - 1);
                            }
                        }
                    }

                    List<int> validIndices = new List<int>();
                    // Welding can collapse corners, so each triangle is checked again: every edge
                    // must have squared length above 0.0001, meaning longer than 0.01, and a NaN
                    // plane normal marks collinear corners.
                    for (int i = 0; i < tempIndices.Count / 3; i++)
                    {
                        // skip degenerate triangles
                        if (Vector3.DistanceSquared(tempVertices[tempIndices[i * 3 + 0]],
                            tempVertices[tempIndices[i * 3 + 1]]) > 0.0001f &&
                            Vector3.DistanceSquared(tempVertices[tempIndices[i * 3 + 1]],
                            tempVertices[tempIndices[i * 3 + 2]]) > 0.0001f &&
                            Vector3.DistanceSquared(tempVertices[tempIndices[i * 3 + 2]],
                            tempVertices[tempIndices[i * 3 + 0]]) > 0.0001f)
                        {
                            // check plane
                            Plane testPlane = new Plane(tempVertices[tempIndices[i * 3 + 0]],
                                tempVertices[tempIndices[i * 3 + 1]], tempVertices[tempIndices[i * 3 + 2]]);
                            if (!float.IsNaN(testPlane.Normal.X))
                            {
                                validIndices.Add(tempIndices[i * 3 + 0]);
                                validIndices.Add(tempIndices[i * 3 + 1]);
                                validIndices.Add(tempIndices[i * 3 + 2]);
                            }
                        }
                    }

                    ret.Indices = validIndices.ToArray();
                    // Vertices keeps every welded point, including ones used only by triangles
                    // dropped above.
                    ret.Vertices = tempVertices.ToArray();

                    // Corners are given in the order 0, 2, 1, so each plane's normal is the
                    // reverse of what the index winding would give with the same constructor.
                    ret.Planes = new Plane[ret.Indices.Length / 3];
                    for (int i = 0; i < ret.Indices.Length / 3; i++)
                    {
                        // make the triangle plane
                        ret.Planes[i] = new Plane(ret.Vertices[ret.Indices[i * 3 + 0]],
                            ret.Vertices[ret.Indices[i * 3 + 2]], ret.Vertices[ret.Indices[i * 3 + 1]]);
                    }
                }

                if (Children != null)
                {
                    ret.Children = new OctreeNode[Children.Length];

                    for (int i = 0; i < Children.Length; i++)
                    {
                        ret.Children[i] = Children[i].Build(WeldDelta);
                    }
                }

                return ret;
            }
        }

        #endregion

        /// <summary>
        /// A single triangle stored as a three-element vertex array.
        /// </summary>
        public struct OCTPoly
        {
            public Vector3[] Verts;

            public OCTPoly(Vector3 a, Vector3 b, Vector3 c)
            {
                Verts = new Vector3[3];
                Verts[0] = a;
                Verts[1] = b;
                Verts[2] = c;
            }

            /// <summary>
            /// Allocates a new array, so the copy never shares vertex storage with the source.
            /// </summary>
            public OCTPoly(OCTPoly poly)
            {
                Verts = new Vector3[3];
                Verts[0] = poly.Verts[0];
                Verts[1] = poly.Verts[1];
                Verts[2] = poly.Verts[2];
            }
        }

        /// <summary>
        /// Configured once with the subdivision limits, weld tolerance and bounds options, then
        /// used through Build.
        /// </summary>
        public class OctreeBuilder
        {
            int MaxPolygonsPerNode = 0;
            int MaxSubdivisions = 0;
            bool MakeSquare = false;
            float WeldDelta = 0f;
            float ExpandBoundsFactor = 0f;

            /// <summary>
            /// Sign vector for each of the eight child octants, scaled by the child half-extents.
            /// In XNA Forward is -Z and Left is -X, so entry 0 is (-1,1,-1).
            /// </summary>
            Vector3[] nodeOffsets = new Vector3[]
            {
	            Vector3.Up + Vector3.Forward + Vector3.Left,
                Vector3.Up + Vector3.Forward + Vector3.Right,
                Vector3.Up + Vector3.Backward + Vector3.Left,
                Vector3.Up + Vector3.Backward + Vector3.Right,
                Vector3.Down + Vector3.Forward + Vector3.Left,
                Vector3.Down + Vector3.Forward + Vector3.Right,
                Vector3.Down + Vector3.Backward + Vector3.Left,
                Vector3.Down + Vector3.Backward + Vector3.Right,
            };

            /// <summary>
            /// Each face of a node box lies at center + offset * extents; offsets and normals pair
            /// up by index.
            /// </summary>
            Vector3[] planeOffsets = new Vector3[]
            {
                Vector3.Forward, Vector3.Backward,
                Vector3.Left, Vector3.Right,
                Vector3.Up, Vector3.Down,
            };

            /// <summary>
            /// Each normal points opposite its offset, into the box, so the positive side of all
            /// six planes is the box interior, which is the side Split keeps.
            /// </summary>
            Vector3[] planeNormals = new Vector3[]
            {
                Vector3.Backward, Vector3.Forward,
                Vector3.Right, Vector3.Left,
                Vector3.Down, Vector3.Up,
            };

            public OctreeBuilder(int maxPolygonsPerNode, int maxSubdivisions, bool makeSquare, float weldDelta,
                float expandBoundsFactor)
            {
                this.MaxPolygonsPerNode = maxPolygonsPerNode;
                this.MaxSubdivisions = maxSubdivisions;
                this.MakeSquare = makeSquare;
                this.WeldDelta = weldDelta;
                this.ExpandBoundsFactor = expandBoundsFactor;
            }

            BoundingBox CalculateBounds(OCTPoly[] polyList)
            {
                // Start from an inverted box so the first vertex sets both corners; with no
                // triangles the box stays Min = float.MaxValue, Max = float.MinValue.
                Vector3 Min = Vector3.One * System.Single.MaxValue;
                Vector3 Max = Vector3.One * System.Single.MinValue;

                for (int i = 0; i < polyList.Length; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Vector3.Min(ref Min, ref polyList[i].Verts[j], out Min);
                        Vector3.Max(ref Max, ref polyList[i].Verts[j], out Max);
                    }
                }

                return new BoundingBox(Min, Max);
            }

            /// <summary>
            /// Converts the indexed mesh into triangles, sizes the root box, clips and subdivides
            /// recursively, then welds and packs the result into an Octree.
            /// </summary>
            public Octree Build(Vector3[] Vertices, int[] Indices)
            {
                List<OCTPoly> polyList = new List<OCTPoly>();

                // Integer division ignores any trailing indices that do not form a whole triangle.
                for (int i = 0; i < Indices.Length / 3; i++)
                {
                    // make the triangle
                    Vector3 vert1 = Vertices[Indices[i * 3 + 0]];
                    Vector3 vert2 = Vertices[Indices[i * 3 + 1]];
                    Vector3 vert3 = Vertices[Indices[i * 3 + 2]];

                    polyList.Add(new OCTPoly(vert1, vert2, vert3));
                }

                OCTPoly[] polyArray = polyList.ToArray();

                BoundingBox bounds = this.CalculateBounds(polyArray);

                Vector3 center = (bounds.Max + bounds.Min) * 0.5f;
                Vector3 extents = bounds.Max - center;

                // Forces a cube by using the largest half-extent on all axes: extents (4,1,2)
                // become (4,4,4).
                if (MakeSquare)
                {
                    // make the max
                    float max = extents.X;
                    if (extents.Y > max) max = extents.Y;
                    if (extents.Z > max) max = extents.Z;
                    extents.X = extents.Y = extents.Z = max;
                }

                // increase tree size
                extents += extents * ExpandBoundsFactor;

                bounds.Min = center - extents;
                bounds.Max = center + extents;


                IntermediateOctreeNode root = new IntermediateOctreeNode();
                root.Bounds = bounds;
                RecursiveBuild(root, polyArray, center, extents, 0);

                Octree ret = new Octree();
                ret.Root = root.Build(WeldDelta);

                return ret;
            }

            /// <summary>
            /// Clips the triangles to this node's box; keeps them as a leaf if few enough remain or
            /// the depth limit is reached, otherwise creates eight children with half the extents
            /// and recurses.
            /// </summary>
            void RecursiveBuild(IntermediateOctreeNode node, OCTPoly[] PolyList, Vector3 center, Vector3 extents,
                int depth)
            {
                Plane[] plane = new Plane[]
                {
                    MathUtils.PlaneFromPointNormal(center + planeOffsets[0] * extents, planeNormals[0]),
                    MathUtils.PlaneFromPointNormal(center + planeOffsets[1] * extents, planeNormals[1]),
                    MathUtils.PlaneFromPointNormal(center + planeOffsets[2] * extents, planeNormals[2]),
                    MathUtils.PlaneFromPointNormal(center + planeOffsets[3] * extents, planeNormals[3]),
                    MathUtils.PlaneFromPointNormal(center + planeOffsets[4] * extents, planeNormals[4]),
                    MathUtils.PlaneFromPointNormal(center + planeOffsets[5] * extents, planeNormals[5]),
                };

                // Works on copies, so the caller's list stays unchanged and can be passed to
                // sibling nodes.
                OCTPoly[] newPolyList = new OCTPoly[PolyList.Length];
                for (int i = 0; i < PolyList.Length; i++)
                {
                    newPolyList[i] = new OCTPoly(PolyList[i]);
                }

                // split triangles to fit
                for (int internalPlaneIndex = 0; internalPlaneIndex < plane.Length; internalPlaneIndex++)
                {
                    // Each pass clips the current set against one face plane, keeping only the
                    // part inside it; after six passes every piece lies within the box.
                    List<OCTPoly> polyList = new List<OCTPoly>();

                    for (int j = 0; j < newPolyList.Length; j++)
                    {
                        int numPolys;
                        OCTPoly[] polys = new OCTPoly[2];

                        this.Split(newPolyList[j], plane[internalPlaneIndex], ref polys, out numPolys);

                        for (int i = 0; i < numPolys; i++)
                        {
                            // check plane
                            Plane testPlane = new Plane(polys[i].Verts[0], polys[i].Verts[1], polys[i].Verts[2]);
                            // Clipping can produce slivers whose corners are collinear; a NaN
                            // normal identifies them and they are dropped.
                            if (!float.IsNaN(testPlane.Normal.X))
                            {
                                polyList.Add(polys[i]);
                            }
                        }
                    }

                    newPolyList = new OCTPoly[polyList.Count];
                    for (int i = 0; i < polyList.Count; i++)
                    {
                        newPolyList[i] = new OCTPoly(polyList[i]);
                    }
                }

                // An empty leaf gets a zero-length Polys array, which Build treats as holding no
                // geometry.
                if (newPolyList.Length <= MaxPolygonsPerNode || depth >= MaxSubdivisions)
                {
                    node.Polys = new OCTPoly[newPolyList.Length];
                    if (newPolyList.Length > 0)
                    {
                        for (int i = 0; i < newPolyList.Length; i++)
                        {
                            node.Polys[i] = new OCTPoly(newPolyList[i]);
                        }

                        return;
                    }

                    return;
                }

                node.Children = new IntermediateOctreeNode[8];

                for (int i = 0; i < 8; i++)
                {
                    node.Children[i] = new IntermediateOctreeNode();


                    Vector3 nextExtents = extents * 0.5f;

                    // For center (0,0,0) and extents (4,4,4), child 0 has nextExtents (2,2,2),
                    // center (-2,2,-2) and bounds (-4,0,-4) to (0,4,0).
                    Vector3 nextCenter = center + nodeOffsets[i] * nextExtents;

                    node.Children[i].Bounds = new BoundingBox(nextCenter - nextExtents, nextCenter + nextExtents);

                    // Children receive this node's unclipped input list, not the clipped one; each
                    // child clips it against its own six faces.
                    RecursiveBuild(node.Children[i], PolyList, nextCenter, nextExtents, depth + 1);
                }
            }

            #region Split, clip polygons

            /// <summary>
            /// Clips a triangle to the positive side of a plane, returning zero, one or two
            /// triangles in newPolys, whose length must be at least 2.
            /// </summary>
            void Split(OCTPoly poly, Plane p, ref OCTPoly[] newPolys, out int numPolys)
            {
                numPolys = 0;

                float d1 = p.DotCoordinate(poly.Verts[0]);
                // Distances under 0.00001 are snapped to zero so vertices lying on the plane count
                // as on it rather than slightly off either side.
                if (System.Math.Abs(d1) < 0.00001)
                {
                    d1 = 0.0f;
                }

                float d2 = p.DotCoordinate(poly.Verts[1]);
                if (System.Math.Abs(d2) < 0.00001)
                {
                    d2 = 0.0f;
                }

                float d3 = p.DotCoordinate(poly.Verts[2]);
                if (System.Math.Abs(d3) < 0.00001)
                {
                    d3 = 0.0f;
                }

                Vector3 normal = MathUtils.NormalFromPoints(poly.Verts[0], poly.Verts[1], poly.Verts[2]);

                if (d1 > 0.0f && d2 > 0.0f && d3 > 0.0f)
                {
                    newPolys[0] = new OCTPoly(poly.Verts[0], poly.Verts[1], poly.Verts[2]);
                    numPolys = 1;
                    return;
                }

                if (d1 < 0.0f && d2 < 0.0f && d3 < 0.0f)
                {
                    numPolys = 0;
                    return;
                }

                // A triangle lying in the plane is kept only when its normal from
                // MathUtils.NormalFromPoints faces the same way as the plane normal, so a shared
                // face is assigned to one side.
                if (d1 == 0.0f && d2 == 0.0f && d3 == 0.0f)
                {
                    if (p.DotNormal(normal) >= 0.0f)
                    {
                        newPolys[0] = new OCTPoly(poly.Verts[0], poly.Verts[1], poly.Verts[2]);
                        numPolys = 1;
                    }
                    else
                    {
                        numPolys = 0;
                    }

                    return;
                }

                // we now split
                Vector3[] outPoly = new Vector3[4];
                // Walks each edge a to b, emitting a when it is on or inside the plane and the
                // crossing point when the edge changes side; at most four points result.
                int count = 0;

                for (int a = 0; a < 3; a++)
                {
                    Vector3 pa = poly.Verts[a];
                    Vector3 pb = poly.Verts[((a + 1) > 2) ? 0 : (a + 1)];

                    float da = p.DotCoordinate(pa);
                    if (System.Math.Abs(da) < 0.00001)
                    {
                        da = 0.0f;
                    }

                    float db = p.DotCoordinate(pb);
                    if (System.Math.Abs(db) < 0.00001)
                    {
                        db = 0.0f;
                    }

                    if (da >= 0.0f)
                    {
                        outPoly[count++] = pa;
                    }

                    // True when the edge leaves the positive side or enters the non-negative side
                    // from the negative side.
                    if ((db <= 0.0f && da > 0.0f) || (db >= 0.0f && da < 0.0f))
                    {
                        Vector3 midPoint = Vector3.Zero;

                        if (LineSegmentIntersectsPlane(pa, pb, p, ref midPoint))
                        {
                            outPoly[count++] = midPoint;
                        }
                    }
                }

                // Distances (1,-1,-1) give v0, m01, m20: count 3, one triangle. Distances (1,1,-1)
                // give v0, v1, m12, m20: count 4, fanned into (v0,v1,m12) and (v0,m12,m20). Fewer
                // than three points leave numPolys at 0.
                if (count == 3 || count == 4)
                {
                    newPolys[0] = new OCTPoly(outPoly[0], outPoly[1], outPoly[2]);
                    numPolys = 1;

                    if (count == 4)
                    {
                        newPolys[1] = new OCTPoly(outPoly[0], outPoly[2], outPoly[3]);
                        numPolys = 2;
                    }
                }
            }

            /// <summary>
            /// Casts a ray from v1 toward v2 and accepts a plane hit only when it lies closer than
            /// the segment length, writing the point to pos.
            /// </summary>
            bool LineSegmentIntersectsPlane(Vector3 v1, Vector3 v2, Plane plane, ref Vector3 pos)
            {
                Vector3 direction = v2 - v1;
                float length = direction.Length();

                direction = Vector3.Normalize(direction);

                Ray ray = new Ray(v1, direction);

                float? distance = ray.Intersects(plane);

                if ((distance.HasValue) && (distance.Value < length))
                {
                    pos = ray.Position + ray.Direction * distance.Value;
                    return true;
                }

                return false;
            }

            #endregion
        }
    }
}
