/*
 * Identifies the collision primitive shapes 0 to 7; NumTypes equals the number of shapes.
 */
namespace JigLibX.Geometry
{
    public enum PrimitiveType
    {
        AABox = 0,
        Box = 1,
        Capsule = 2,
        Heightmap = 3,
        Plane = 4,
        Sphere = 5,
        TriangleMesh = 6,
        Cylinder = 7,
        NumTypes = 8
    }
}
