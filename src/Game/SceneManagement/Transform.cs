/*
 * Rigid-body pose made of a position and a unit rotation, with no scale. Points go through
 * rotation and then translation, while vectors go through rotation only. The inverse forms undo
 * this by subtracting the position and rotating by the conjugate. Poses combine with *, and
 * WorldMatrix and InvWorldMatrix turn a pose into matrices.
 */
using System;
using Microsoft.Xna.Framework;

namespace Game.SceneManagement
{
    [Serializable]
    public struct Transform
    {
        private Vector3 position;
        private Quaternion rotation;

        public Transform(Vector3 i_position)
        {
            position = i_position;
            rotation = Quaternion.Identity;
        }

        public Transform(Quaternion i_rotation)
        {
            position = Vector3.Zero;
            rotation = i_rotation;
        }

        public Transform(Vector3 i_position, Quaternion i_rotation)
        {
            position = i_position;
            rotation = i_rotation;
        }

        public Transform(ref Vector3 i_position, ref Quaternion i_rotation)
        {
            position = i_position;
            rotation = i_rotation;
        }

        /// <summary>
        /// Keeps only translation and orientation: the rotation is rebuilt from the matrix's
        /// Forward and Up through CreateWorld, which normalizes them and makes them perpendicular,
        /// so any scale or shear in the matrix is dropped.
        /// </summary>
        public Transform(Matrix i_matrix)
        {
            position = i_matrix.Translation;
            rotation = Quaternion.CreateFromRotationMatrix(Matrix.CreateWorld(Vector3.Zero, i_matrix.Forward, i_matrix.Up));
        }

        public Transform(Vector3 i_position, Vector3 i_forward, Vector3 i_up)
        {
            position = i_position;
            rotation = Quaternion.CreateFromRotationMatrix(Matrix.CreateWorld(Vector3.Zero, i_forward, i_up));
        }

        public Vector3 TransformPoint(Vector3 i_v)
        {
            return Vector3.Transform(i_v, rotation) + position;
        }

        public Vector3 TransformVector(Vector3 i_v)
        {
            return Vector3.Transform(i_v, rotation);
        }


        /// <summary>
        /// The conjugate equals the inverse only for a unit quaternion, so both inverse transforms
        /// assume rotation is normalized.
        /// </summary>
        public Vector3 TransformInvPoint(Vector3 i_v)
        {
            return Vector3.Transform(i_v - position, Quaternion.Conjugate(rotation));
        }

        public Vector3 TransformInvVector(Vector3 i_v)
        {
            return Vector3.Transform(i_v, Quaternion.Conjugate(rotation));
        }







        public static Transform operator *(Transform lhs, Transform rhs)
        {
            Transform result;
            Multiply(ref lhs, ref rhs, out result);
            return result;
        }

        /// <summary>
        /// Applies lhs first and then rhs, matching XNA's row-vector matrix order: the rotation is
        /// rhs·lhs, and the position is lhs.position rotated by rhs plus rhs.position. Example: lhs
        /// at (1,0,0) with no rotation, and rhs rotating 90° about Y and placed at (0,0,5), gives
        /// position (0,0,4).
        /// </summary>
        public static void Multiply(ref Transform lhs, ref Transform rhs, out Transform result)
        {
            Quaternion.Multiply(ref rhs.rotation, ref lhs.rotation, out result.rotation);
            Vector3.Transform(ref lhs.position, ref rhs.rotation, out result.position);
            Vector3.Add(ref rhs.position, ref result.position, out result.position);

        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Quaternion Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Matrix RotationMatrix
        {
            get { return Matrix.CreateFromQuaternion(rotation); }
        }

        public Matrix WorldMatrix
        {
            get { return Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(position); }
        }

        public Matrix InvWorldMatrix
        {
            // Reverses WorldMatrix: it first translates back by −position, then rotates by the
            // conjugate.
            get { return Matrix.CreateTranslation(-position) * Matrix.CreateFromQuaternion(Quaternion.Conjugate(rotation)); }
        }

        public Vector3 Forward { get { return Vector3.Transform(Vector3.Forward, rotation); } }
        public Vector3 Backward { get { return Vector3.Transform(Vector3.Backward, rotation); } }
        public Vector3 Right { get { return Vector3.Transform(Vector3.Right, rotation); } }
        public Vector3 Left { get { return Vector3.Transform(Vector3.Left, rotation); } }
        public Vector3 Up { get { return Vector3.Transform(Vector3.Up, rotation); } }
        public Vector3 Down { get { return Vector3.Transform(Vector3.Down, rotation); } }
        public static Transform Identity { get { return new Transform(Vector3.Zero, Quaternion.Identity); } }
    }
}
