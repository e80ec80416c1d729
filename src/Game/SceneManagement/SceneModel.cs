/*
 * Deserializes a compiled track scene in one fixed order: bounds, materials, geometry buffers,
 * layers with their surfaces, collision meshes, spline nodes, AI obstacle spheres and entity
 * definitions. Each section starts with a count. Load must consume exactly what the writer
 * emitted, in the same order, because nothing else marks where a section ends. Layers refer to
 * materials and buffers by index, and every surface also appears, in layer order, in a flat
 * surfaces array.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.SceneManagement
{
    /// <summary>
    /// A run of geometry sharing one material and one GeometryBuffer; its surfaces are index and
    /// vertex ranges within that buffer.
    /// </summary>
    public class WorldLayer
    {
        public Material material;
        public GeometryBuffer buffer;
        public BoundingBox aabb;
        public BoundingSphere aabs;
        public WorldSurface[] surfaces;
    }

    public class WorldSurface
    {
        /// <summary>
        /// Position of this surface in SceneModel.surfaces, counted across all layers.
        /// </summary>
        public int id;
        public int FirstVertex;
        public int VertexCount;
        public int FirstIndex;
        public int IndexCount;
        public string name;
        public BoundingBox aabb;
        public BoundingSphere aabs;
        public WorldLayer layer;

    }

    public class SceneModel
    {

        public BoundingBox aabb;
        public BoundingSphere aabs;

        public BoundingBox shadowCastersAabb;
        public BoundingBox shadowReceiversAabb;

        public Material[] materials;
        public GeometryBuffer[] buffers;
        public WorldLayer[] layers;
        public WorldSurface[] surfaces;

        public Game.PhysicsManagement.CollisionShape[] collisionShapes;

        public BoundingSphere[] splineNodes;
        public BoundingSphere[] aiObstacles;

        public EntityDef[] EntityDefs;


        public void Load(Microsoft.Xna.Framework.Content.ContentReader input)
        {

            aabb = input.ReadObject<BoundingBox>();
            aabs = input.ReadObject<BoundingSphere>();

            shadowCastersAabb = input.ReadObject<BoundingBox>();
            shadowReceiversAabb = input.ReadObject<BoundingBox>();

            int numMaterials = input.ReadInt32();
            materials = new Material[numMaterials];
            for (int i = 0; i < numMaterials; i++)
            {
                materials[i] = Globals.materialManager.ParseMaterial(input);
            }


            int numBuffers = input.ReadInt32();
            buffers = new GeometryBuffer[numBuffers];
            for (int i = 0; i < numBuffers; i++)
            {
                GeometryBuffer buffer = new GeometryBuffer();
                buffers[i] = buffer;
                buffer.VertexDeclaration = input.ReadObject<Microsoft.Xna.Framework.Graphics.VertexDeclaration>();
                buffer.VertexBuffer = input.ReadObject<Microsoft.Xna.Framework.Graphics.VertexBuffer>();
                buffer.IndexBuffer = input.ReadObject<Microsoft.Xna.Framework.Graphics.IndexBuffer>();
                // The stride is derived from the declaration's elements for stream 0 rather than
                // read from the file.
                buffer.VertexStride = Microsoft.Xna.Framework.Graphics.VertexDeclaration.GetVertexStrideSize(buffer.VertexDeclaration.GetVertexElements(), 0);
            }


            int numLayers = input.ReadInt32();
            int numSurfaces = 0;
            layers = new WorldLayer[numLayers];
            for (int iLayer = 0; iLayer < numLayers; iLayer++)
            {
                WorldLayer layer = new WorldLayer();
                layers[iLayer] = layer;
                // Both indices refer to arrays read earlier, so materials and buffers must come
                // before layers in the stream; an index outside them throws.
                layer.material = materials[input.ReadInt32()];
                layer.buffer = buffers[input.ReadInt32()];
                layer.aabb = input.ReadObject<BoundingBox>();
                layer.aabs = input.ReadObject<BoundingSphere>();

                int numLayerSurfaces = input.ReadInt32();
                layer.surfaces = new WorldSurface[numLayerSurfaces];
                for (int iSurface = 0; iSurface < numLayerSurfaces; iSurface++)
                {
                    WorldSurface surface = new WorldSurface();
                    // Ids keep counting across layers: with two layers of 2 and 3 surfaces, the
                    // ids are 0 and 1, then 2, 3 and 4.
                    surface.id = numSurfaces++;
                    surface.name = input.ReadString();
                    surface.FirstVertex = input.ReadInt32();
                    surface.VertexCount = input.ReadInt32();
                    surface.FirstIndex = input.ReadInt32();
                    surface.IndexCount = input.ReadInt32();
                    surface.aabb = input.ReadObject<BoundingBox>();
                    surface.aabs = input.ReadObject<BoundingSphere>();
                    surface.layer = layer;
                    layer.surfaces[iSurface] = surface;
                }
            }
            // Fills the flat array in the same layer-then-surface order the ids were handed out
            // in, so surfaces[s.id] is s. In the example above, surfaces[3] is the second surface
            // of layer 1.
            surfaces = new WorldSurface[numSurfaces];
            int iWorldLayer = 0;
            int iWorldSurface = 0;
            for (; iWorldLayer < numLayers; iWorldLayer++)
            {
                WorldLayer layer = layers[iWorldLayer];
                for (int iSurface = 0; iSurface < layer.surfaces.Length; iSurface++)
                {
                    surfaces[iWorldSurface++] = layer.surfaces[iSurface];
                }
            }

            int numCollisionMeshes = input.ReadInt32();

            collisionShapes = new PhysicsManagement.CollisionShape[numCollisionMeshes];

            for (int i = 0; i < numCollisionMeshes; i++)
            {
                Vector3[] vertexArray = input.ReadObject<Vector3[]>();
                int[] indexArray = input.ReadObject<int[]>();
                // The value is discarded but must still be read to keep the stream aligned with
                // the next mesh.
                input.ReadInt32();
                collisionShapes[i] = new PhysicsManagement.CollisionShape(float.MaxValue);
                collisionShapes[i].AddMesh(ref vertexArray, ref indexArray, Transform.Identity, 0f, 0.5f, 0.5f);
            }

            int numSplineNodes = input.ReadInt32();

            splineNodes = new BoundingSphere[numSplineNodes];
            for (int i = 0; i < numSplineNodes; i++)
            {
                // Spline nodes are stored as a raw Vector3 followed by a float, not as a
                // serialized BoundingSphere like the obstacles below, so the writer must emit each
                // section in its own format.
                splineNodes[i].Center = input.ReadVector3();
                splineNodes[i].Radius = input.ReadSingle();
            }

            int numAiObstacles = input.ReadInt32();
            aiObstacles = new BoundingSphere[numAiObstacles];

            for (int i = 0; i < numAiObstacles; i++)
            {
                aiObstacles[i] = input.ReadObject<BoundingSphere>();
            }

            int numEntityDefs = input.ReadInt32();
            EntityDefs = new EntityDef[numEntityDefs];

            for (int i = 0; i < numEntityDefs; i++)
            {
                EntityDefs[i].ClassName = input.ReadString();
                EntityDefs[i].Name = input.ReadString();
                // Entity placement is read as position then rotation; Properties holds whatever
                // named values the writer attached.
                EntityDefs[i].Transform = new Transform(input.ReadVector3(), input.ReadQuaternion());
                EntityDefs[i].Properties = input.ReadObject<Dictionary<string, object>>();
                
            }
        }
    }

}
