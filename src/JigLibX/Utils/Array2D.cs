/*
 * A fixed-size grid of floats, stored row by row, used for heightmap samples.
 */
namespace JigLibX.Utils
{
    public class Array2D
    {
        private float[] data;
        private int nx, nz;

        public Array2D(int nx, int nz)
        {
            this.nx = nx;
            this.nz = nz;
            data = new float[nx * nz];
        }

        internal int Nx { get { return nx; } }
        internal int Nz { get { return nz; } }

        public void SetAt(int x, int z, float value)
        {
            data[x + z * nx] = value;
        }

        internal float GetAt(int x, int z)
        {
            return data[x + z * nx];
        }
    }
}
