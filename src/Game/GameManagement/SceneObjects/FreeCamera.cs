/*
 * A camera object that stores a movement speed, a turn rate and an angle vector, which callers
 * read and set through its properties. Update only forwards to the base camera, so nothing in this
 * class reads these values to move the camera.
 */
using Game.SceneManagement;
using Game.SceneManagement.Objects;

using Microsoft.Xna.Framework;

namespace Game.GameManagement.SceneObjects
{
    public class FreeCamera : CameraObject
    {
        #region Variables
        Vector3 angle;
        float   speed;
        float   turnSpeed;
        #endregion
        #region Properties
        public float TurnSpeed
        {
            get
            {
                return turnSpeed;
            }
            set
            {
                turnSpeed = value;
            }
        }
        public float Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }
        public Vector3 Angle
        {
            get
            {
                return angle;
            }
            set
            {
                angle = value;
            }
        }
        #endregion
        #region Constructors
        public FreeCamera(SceneContext i_scene)
            : base(i_scene)
        {
            // The defaults are 10 for speed and 0.005 for turn speed. The position is left to
            // whatever the base camera starts with.
            this.speed = 10.0f;
            this.turnSpeed = 0.005f;
        }
        public FreeCamera(SceneContext i_scene, Vector3 i_position, float i_speed, float i_turnSpeed)
            : base(i_scene)
        {
            this.speed = i_speed;
            this.turnSpeed = i_turnSpeed;
            // The camera starts at the given position with no rotation, because
            // Quaternion.Identity is used.
            SetTransform(new Transform(i_position, Quaternion.Identity));
        }
        #endregion

        public override void Update(float i_elapsedTime)
        {
            base.Update(i_elapsedTime);
        }
    }
}
