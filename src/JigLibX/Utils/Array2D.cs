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

        public int Nx { get { return nx; } }
        public int Nz { get { return nz; } }

        public void SetAt(int x, int z, float value)
        {
            data[x + z * nx] = value;
        }

        public float GetAt(int x, int z)
        {
            return data[x + z * nx];
        }
    }
}
