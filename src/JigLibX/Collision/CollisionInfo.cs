/*
 * One set of contacts between two skins, as the solver reads it: the skins and primitive indices,
 * the contact normal (pointing toward Skin0), the contact points and the combined material
 * values. GetCollisionInfo orders the pair so that Skin0 is the skin with an owning body; when it
 * swaps the skins it also swaps the per-point offsets but keeps the given normal, which the caller
 * has already turned toward the owned skin.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    public class CollisionInfo
    {
        public CollDetectInfo SkinInfo;
        public Vector3 DirToBody0;
        public SmallCollPointInfo[] PointInfo;
        public int NumCollPts;
        public MaterialPairProperties MatPairProperties;

        public static unsafe CollisionInfo GetCollisionInfo(CollDetectInfo info, Vector3 dirToBody0,
            SmallCollPointInfo* pointInfos, int numPointInfos)
        {
            CollisionInfo result = new CollisionInfo();
            bool swap = info.Skin0.Owner == null;
            if (swap)
                info = new CollDetectInfo(info.Skin1, info.Skin0, info.IndexPrim1, info.IndexPrim0);
            result.SkinInfo = info;
            result.DirToBody0 = dirToBody0;
            result.NumCollPts = numPointInfos;
            result.PointInfo = new SmallCollPointInfo[numPointInfos];
            for (int i = 0; i < numPointInfos; i++)
            {
                SmallCollPointInfo p = pointInfos[i];
                result.PointInfo[i] = swap ? new SmallCollPointInfo(p.R1, p.R0, p.InitialPenetration) : p;
            }

            MaterialProperties m0 = info.Skin0.GetMaterialProperties(info.IndexPrim0);
            MaterialProperties m1 = info.Skin1.GetMaterialProperties(info.IndexPrim1);
            result.MatPairProperties = new MaterialPairProperties(
                m0.Elasticity * m1.Elasticity,
                m0.StaticRoughness * m1.StaticRoughness,
                m0.DynamicRoughness * m1.DynamicRoughness);
            return result;
        }
    }
}
