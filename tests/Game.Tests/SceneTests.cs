/*
 * Builds scene objects, AI contexts, collision shapes, octrees, materials and cameras directly,
 * without a running game, and checks one behaviour per test by reading their fields back. The
 * octree tests share the two-triangle floor from Floor. The material test feeds ParseMaterial a
 * binary stream written by Materials. The AI checks call Synchronize on the context before they
 * compare its lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Game.AiManagement;
using Game.PhysicsManagement;
using Game.SceneManagement;
using Game.SceneManagement.Objects;
using Solletix.AI.Steering;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Scene objects, their AI obstacles and collision shapes, the octree, materials, cameras and
    /// the math helpers, on scenes built without a running game.
    /// </summary>
    public class SceneTests
    {
        /// <summary>
        /// A pure translation of 10 along Z. Model spheres sit at Z 0, so every obstacle centre
        /// placed by this transform should land at Z 10.
        /// </summary>
        static readonly Transform Moved = new Transform(new Vector3(0, 0, 10));

        // AiObstacle

        [Fact]
        public void AShapeChangedAfterSynchronizeReplacesTheSteeringObstacle()
        {
            AiContext context = new AiContext();
            AiObstacle obstacle = new AiObstacle(context);
            obstacle.SetSphereShape(Vector3.Zero, 1);
            // The first Synchronize takes the first sphere in, so the shape set next changes an
            // obstacle that is already registered.
            context.Synchronize();
            obstacle.SetSphereShape(Vector3.Right, 2);
            context.Synchronize();

            // Each list must still hold exactly one entry: the reshaped obstacle and its current
            // steering obstacle, with none left over from the first sphere.
            Assert.Equal(new[] { obstacle }, context.obstacles);
            Assert.Equal(new[] { obstacle.obstacle }, context.internal_obstacles);
        }

        // DynamicObject, RigidObject, PhysicsControllerObject

        [Fact]
        public void EveryObstacleSphereOfAModelFollowsItsObject()
        {
            SceneContext scene = new SceneContext(null, false, true, false, false, false);
            Model model = new Model { aiObstacleSpheres = new[] { new BoundingSphere(Vector3.Zero, 1), new BoundingSphere(Vector3.Right, 1) } };

            new DynamicObject(scene, Moved, model).Update(0.1f);
            new RigidObject(scene, Moved, model, 1).Update(0.1f);
            new PhysicsControllerObject(scene, Moved, model, 1, null).Update(0.1f);
            scene.aiContext.Synchronize();

            // Three objects with two model spheres each give 3 × 2 = 6 steering obstacles.
            Assert.Equal(6, scene.aiContext.internal_obstacles.Count);
            Assert.All(scene.aiContext.internal_obstacles, o => Assert.Equal(10, ((SphericalObstacle)o).Center.Z));
        }

        [Fact]
        public void PhysicsControllerObjectPlacesItsCollisionBoxByTheMeshMatrix()
        {
            SceneContext scene = new SceneContext(null, true, false, false, false, false);
            // The mesh matrix moves the box 5 along Z while the object stays at the identity
            // transform, so a centre of mass at Z 5 can only come from the mesh matrix.
            Model.CollisionMesh box = new Model.CollisionMesh { represent_box = true, boundingBox = new BoundingBox(-Vector3.One, Vector3.One), matrix = Matrix.CreateTranslation(0, 0, 5) };
            Model model = new Model { collisionMeshes = new[] { box } };

            PhysicsControllerObject obj = new PhysicsControllerObject(scene, Transform.Identity, model, 1, null);

            Assert.Equal(5, obj.Body.CollisionShape.centerOfMass.Z, 3);
        }

        // CollisionShape

        [Fact]
        public void ASphereKeepsItsRadiusUnderAnUnscaledTransform()
        {
            CollisionShape shape = new CollisionShape(1);
            shape.AddSphere(3, Matrix.Identity, 0, 1, 1);

            // Primitive 0 in its world form should still have radius 3, because the identity
            // transform carries no scale.
            Assert.Equal(3, ((JigLibX.Geometry.Sphere)shape.Handle.GetPrimitiveNewWorld(0)).Radius);
        }

        // Octree

        static Octree Floor()
        {
            // The four corners of a 2 by 2 square in the y = 0 plane, split into the triangles
            // 0-1-2 and 1-3-2.
            Vector3[] vertices = { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1) };
            return new Octree.OctreeBuilder(8, 2, true, 0.001f, 0.1f).Build(vertices, new[] { 0, 1, 2, 1, 3, 2 });
        }

        [Fact]
        public void ARayQueryUnderAWorldMatrixMeasuresTheDistanceInTheWorld()
        {
            OctreeIntersection hit;
            // Locally the floor spans x from -1 to 1, so a ray at x = 10 would miss it. Translated
            // by 10, the floor lies under the ray, so a hit shows the world matrix is applied.
            Assert.True(Floor().GetIntersectingPolygon(new Ray(new Vector3(10, 5, 0), Vector3.Down), Matrix.CreateTranslation(10, 0, 0), out hit));

            // The ray meets the floor at (10, 0, 0), 5 below its start, so the squared distance is
            // 5 × 5 = 25.
            Assert.Equal(25, hit.DistanceSquared, 3);
        }

        [Fact]
        public void CullingUnderAWorldMatrixLeavesTheCameraFrustumAsItWas()
        {
            Matrix viewProjection = Matrix.CreateLookAt(new Vector3(0, 5, 5), Vector3.Zero, Vector3.Up) * Matrix.CreatePerspectiveFieldOfView(1, 1, 0.1f, 100);
            BoundingFrustum frustum = new BoundingFrustum(viewProjection);
            Matrix world = Matrix.CreateTranslation(3, 0, 0);
            List<VisibleOctreeNode> visible = new List<VisibleOctreeNode>();

            // Culling under a translated world matrix must leave the caller's frustum unchanged,
            // so the same frustum can be reused for later objects.
            Floor().FrustumCull(frustum, Vector3.Zero, ref world, ref visible);

            Assert.Equal(viewProjection, frustum.Matrix);
        }

        // MaterialManager

        static ContentReader Materials(params string[] names)
        {
            // Each material is its name followed by eight false booleans, all in BinaryWriter's
            // format.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (string name in names)
            {
                writer.Write(name);
                for (int i = 0; i < 8; i++)
                    writer.Write(false);   // five flags, then no diffuse, specular or occlusion map
            }
            stream.Position = 0;
            // ContentReader has no public constructor, so the first non-public one is invoked with
            // the stream and an asset name, and the other arguments are left null.
            return (ContentReader)typeof(ContentReader).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0]
                .Invoke(new object[] { null, stream, "materials", null });
        }

        [Fact]
        public void AWaterMaterialIsNotMergedIntoAnEarlierPlainOne()
        {
            MaterialManager manager = new MaterialManager();
            // Both materials carry identical all-false flags, so the name is their only
            // difference.
            ContentReader input = Materials("rock", "river_water");

            // Two parses from one reader read the materials in order. The second must come back as
            // water and not be taken as the earlier plain one.
            Assert.False(manager.ParseMaterial(input).water);
            Assert.True(manager.ParseMaterial(input).water);
        }

        // CameraObject

        [Fact]
        public void SwitchingTheCameraModeRebuildsTheProjection()
        {
            CameraObject camera = new CameraObject(new SceneContext(null, false, false, false, false, false));
            camera.SetOrthogonal(-1, 1, -1, 1, 1, 100);
            Matrix orthographic = camera.Projection;
            camera.SetPerspective(45, 1, 1, 100);
            Assert.NotEqual(orthographic, camera.Projection);

            // Only the mode flag changes here, so the projection must be rebuilt from the
            // orthographic parameters given earlier.
            camera.IsPerspective = false;

            Assert.Equal(orthographic, camera.Projection);
        }

        // MathUtils

        [Fact]
        public void NearlyZeroAcceptsRoundingResidue()
        {
            // Values of 1e-7 on either side of zero count as zero, while 0.01 does not.
            Assert.True(1e-7f.NearlyZero());
            Assert.True((-1e-7f).NearlyZero());
            Assert.False(0.01f.NearlyZero());
        }
    }
}
