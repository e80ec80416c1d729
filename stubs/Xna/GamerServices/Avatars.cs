// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GamerServices avatars: plain data. The renderer draws nothing;
// an animation lasts 3 s, advances in time and poses 71 bones at identity.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        private static readonly Random random = new Random();
        private readonly byte[] description;

        private AvatarDescription(byte[] description)
        {
            this.description = description;
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] bytes = new byte[1021];
            lock (random)
            {
                random.NextBytes(bytes);
            }
            return new AvatarDescription(bytes);
        }

        public byte[] Description
        {
            get { return description; }
        }

        public bool IsValid
        {
            // Fixed at true here; XNA reports whether the description data forms a valid avatar.
            get { return true; }
        }

        public float Height
        {
            // Fixed here; XNA reads each avatar's height from its description.
            get { return 1.8f; }
        }
    }

    public struct AvatarExpression
    {
    }

    public enum AvatarAnimationPreset
    {
        Stand0 = 0,
        Celebrate = 8,
        Clap = 9,
        Wave = 27
    }

    public class AvatarAnimation
    {
        private const int BoneCount = 71;
        private static readonly ReadOnlyCollection<Matrix> boneTransforms = IdentityBones();
        private readonly AvatarAnimationPreset preset;
        private TimeSpan currentPosition;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            // Nothing reads the preset, so all presets animate alike; in XNA each preset has its
            // own animation.
            preset = animationPreset;
        }

        private static ReadOnlyCollection<Matrix> IdentityBones()
        {
            Matrix[] bones = new Matrix[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                bones[i] = Matrix.Identity;
            }
            return new ReadOnlyCollection<Matrix>(bones);
        }

        public TimeSpan Length
        {
            get { return TimeSpan.FromSeconds(3); }
        }

        // Kept within 0..Length.
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = Clamp(value); }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        // Advances the position; when looping it wraps around Length, otherwise it stops at the end.
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (loop && Length > TimeSpan.Zero)
            {
                long ticks = position.Ticks % Length.Ticks;
                position = TimeSpan.FromTicks(ticks < 0 ? ticks + Length.Ticks : ticks);
            }
            currentPosition = Clamp(position);
        }

        private TimeSpan Clamp(TimeSpan value)
        {
            if (value < TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }
            return value > Length ? Length : value;
        }
    }

    public class AvatarRenderer : IDisposable
    {
        private bool isDisposed;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public bool IsLoaded
        {
            // Always true here; in XNA it stays false until the avatar's assets have loaded.
            get { return true; }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 LightDirection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
