/*
 * Describes how a primitive's mass is given: MassOrDensity is read as a total mass or as a density
 * depending on MassType, and is spread through a solid or over a shell.
 */
namespace JigLibX.Geometry {
    public struct PrimitiveProperties
    {

        public enum MassDistributionEnum
        {
            Solid = 0,
            Shell
        };

        public enum MassTypeEnum
        {
            Mass = 0,
            Density
        };

        public MassTypeEnum MassType;
        public MassDistributionEnum MassDistribution;
        public float MassOrDensity;

        public PrimitiveProperties(MassDistributionEnum massDistribution, 
            MassTypeEnum massType, float massOrDensity)
        {
            this.MassDistribution = massDistribution;
            this.MassOrDensity = massOrDensity;
            this.MassType = massType;
        }
    }
}
