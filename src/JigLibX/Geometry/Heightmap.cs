/*
 * Terrain given as a grid of heights: sample (i, j) of the array sits at x = x0 + i*dx,
 * z = z0 + j*dz, and heights between samples are interpolated bilinearly. Queries report how far
 * a point is above the terrain (negative below it). The terrain is static: it is used only by
 * skins without an owner, so its world copy is itself.
 */
using Microsoft.Xna.Framework;
using JigLibX.Math;
using JigLibX.Utils;

namespace JigLibX.Geometry
{
    public class Heightmap : Primitive
    {
        private Array2D heights;
        private float x0, z0, dx, dz;
        private float minHeight, maxHeight;

        public Heightmap(Array2D heights, float x0, float z0, float dx, float dz)
            : base(PrimitiveType.Heightmap)
        {
            this.heights = heights;
            this.x0 = x0;
            this.z0 = z0;
            this.dx = dx;
            this.dz = dz;
            minHeight = float.MaxValue;
            maxHeight = float.MinValue;
            for (int i = 0; i < heights.Nx; i++)
            {
                for (int j = 0; j < heights.Nz; j++)
                {
                    minHeight = System.Math.Min(minHeight, heights.GetAt(i, j));
                    maxHeight = System.Math.Max(maxHeight, heights.GetAt(i, j));
                }
            }
        }

        /// <summary>
        /// Height of point above the terrain below it (negative when under the surface).
        /// </summary>
        public float GetHeight(Vector3 point)
        {
            float h; Vector3 n;
            GetHeightAndNormal(out h, out n, point);
            return h;
        }

        public void GetHeightAndNormal(out float height, out Vector3 normal, Vector3 point)
        {
            float fx = MathHelper.Clamp((point.X - x0) / dx, 0, heights.Nx - 1);
            float fz = MathHelper.Clamp((point.Z - z0) / dz, 0, heights.Nz - 1);
            int i = System.Math.Min((int)fx, System.Math.Max(heights.Nx - 2, 0));
            int j = System.Math.Min((int)fz, System.Math.Max(heights.Nz - 2, 0));
            int i1 = System.Math.Min(i + 1, heights.Nx - 1), j1 = System.Math.Min(j + 1, heights.Nz - 1);
            float u = fx - i, v = fz - j;
            float h00 = heights.GetAt(i, j), h10 = heights.GetAt(i1, j);
            float h01 = heights.GetAt(i, j1), h11 = heights.GetAt(i1, j1);
            float ground = (h00 * (1 - u) + h10 * u) * (1 - v) + (h01 * (1 - u) + h11 * u) * v;
            float slopeX = ((h10 - h00) * (1 - v) + (h11 - h01) * v) / dx;
            float slopeZ = ((h01 - h00) * (1 - u) + (h11 - h10) * u) / dz;
            normal = new Vector3(-slopeX, 1, -slopeZ);
            JiggleMath.NormalizeSafe(ref normal);
            height = point.Y - ground;
        }

        internal override Primitive Clone()
        {
            return this;
        }

        internal override void SetWorld(Primitive local, ref Transform t)
        {
        }

        internal override void GetBoundingBox(out BoundingBox box)
        {
            box = new BoundingBox(new Vector3(x0, minHeight, z0),
                new Vector3(x0 + dx * (heights.Nx - 1), maxHeight, z0 + dz * (heights.Nz - 1)));
        }

        internal override float GetVolume()
        {
            return 0;
        }

        internal override void GetMassProperties(float mass, out Vector3 centreOfMass, out Matrix inertia)
        {
            centreOfMass = Vector3.Zero;
            inertia = RotatedInertia(0, 0, 0, Matrix.Identity);
        }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            // Steps along the segment at half a cell, then bisects the step where it goes under.
            frac = 0; pos = Vector3.Zero; normal = Vector3.Up;
            float h0 = GetHeight(seg.Origin);
            if (h0 < 0) return false;
            float horiz = new Vector2(seg.Delta.X, seg.Delta.Z).Length();
            int steps = System.Math.Max(1, (int)(2 * horiz / System.Math.Min(dx, dz)) + 1);
            float prevT = 0;
            for (int s = 1; s <= steps; s++)
            {
                float t = (float)s / steps;
                if (GetHeight(seg.GetPoint(t)) < 0)
                {
                    float lo = prevT, hi = t;
                    for (int k = 0; k < 16; k++)
                    {
                        float mid = 0.5f * (lo + hi);
                        if (GetHeight(seg.GetPoint(mid)) < 0) hi = mid; else lo = mid;
                    }
                    frac = hi;
                    pos = seg.GetPoint(hi);
                    float h;
                    GetHeightAndNormal(out h, out normal, pos);
                    return true;
                }
                prevT = t;
            }
            return false;
        }
    }
}
