/*
 * The collision geometry of one body, or of static scenery when it has no owner: a list of
 * primitives, each with its material. Primitives are given in the owner's frame, whose origin is
 * the body's centre of mass; the skin keeps a world copy of each as it was at the start of the
 * step (old) and as it is now (new), along with a world bounding box around the new copies.
 * Skins without an owner never move, so their world copies are the primitives as given.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    public class CollisionSkin
    {
        private static int nextId;

        private int id;
        private Body owner;
        private List<Primitive> primitivesLocal = new List<Primitive>();
        private List<Primitive> primitivesOldWorld = new List<Primitive>();
        private List<Primitive> primitivesNewWorld = new List<Primitive>();
        private List<MaterialProperties> materials = new List<MaterialProperties>();
        private List<CollisionInfo> collisions = new List<CollisionInfo>();
        private List<CollisionSkin> nonCollidables = new List<CollisionSkin>();
        internal BoundingBox WorldBoundingBox;

        /// <summary>
        /// Called for each other skin this one touches, once per step; returning false drops the
        /// contacts.
        /// </summary>
        public event CollisionCallbackFn callbackFn;

        public CollisionSkin()
        {
            id = nextId++;
        }

        public int ID { get { return id; } }

        public Body Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Contacts recorded for this skin during the current step.
        /// </summary>
        public List<CollisionInfo> Collisions { get { return collisions; } }

        /// <summary>
        /// Skins this one never collides with.
        /// </summary>
        public List<CollisionSkin> NonCollidables { get { return nonCollidables; } }

        public bool OnCollisionEvent(CollisionSkin skin0, CollisionSkin skin1)
        {
            if (callbackFn == null)
                return true;
            // A skin pair can report several contact sets in one step (one per primitive pair);
            // the first was recorded in Collisions, so the others are not reported again.
            for (int i = 0; i < collisions.Count; i++)
            {
                if (collisions[i].SkinInfo.Skin0 == skin1 || collisions[i].SkinInfo.Skin1 == skin1)
                    return true;
            }
            return callbackFn(skin0, skin1);
        }

        public int AddPrimitive(Primitive prim, MaterialProperties matProps)
        {
            primitivesLocal.Add(prim);
            primitivesOldWorld.Add(prim.Clone());
            primitivesNewWorld.Add(prim.Clone());
            materials.Add(matProps);
            UpdateWorld();
            return primitivesLocal.Count - 1;
        }

        internal int NumPrimitives { get { return primitivesLocal.Count; } }

        public Primitive GetPrimitiveOldWorld(int prim)
        {
            return primitivesOldWorld[prim];
        }

        public Primitive GetPrimitiveNewWorld(int prim)
        {
            return primitivesNewWorld[prim];
        }

        internal MaterialProperties GetMaterialProperties(int prim)
        {
            return materials[prim];
        }

        /// <summary>
        /// Mass, centre of mass and inertia of the skin's primitives taken as solids. With a
        /// total mass, it is shared out by volume; with a density, each primitive weighs its
        /// volume times the density. inertiaTensor is about the skin origin, inertiaTensorCoM
        /// about the centre of mass.
        /// </summary>
        public void GetMassProperties(PrimitiveProperties primitiveProperties, out float mass,
            out Vector3 centerOfMass, out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            int n = primitivesLocal.Count;
            float totalVolume = 0;
            for (int i = 0; i < n; i++)
                totalVolume += primitivesLocal[i].GetVolume();

            float[] masses = new float[n];
            Vector3[] centres = new Vector3[n];
            Matrix[] inertias = new Matrix[n];
            mass = 0;
            centerOfMass = Vector3.Zero;
            for (int i = 0; i < n; i++)
            {
                float volume = primitivesLocal[i].GetVolume();
                if (primitiveProperties.MassType == PrimitiveProperties.MassTypeEnum.Density)
                    masses[i] = primitiveProperties.MassOrDensity * volume;
                else
                    masses[i] = totalVolume > 0 ? primitiveProperties.MassOrDensity * volume / totalVolume
                                                : primitiveProperties.MassOrDensity / n;
                primitivesLocal[i].GetMassProperties(masses[i], out centres[i], out inertias[i]);
                mass += masses[i];
                centerOfMass += masses[i] * centres[i];
            }
            if (mass > 0)
                centerOfMass /= mass;

            inertiaTensor = new Matrix();
            inertiaTensorCoM = new Matrix();
            for (int i = 0; i < n; i++)
            {
                AddInertia(ref inertiaTensor, ref inertias[i], masses[i], centres[i]);
                AddInertia(ref inertiaTensorCoM, ref inertias[i], masses[i], centres[i] - centerOfMass);
            }
            inertiaTensor.M44 = 1;
            inertiaTensorCoM.M44 = 1;
        }

        /// <summary>
        /// Adds a primitive's inertia about its own centre, moved to a point at offset d from that
        /// centre (parallel axis theorem).
        /// </summary>
        private static void AddInertia(ref Matrix sum, ref Matrix inertia, float m, Vector3 d)
        {
            sum.M11 += inertia.M11 + m * (d.Y * d.Y + d.Z * d.Z);
            sum.M22 += inertia.M22 + m * (d.X * d.X + d.Z * d.Z);
            sum.M33 += inertia.M33 + m * (d.X * d.X + d.Y * d.Y);
            sum.M12 += inertia.M12 - m * d.X * d.Y;
            sum.M21 += inertia.M21 - m * d.X * d.Y;
            sum.M13 += inertia.M13 - m * d.X * d.Z;
            sum.M31 += inertia.M31 - m * d.X * d.Z;
            sum.M23 += inertia.M23 - m * d.Y * d.Z;
            sum.M32 += inertia.M32 - m * d.Y * d.Z;
        }

        /// <summary>
        /// Moves every primitive by the transform, in the skin's own frame.
        /// </summary>
        public void ApplyLocalTransform(Transform transform)
        {
            for (int i = 0; i < primitivesLocal.Count; i++)
            {
                Primitive prim = primitivesLocal[i];
                prim.SetWorld(prim.Clone(), ref transform);
            }
            UpdateWorld();
        }

        /// <summary>
        /// Places both world copies at the owner's current transform (or as given, without owner).
        /// </summary>
        internal void UpdateWorld()
        {
            Transform t = owner != null ? owner.Transform : Transform.Identity;
            SetTransform(ref t, ref t);
        }

        internal void SetTransform(ref Transform oldTransform, ref Transform newTransform)
        {
            for (int i = 0; i < primitivesLocal.Count; i++)
            {
                primitivesOldWorld[i].SetWorld(primitivesLocal[i], ref oldTransform);
                primitivesNewWorld[i].SetWorld(primitivesLocal[i], ref newTransform);
            }
            for (int i = 0; i < primitivesNewWorld.Count; i++)
            {
                BoundingBox box;
                primitivesNewWorld[i].GetBoundingBox(out box);
                WorldBoundingBox = i == 0 ? box : new BoundingBox(Vector3.Min(WorldBoundingBox.Min, box.Min),
                    Vector3.Max(WorldBoundingBox.Max, box.Max));
            }
        }

        /// <summary>
        /// The skin's outline in its own frame, as pairs of line end points.
        /// </summary>
        public VertexPositionColor[] GetLocalSkinWireframe()
        {
            List<Vector3> lines = new List<Vector3>();
            for (int i = 0; i < primitivesLocal.Count; i++)
                primitivesLocal[i].GetWireframe(lines);
            VertexPositionColor[] result = new VertexPositionColor[lines.Count];
            for (int i = 0; i < lines.Count; i++)
                result[i] = new VertexPositionColor(lines[i], Color.White);
            return result;
        }
    }
}
