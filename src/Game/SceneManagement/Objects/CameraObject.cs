/*
 * Scene camera that holds perspective or orthographic projection settings and publishes matrices
 * to a render-data block on each Synchronize. Setters and the Set methods only mark the projection
 * dirty, and the matrix is rebuilt lazily, either when Projection is read or at the start of
 * Synchronize. Synchronize derives the view from the inverse of the scene transform, multiplies
 * view by projection and pushes the result into the frustum. GetFrustumWorld reads the world
 * matrix copied into render data, so it reflects the last Synchronize.
 */
using System;

using Microsoft.Xna.Framework;

using Game.VideoManagement;


//
// CameraObject.

namespace Game.SceneManagement.Objects
{
    public class CameraObject : SceneObject
    {
        //
        // Structure

        private float fieldOfView;
        private float aspectRatio;
        private float nearPlaneDistance;
        private float farPlaneDistance;
        /// <summary>
        /// Dirty flag, set by every setter that affects the projection and cleared only in
        /// UpdateProjectionMatrix.
        /// </summary>
        private bool updateProjection;
        private bool isPerspective;
        private Matrix projection;
        /// <summary>
        /// Orthographic bounds, used only when isPerspective is false; the near and far distances
        /// are shared with perspective mode.
        /// </summary>
        private float minX, maxX, minY, maxY;


        //
        // FieldOfView

        public float FieldOfView
        {
            get
            {
                return fieldOfView;
            }
            set
            {
                fieldOfView = value;
                updateProjection = true;
            }
        }


        //
        // AspectRatio

        public float AspectRatio
        {
            get
            {
                return aspectRatio;
            }
            set
            {
                aspectRatio = value;
                updateProjection = true;
            }
        }


        // NearPlaneDistance

        public float NearPlaneDistance
        {
            get
            {
                return nearPlaneDistance;
            }
            set
            {
                nearPlaneDistance = value;
                updateProjection = true;
            }
        }


        //
        //FarPlaneDistance

        public float FarPlaneDistance
        {
            get
            {
                return farPlaneDistance;
            }
            set
            {
                farPlaneDistance = value;
                updateProjection = true;
            }
        }

        public bool IsPerspective
        {
            get
            {
                return isPerspective;
            }

            set
            {
                isPerspective = value;
                updateProjection = true;
            }
        }

        public Matrix Projection
        {
            get
            {
                // Reading the projection recomputes it first when it is dirty, so this getter can
                // change internal state.
                if (updateProjection)
                {
                    UpdateProjectionMatrix();
                }
                return projection;
            }
        }

        //
        // renderData

        public CameraRenderData renderData;


        //
        // isActive

        protected bool isActive;


        //
        // constructors.

        public CameraObject(SceneContext i_scene)
            : base(i_scene)
        {
            // Well they are not copied, they are just updated/referenced in synchronize
            renderData.frustum = new BoundingFrustum(Matrix.Identity);

            // Reset leaves updateProjection set, so the first Projection read or Synchronize
            // builds a matrix from whatever settings exist at that point.
            Reset();
        }


        //
        // Deactivate

        public void Deactivate()
        {
            isActive = false;
        }


        //
        // Activate

        public void Activate()
        {
            isActive = true;
        }


        //
        // Synchronize

        public override void Synchronize()
        {
            if (updateProjection)
                UpdateProjectionMatrix();

            // The view matrix is the inverse of the camera's world matrix, and view-projection is
            // view times projection in XNA's row-vector order.
            renderData.worldMatrix = transform.WorldMatrix;
            renderData.viewMatrix = transform.InvWorldMatrix;
            renderData.projectionMatrix = projection;
            renderData.viewProjectionMatrix = renderData.viewMatrix * renderData.projectionMatrix;
            renderData.nearPlaneDistance = nearPlaneDistance;
            renderData.farPlaneDistance = farPlaneDistance;
            // The frustum object is updated in place rather than replaced.
            renderData.frustum.Matrix = renderData.viewProjectionMatrix;
            renderData.fieldOfView = fieldOfView;
        }


        //
        // Reset

        public void Reset()
        {
            // The projection stays identity only until the next rebuild, which the dirty flag
            // below forces.
            transform = Transform.Identity;
            projection = Matrix.Identity;

            updateProjection = true;
        }


        //
        // SetPerspective

        public void SetPerspective(
            float i_aperture,
            float i_aspect,
            float i_near,
            float i_far
            )
        {
            // Fields are written directly, bypassing the property setters; for example, 45 with
            // aspect 16/9 builds the projection from ToRadians(45), about 0.785.
            fieldOfView = i_aperture;
            aspectRatio = i_aspect;
            nearPlaneDistance = i_near;
            farPlaneDistance = i_far;
            isPerspective = true;
            updateProjection = true;
        }


        //
        // SetOrthogonal

        public void SetOrthogonal(
            float i_minX,
            float i_maxX,
            float i_minY,
            float i_maxY,
            float i_minZ,
            float i_maxZ
            )
        {
            minX = i_minX;
            maxX = i_maxX;
            minY = i_minY;
            maxY = i_maxY;
            // The z range reuses the near and far plane fields.
            nearPlaneDistance = i_minZ;
            farPlaneDistance = i_maxZ;
            updateProjection = true;
            isPerspective = false;
        }


        //
        // UpdateProjectionMatrix

        private void UpdateProjectionMatrix()
        {
            if (isPerspective)
            {
                // fieldOfView is held in degrees and converted to radians for XNA here.
                projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fieldOfView), aspectRatio, nearPlaneDistance, farPlaneDistance);
            }
            else
            {
                projection = Matrix.CreateOrthographicOffCenter(minX, maxX, minY, maxY, nearPlaneDistance, farPlaneDistance);
            }

            updateProjection = false;
        }


        //
        // SetTransform

        public void SetTransform(Transform i_transform)
        {
            transform = i_transform;
        }


        //
        // SetLookAt

        public void SetLookAt(
            Vector3 i_position,
            Vector3 i_target,
            Vector3 i_up
            )
        {
            // The target must differ from the position, otherwise the direction has zero length
            // and cannot be normalized.
            transform = new Transform(i_position, Vector3.Normalize(i_target - i_position), i_up);
        }


        //
        // GetFrustumWorld

        public void GetFrustumWorld(float znear, float zfar, ref Vector3[] frustumWorld)
        {
            // Uses the field of view and aspect ratio whatever the projection mode. a is the
            // half-height per unit of distance: 90 degrees gives a = 1, so znear 1 with aspect 2
            // gives nh 1 and nw 2.
            float a = (float)Math.Tan(MathHelper.ToRadians(fieldOfView / 2.0f));

            float nh = a * znear;
            float nw = nh * aspectRatio;

            float fh = a * zfar;
            float fw = fh * aspectRatio;

            Vector3 loc = renderData.worldMatrix.Translation;
            Vector3 right = renderData.worldMatrix.Right;
            Vector3 up = renderData.worldMatrix.Up;
            // backward is the reverse of the world matrix's Forward, so subtracting it moves points
            // ahead of the camera.
            Vector3 backward = -renderData.worldMatrix.Forward;

            // Near-plane corners are 0 top-right, 1 top-left, 2 bottom-left and 3 bottom-right;
            // the caller's array needs at least eight slots.
            frustumWorld[2] = loc - nw * right - nh * up - znear * backward;
            frustumWorld[3] = loc + nw * right - nh * up - znear * backward;
            frustumWorld[0] = loc + nw * right + nh * up - znear * backward;
            frustumWorld[1] = loc - nw * right + nh * up - znear * backward;

            // Far-plane corners run in a different order: 4 top-left, 5 top-right, 6 bottom-right,
            // 7 bottom-left.
            frustumWorld[7] = loc - fw * right - fh * up - zfar * backward;
            frustumWorld[6] = loc + fw * right - fh * up - zfar * backward;
            frustumWorld[5] = loc + fw * right + fh * up - zfar * backward;
            frustumWorld[4] = loc - fw * right + fh * up - zfar * backward;
        }
    }
}
