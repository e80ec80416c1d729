/*
 * Holds a collision surface's vertices, indices, elasticity and static and dynamic roughness as
 * public fields set by callers.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Game.PhysicsManagement
{
    public class CollisionMesh
    {
        public float elasticity;
        public float staticRoughness;
        public float dynamicRoughness;
        public List<Vector3> vertices;
        public List<int> indices;

        public CollisionMesh()
        {

        }
    }
}
