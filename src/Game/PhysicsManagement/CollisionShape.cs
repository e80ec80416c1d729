/*
 * Builds a JigLibX collision skin for one body from planes, boxes, spheres, capsules, heightmaps
 * and triangle meshes, each tagged with an elasticity and two roughness values. The other Add
 * methods attach a primitive to the skin at once, while AddMesh only buffers vertices and indices,
 * merged into one list per distinct material. Update turns those buffers into triangle-mesh
 * primitives and clears them, then, for a mass that is neither zero nor float.MaxValue, computes
 * the centre of mass and inertia tensors and shifts the skin so the centre of mass sits at its
 * local origin. Meshes must therefore be added before Update, and SetOwner ties the skin to a
 * physics body.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game.SceneManagement;

namespace Game.PhysicsManagement
{
    public class CollisionShape
    {
        /// <summary>
        /// Created in the constructor and exposed through Handle; every primitive added by this
        /// class ends up here.
        /// </summary>
        JigLibX.Collision.CollisionSkin skin = null;

        /// <summary>
        /// Pending mesh geometry grouped by material; null until the first AddMesh, and null again
        /// once Update has turned it into primitives.
        /// </summary>
        List<CollisionMesh> meshes = null;

        /// <summary>
        /// Update writes these three only for a mass that is neither zero nor float.MaxValue;
        /// otherwise they keep their default values.
        /// </summary>
        public Matrix inertiaTensor;
        public Matrix inertiaTensorCenterOfMass;
        public Vector3 centerOfMass;

        /// <summary>
        /// A value of zero or float.MaxValue makes Update skip the mass-property step.
        /// </summary>
        public float mass;

        public CollisionShape(float i_mass)
        {
            skin = new JigLibX.Collision.CollisionSkin();
            this.mass = i_mass;
        }

        public void Update()
        {
            #region Meshes

            if (meshes != null)
            {
                foreach (CollisionMesh mesh in meshes)
                {
                    // One TriangleMesh primitive is built per material group, so all triangles
                    // sharing a material form a single primitive.
                    JigLibX.Geometry.TriangleMesh collisionMesh = new JigLibX.Geometry.TriangleMesh();
                    // Each group's index list is read as consecutive triples; Count / 3 drops any
                    // trailing indices that do not form a full triangle.
                    JigLibX.Geometry.TriangleVertexIndices[] indices = new JigLibX.Geometry.TriangleVertexIndices[mesh.indices.Count / 3];

                    for (int i = 0; i < mesh.indices.Count / 3; i++)
                    {
                        // The first and third indices are swapped, reversing the winding of every
                        // triangle as it is handed to the library.
                        indices[i].I0 = mesh.indices[i * 3 + 2];
                        indices[i].I1 = mesh.indices[i * 3 + 1];
                        indices[i].I2 = mesh.indices[i * 3 + 0];
                    }

                    List<JigLibX.Geometry.TriangleVertexIndices> triangleIndices = new List<JigLibX.Geometry.TriangleVertexIndices>();
                    triangleIndices.AddRange(indices);

                    collisionMesh.CreateMesh(mesh.vertices, triangleIndices, 4, 1f);

                    skin.AddPrimitive(collisionMesh, new JigLibX.Collision.MaterialProperties(mesh.elasticity, mesh.staticRoughness, mesh.dynamicRoughness));
                }

                // Clearing the buffer keeps a later Update from adding the same triangles to the
                // skin a second time.
                meshes = null;
            }

            #endregion

            if (mass != float.MaxValue && mass != 0f)
            {
                JigLibX.Geometry.PrimitiveProperties primProps = new JigLibX.Geometry.PrimitiveProperties(JigLibX.Geometry.PrimitiveProperties.MassDistributionEnum.Solid, JigLibX.Geometry.PrimitiveProperties.MassTypeEnum.Mass, mass);
                float junk;
                // The mass output goes into junk and is discarded; the centre of mass and both
                // inertia tensors are kept in the public fields.
                skin.GetMassProperties(primProps, out junk, out centerOfMass, out inertiaTensor, out inertiaTensorCenterOfMass);
                // Translating the skin's primitives by the negated centre of mass puts the centre
                // of mass at the skin's local origin.
                skin.ApplyLocalTransform(new JigLibX.Math.Transform(-centerOfMass, Quaternion.Identity));
            }
        }

        /// <summary>
        /// Links both ways: the skin records the body as its owner and the body takes this skin as
        /// its collision skin.
        /// </summary>
        public void SetOwner(JigLibX.Physics.Body body)
        {
            skin.Owner = body;
            body.CollisionSkin = skin;
        }

        public JigLibX.Collision.CollisionSkin Handle
        {
            get { return skin; }
        }

        public void AddPlane(Plane plane, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            skin.AddPrimitive(new JigLibX.Geometry.Plane(plane.Normal, plane.D), new JigLibX.Collision.MaterialProperties(elasticity, staticRoughness, dynamicRoughness));
        }

        /// <summary>
        /// The box is placed at its min corner with identity orientation and size max - min; for
        /// example min (1,0,0) and max (3,2,2) give a 2 by 2 by 2 box starting at (1,0,0).
        /// </summary>
        public void AddBox(Vector3 min, Vector3 max, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            Vector3 dimensions = max - min;
            skin.AddPrimitive(new JigLibX.Geometry.Box(min, Matrix.Identity, dimensions), new JigLibX.Collision.MaterialProperties(elasticity, staticRoughness, dynamicRoughness));
        }

        /// <summary>
        /// The min corner goes through the full transform, while the box orientation is the
        /// transform with its translation removed; the dimensions come from the untransformed
        /// extents.
        /// </summary>
        public void AddBox(Vector3 min, Vector3 max, Matrix transform, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            Vector3 dimensions = max - min;
            Vector3 position = Vector3.Transform(min, transform);
            Matrix orientation = transform;
            orientation.Translation = Vector3.Zero;
            skin.AddPrimitive(new JigLibX.Geometry.Box(position, orientation, dimensions), new JigLibX.Collision.MaterialProperties(elasticity, staticRoughness, dynamicRoughness));
        }

        public void AddSphere(float radius, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            skin.AddPrimitive(new JigLibX.Geometry.Sphere(Vector3.Zero, radius), new JigLibX.Collision.MaterialProperties(elasticity, staticRoughness, dynamicRoughness));
        }

        /// <summary>
        /// The radius is scaled by the longest basis vector of transform so the sphere still covers
        /// a non-uniformly scaled one; basis lengths 1, 2 and 3 triple the radius. The centre is
        /// the transform's translation.
        /// </summary>
        public void AddSphere(float radius, Matrix transform, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            float maxScale = 0f;
            maxScale = System.Math.Max(maxScale, transform.Up.Length());
            maxScale = System.Math.Max(maxScale, transform.Right.Length());
            maxScale = System.Math.Max(maxScale, transform.Forward.Length());
            skin.AddPrimitive(new JigLibX.Geometry.Sphere(transform.Translation, radius * maxScale), new JigLibX.Collision.MaterialProperties(elasticity, staticRoughness, dynamicRoughness));
        }

        public void AddCapsule(Vector3 i_position, Matrix i_direction, float i_radius, float i_length, float i_elasticity, float i_staticRoughness, float i_dynamicRoughness)
        {
            skin.AddPrimitive(new JigLibX.Geometry.Capsule(i_position, i_direction, i_radius, i_length), new JigLibX.Collision.MaterialProperties(i_elasticity, i_staticRoughness, i_dynamicRoughness));
        }

        /// <summary>
        /// i_heights is read row by row with i_x values per row, so it needs at least i_x * i_y
        /// entries; offset.Y raises every height, while offset.X and offset.Z are passed to the
        /// heightmap constructor.
        /// </summary>
        public void AddHeightmap(List<float> i_heights, int i_x, int i_y, Vector3 i_offset, float i_elasticity, float i_staticRoughness, float i_dynamicRoughness)
        {
            JigLibX.Utils.Array2D heights = new JigLibX.Utils.Array2D(i_x, i_y);
            for (int y = 0; y < i_y; y++)
            {
                for (int x = 0; x < i_x; x++)
                {
                    heights.SetAt(x, y, i_heights[y * i_x + x] + i_offset.Y);
                }
            }

            skin.AddPrimitive(new JigLibX.Geometry.Heightmap(heights, i_offset.X, i_offset.Z, 1f, 1f), new JigLibX.Collision.MaterialProperties(i_elasticity, i_staticRoughness, i_dynamicRoughness));
        }

        /// <summary>
        /// Buffers the triangles into the pending group whose three material values match exactly,
        /// creating a new group if none does; no primitive exists until the next Update.
        /// </summary>
        public void AddMesh(ref Vector3[] i_positions, ref int[] i_indices, Transform i_transform, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            if (meshes == null)
            {
                meshes = new List<CollisionMesh>();
            }

            // See if this mesh already exits
            CollisionMesh mesh = null;
            foreach (CollisionMesh compareMesh in meshes)
            {
                // Exact float equality: materials that differ in any value, however slightly, go
                // to separate groups.
                if (compareMesh.elasticity == elasticity &&
                    compareMesh.staticRoughness == staticRoughness &&
                    compareMesh.dynamicRoughness == dynamicRoughness)
                {
                    mesh = compareMesh;
                    break;
                }
            }

            // Otherwise create a new mesh
            if (mesh == null)
            {
                mesh = new CollisionMesh();
                mesh.elasticity = elasticity;
                mesh.staticRoughness = staticRoughness;
                mesh.dynamicRoughness = dynamicRoughness;
                mesh.vertices = new List<Vector3>();
                mesh.indices = new List<int>();
                meshes.Add(mesh);
            }

            // New vertices are appended after the group's existing ones, so their indices must be
            // shifted by this count.
            int offset = mesh.vertices.Count;

            // Transform positions
            if (i_transform.Position == Vector3.Zero && i_transform.Rotation == Quaternion.Identity)
            {
                // Only Position and Rotation are compared; when both are neutral the positions are
                // copied as they are, otherwise each one goes through TransformPoint.
                mesh.vertices.AddRange(i_positions);
            }
            else
            {
                Vector3[] positions = new Vector3[i_positions.Length];
                for (int j = 0; j != i_positions.Length; ++j)
                {
                    positions[j] = i_transform.TransformPoint(i_positions[j]);
                }
                mesh.vertices.AddRange(positions);
            }

            // Add indices
            if (offset == 0)
            {
                // A group's first batch needs no rebasing, since its vertices start at index 0.
                mesh.indices.AddRange(i_indices);
                return;
            }
            else
            {
                int[] indices = new int[i_indices.Length];
                for (int j = 0; j != indices.Length / 3; ++j)
                {
                    // Example: if the group already holds 4 vertices, an incoming triangle (0,1,2)
                    // becomes (4,5,6).
                    indices[3 * j] = i_indices[3 * j] + offset;
                    indices[3 * j + 1] = i_indices[3 * j + 1] + offset;
                    indices[3 * j + 2] = i_indices[3 * j + 2] + offset;
                }
                mesh.indices.AddRange(indices);
            }
        }
    }
}
