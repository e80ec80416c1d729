/*
 * Per-avatar draw entry: world matrix, bounding sphere and a list of bone transforms.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Game.SceneManagement.Objects
{
    public struct AvatarRenderData
    {
        public Matrix worldMatrix;
        public BoundingSphere boundingSphere;

        public List<Matrix> BoneTransforms;
    }
}
