/*
 * Stores the three vertex indices of one triangle as plain public fields.
 */
namespace JigLibX.Geometry
{
    /// <summary>
    /// container class for a tri vertex indices to offer getters and setters.
    /// </summary>
    public struct TriangleVertexIndices
    {
        public int I0, I1, I2;

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="i0">index 0</param>
        /// <param name="i1">index 1</param>
        /// <param name="i2">index 2</param>
        public TriangleVertexIndices(int i0, int i1, int i2)
        {
            I0 = i0;
            I1 = i1;
            I2 = i2;
        }

        /// <summary>
        /// Because this is a struct, calling Set on a copy changes only that copy, not the stored
        /// value.
        /// </summary>
        public void Set(int i0, int i1, int i2)
        {
            I0 = i0;
            I1 = i1;
            I2 = i2;
        }
    }
}
