/*
 * Holds a model read from a content stream: overall bounds, materials, joint transforms, geometry
 * buffers, meshes that draw ranges of those buffers, collision shapes and obstacle spheres for
 * computer opponents. Load fills every field in one pass and reads the sections in a fixed order
 * that must match how the asset was written. Meshes refer to materials, buffers and joints by
 * index, so those arrays are filled before the meshes are read. After loading, FindMesh looks up a
 * mesh by name, and Mesh.Draw issues the draw call for its index range on the buffers currently
 * set on the device.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Game.SceneManagement
{
    public class Model
    {
        /// <summary>
        /// True when at least one loaded material is a shadow caster, because Load ORs each
        /// material's flag into it.
        /// </summary>
        public bool shadowCaster;

        public string name;

        public BoundingBox aabb;
        public BoundingSphere aabs;

        public Material[] materials;

        public GeometryBuffer[] buffers;

        public Mesh[] meshes;

        public class Joint
        {
            public int index;
            public Matrix localTransform;
            public Matrix localTransformInv;
            public Matrix absoluteTransform;
            public Matrix absoluteTransformInv;
        }

        /// <summary>
        /// Stays null when the asset declares no joints, so every mesh must then use joint index
        /// -1.
        /// </summary>
        public Joint[] joints;

        public class Mesh
        {
            public string name;
            public Joint joint;
            public Material material;
            public GeometryBuffer buffer;
            public BoundingBox aabb;
            public BoundingSphere aabs;

            public int FirstIndex;
            public int IndexCount;
            public int FirstVertex;
            public int VertexCount;

            public void Draw()
            {
                // Draws from the vertex and index buffers already set on the device, so the caller
                // binds this mesh's buffer first. The triangle count is IndexCount / 3: for
                // example, 36 indices give 12 triangles. FirstVertex and VertexCount bound the
                // range of vertices the indices may reach.
                Globals.graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, this.FirstVertex, this.VertexCount, this.FirstIndex, this.IndexCount / 3);
            }
        }

        public BoundingBox Aabb
        {
            get
            {
                return aabb;
            }
        }

        /// <summary>
        /// A linear search that returns the first mesh whose name matches exactly, with a
        /// case-sensitive comparison, or null when none matches.
        /// </summary>
        public Mesh FindMesh(string name)
        {
            foreach (Mesh mesh in meshes)
            {
                if (mesh.name == name)
                    return mesh;
            }
            return null;
        }

        public class CollisionMesh
        {
            public Material material;
            public Boolean represent_box;
            public Boolean represent_sphere;
            public BoundingBox boundingBox;
            public BoundingSphere boundingSphere;
            public Matrix matrix;
        }

        public CollisionMesh[] collisionMeshes;

        public BoundingSphere[] aiObstacleSpheres;

        public void Load(ContentReader input)
        {
            name = input.AssetName;
            aabb = input.ReadObject<BoundingBox>();
            aabs = input.ReadObject<BoundingSphere>();

            int materialCount = input.ReadInt32();
            materials = new Material[materialCount];
            for (int i = 0; i < materialCount; i++)
            {
                materials[i] = Globals.materialManager.ParseMaterial(input);
                shadowCaster |= materials[i].shadowCaster;
            }

            int jointCount = input.ReadInt32();

            if (jointCount != 0)
            {
                joints = new Joint[jointCount];
                for (int i = 0; i < jointCount; i++)
                {
                    Joint joint = new Joint();
                    joint.index = i;
                    joint.localTransform = input.ReadMatrix();
                    joint.absoluteTransform = input.ReadMatrix();
                    // The inverses are computed once at load and stored beside each transform.
                    joint.localTransformInv = Matrix.Invert(joint.localTransform);
                    joint.absoluteTransformInv = Matrix.Invert(joint.absoluteTransform);
                    joints[i] = joint;
                }
            }

            int bufferCount = input.ReadInt32();

            buffers = new GeometryBuffer[bufferCount];
            for (int i = 0; i < bufferCount; i++)
            {
                GeometryBuffer buffer = new GeometryBuffer();
                buffer.VertexDeclaration = input.ReadObject<VertexDeclaration>();
                buffer.VertexBuffer = input.ReadObject<VertexBuffer>();
                buffer.IndexBuffer = input.ReadObject<IndexBuffer>();
                // The stride is derived from the declaration's elements in stream 0: for example,
                // a position plus a normal, both Vector3, give 24 bytes.
                buffer.VertexStride = VertexDeclaration.GetVertexStrideSize(buffer.VertexDeclaration.GetVertexElements(), 0);
                buffers[i] = buffer;
            }

            int meshCount = input.ReadInt32();

            meshes = new Mesh[meshCount];
            for (int i = 0; i < meshCount; i++)
            {
                Mesh mesh = new Mesh();

                mesh.name = input.ReadString();
                int j = input.ReadInt32();
                // A value of -1 means the mesh has no joint. Any other value indexes joints, which
                // fails if the asset declared no joints.
                mesh.joint = j == -1 ? null : joints[j];
                // The material and buffer indices point into arrays filled above, so those
                // sections must come before the meshes in the stream.
                mesh.material = materials[input.ReadInt32()];
                mesh.buffer = buffers[input.ReadInt32()];
                mesh.aabb = input.ReadObject<BoundingBox>();
                mesh.aabs = input.ReadObject<BoundingSphere>();
                mesh.FirstIndex = input.ReadInt32();
                mesh.IndexCount = input.ReadInt32();
                mesh.FirstVertex = input.ReadInt32();
                mesh.VertexCount = input.ReadInt32();

                meshes[i] = mesh;
            }

            int collisionMeshCount = input.ReadInt32();
            collisionMeshes = new CollisionMesh[collisionMeshCount];
            for (int i = 0; i < collisionMeshCount; i++)
            {
                CollisionMesh mesh = new CollisionMesh();
                mesh.represent_box = input.ReadBoolean();
                mesh.represent_sphere = input.ReadBoolean();
                // Only one shape is read. If both flags are set, the box wins and boundingSphere
                // keeps its default value.
                if (mesh.represent_box)
                {
                    mesh.boundingBox = input.ReadObject<BoundingBox>();
                }
                else if (mesh.represent_sphere)
                {
                    mesh.boundingSphere = input.ReadObject<BoundingSphere>();
                }

                // The matrix is read for every collision mesh, whatever shape it holds. The
                // material field is never set here.
                mesh.matrix = input.ReadMatrix();

                collisionMeshes[i] = mesh;
            }

            // The obstacle spheres are the last section in the stream.
            int aiObstacleSpheresCount = input.ReadInt32();
            aiObstacleSpheres = new BoundingSphere[aiObstacleSpheresCount];
            for (int i = 0; i < aiObstacleSpheresCount; i++)
            {
                aiObstacleSpheres[i] = input.ReadObject<BoundingSphere>();
            }
        }

    }
}
