/*
 * A steerable vehicle whose motion is owned by its host: the host writes Position, Forward, Side,
 * Up and a signed Speed every frame and calls MeasurePathCurvature, which derives the signed
 * Curvature (positive when turning toward Side) and a smoothed Acceleration from the previous
 * frame. The steering behaviours only compute forces: seeking back onto a Pathway (zero while the
 * predicted position is inside the path and moving the right way), avoiding obstacles and other
 * vehicles, and holding a target speed. AdjustRawSteeringForce narrows the force toward Forward at
 * low speed and limits it to MaxForce; the host reads the result from TotalForce.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Solletix.AI.Steering
{
    /// <summary>
    /// A vehicle with a local space, limits and the steering behaviours that act on it.
    /// </summary>
    public class SimpleVehicle : IVehicle
    {
        // state of the previous MeasurePathCurvature call
        private Vector3 lastPosition;
        private Vector3 lastForward;
        private Vector3 lastVelocity;

        public SimpleVehicle()
        {
            Mass = 1.0f;
            Radius = 0.5f;
            MaxForce = 0.1f;
            MaxSpeed = 1.0f;
            ResetMotion();
        }

        #region ATTRIBUTES EXPOSED BY ILOCALSPACE AND IVEHICLE
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Side { get; set; }
        public Vector3 Up { get; set; }

        public float Mass { get; set; }
        public float Radius { get; set; }
        public float MaxForce { get; set; }
        public float MaxSpeed { get; set; }

        /// <summary>
        /// Signed speed along Forward
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// Steering force of the current frame, written by the vehicle's controller
        /// </summary>
        public Vector3 TotalForce { get; set; }

        public Vector3 Velocity
        {
            get { return Forward * Speed; }
        }

        /// <summary>
        /// Smoothed change of Velocity per second, measured by MeasurePathCurvature
        /// </summary>
        public Vector3 Acceleration { get; private set; }
        #endregion

        /// <summary>
        /// Smoothed path curvature (1 / turning radius), positive when turning toward Side
        /// </summary>
        public float Curvature { get; private set; }

        /// <summary>
        /// Tightest turning radius the vehicle can drive; 0 means no limit
        /// </summary>
        public float MinTurningRadius { get; set; }

        /// <summary>
        /// Puts the vehicle back at the origin, facing Vector3.Forward, at rest and with no
        /// measured curvature; mass, radius and limits are kept.
        /// </summary>
        public virtual void Reset()
        {
            ResetMotion();
        }

        private void ResetMotion()
        {
            Position = Vector3.Zero;
            Forward = Vector3.Forward;
            Side = Vector3.Right;
            Up = Vector3.Up;
            Speed = 0;
            TotalForce = Vector3.Zero;
            Acceleration = Vector3.Zero;
            Curvature = 0;
            lastPosition = Position;
            lastForward = Forward;
            lastVelocity = Vector3.Zero;
        }

        /// <summary>
        /// Position after predictionTime seconds at the current velocity
        /// </summary>
        public virtual Vector3 PredictFuturePosition(float predictionTime)
        {
            return Position + (Velocity * predictionTime);
        }

        /// <summary>
        /// Turns a vector a quarter turn about Up, from the forward toward the side direction:
        /// the right-hand perpendicular of a direction in the ground plane.
        /// </summary>
        public Vector3 LocalRotateForwardToSide(Vector3 v)
        {
            return new Vector3(-v.Z, v.Y, v.X);
        }

        /// <summary>
        /// Measures how much the heading turned per distance travelled since the last call, and the
        /// change of velocity per second. Call once per frame after setting the new pose and speed.
        /// </summary>
        public void MeasurePathCurvature(float elapsedTime)
        {
            if (elapsedTime > 0)
            {
                float smoothRate = Utilities.Clip(elapsedTime * 4.0f, 0, 1);
                float distance = (lastPosition - Position).Length();

                // a vehicle that has not moved keeps its last curvature
                if (distance > 0)
                {
                    Vector3 dF = (lastForward - Forward) / distance;
                    Vector3 lateral = dF - Vector3Helpers.ParallelComponent(dF, Forward);
                    float sign = (Vector3.Dot(lateral, Side) < 0) ? 1.0f : -1.0f;
                    Curvature = Utilities.Interpolate(smoothRate, Curvature, lateral.Length() * sign);
                }

                Vector3 acceleration = Acceleration;
                Utilities.BlendIntoAccumulator(smoothRate, (Velocity - lastVelocity) / elapsedTime, ref acceleration);
                Acceleration = acceleration;

                lastPosition = Position;
                lastForward = Forward;
                lastVelocity = Velocity;
            }
        }

        /// <summary>
        /// Steering to go at targetSpeed along Forward, limited to MaxForce
        /// </summary>
        public Vector3 SteerForTargetSpeed(float targetSpeed)
        {
            float speedError = targetSpeed - Speed;
            return Forward * Utilities.Clip(speedError, -MaxForce, MaxForce);
        }

        /// <summary>
        /// Steering to stay on a path, moving along it in direction (+1 or -1). Returns zero while
        /// the position predicted predictionTime ahead is inside the path and further along it
        /// in that direction; otherwise seeks the path point predictionTime * Speed ahead of the
        /// nearest one.
        /// </summary>
        public Vector3 SteerToFollowPath(int direction, float predictionTime, Pathway path)
        {
            float pathDistanceOffset = direction * predictionTime * Speed;
            Vector3 futurePosition = PredictFuturePosition(predictionTime);

            float nowPathDistance = path.MapPointToPathDistance(Position);
            float futurePathDistance = path.MapPointToPathDistance(futurePosition);

            // on a loop, crossing the start must not count as going backwards
            float progress = futurePathDistance - nowPathDistance;
            if (path.IsCyclic())
            {
                float length = path.Length();
                if (progress > length / 2)
                    progress -= length;
                else if (progress < -length / 2)
                    progress += length;
            }

            bool rightway = (pathDistanceOffset > 0) ? (progress > 0) : (progress < 0);

            Vector3 tangent;
            float outside;
            path.MapPointToPath(futurePosition, out tangent, out outside);

            if (outside < 0 && rightway)
            {
                return Vector3.Zero;
            }

            Vector3 target = path.MapPathDistanceToPoint(nowPathDistance + pathDistanceOffset);
            return SteerForSeek(target);
        }

        /// <summary>
        /// Steering away from obstacles predicted to be hit within minTimeToCollision: the
        /// sideways pushes of all threatening obstacles, each as a unit direction, summed and
        /// scaled to MaxForce. Zero when none threatens.
        /// </summary>
        public Vector3 SteerToAvoidObstacles(float minTimeToCollision, List<IObstacle> obstacles)
        {
            Vector3 avoidance = Vector3.Zero;
            foreach (IObstacle obstacle in obstacles)
            {
                Vector3 push = obstacle.SteerToAvoid(this, minTimeToCollision);
                if (push != Vector3.Zero)
                {
                    avoidance += Vector3.Normalize(push);
                }
            }
            if (avoidance != Vector3.Zero)
            {
                avoidance = Vector3.Normalize(avoidance) * MaxForce;
            }
            return avoidance;
        }

        /// <summary>
        /// Steering away from other vehicles. A vehicle already closer than the sum of both radii
        /// gives a sideways push away from it. Otherwise the vehicle whose nearest approach comes
        /// soonest within minTimeToCollision, closer than twice Radius, gives a push along Side:
        /// away from the other's path when meeting head on or driving alongside, and behind it when
        /// crossing a vehicle no faster than this one. Zero when no vehicle threatens; the list
        /// may contain this vehicle.
        /// </summary>
        public Vector3 SteerToAvoidNeighbors(float minTimeToCollision, List<SimpleVehicle> others)
        {
            foreach (SimpleVehicle other in others)
            {
                if (other == this)
                    continue;

                Vector3 offset = other.Position - Position;
                if (offset.Length() < Radius + other.Radius)
                {
                    Vector3 away = -offset - Vector3Helpers.ParallelComponent(-offset, Forward);
                    if (away != Vector3.Zero)
                    {
                        return Vector3.Normalize(away) * MaxForce;
                    }
                }
            }

            SimpleVehicle threat = null;
            Vector3 threatPositionAtNearestApproach = Vector3.Zero;
            float minTime = minTimeToCollision;
            float collisionDangerThreshold = Radius * 2;

            foreach (SimpleVehicle other in others)
            {
                if (other == this)
                    continue;

                float time = PredictNearestApproachTime(other);
                if (time >= 0 && time < minTime)
                {
                    Vector3 ourPosition = Position + (Velocity * time);
                    Vector3 hisPosition = other.Position + (other.Velocity * time);
                    if (Vector3.Distance(ourPosition, hisPosition) < collisionDangerThreshold)
                    {
                        minTime = time;
                        threat = other;
                        threatPositionAtNearestApproach = hisPosition;
                    }
                }
            }

            if (threat == null)
            {
                return Vector3.Zero;
            }

            float steer = 0;
            float parallelness = Vector3.Dot(Forward, threat.Forward);
            const float parallelThreshold = 0.707f;

            if (parallelness < -parallelThreshold)
            {
                // head on: steer away from where the other will be
                float sideDot = Vector3.Dot(threatPositionAtNearestApproach - Position, Side);
                steer = (sideDot > 0) ? -1.0f : 1.0f;
            }
            else if (parallelness > parallelThreshold)
            {
                // alongside: steer away from the other
                float sideDot = Vector3.Dot(threat.Position - Position, Side);
                steer = (sideDot > 0) ? -1.0f : 1.0f;
            }
            else if (threat.Speed <= Speed)
            {
                // crossing paths: the faster of the two steers behind the other
                float sideDot = Vector3.Dot(Side, threat.Velocity);
                steer = (sideDot > 0) ? -1.0f : 1.0f;
            }

            return Side * (steer * MaxForce);
        }

        /// <summary>
        /// Narrows a raw steering force at low speed, where a vehicle cannot turn sharply: below a
        /// fifth of MaxSpeed the force is bent into a cone about Forward that closes as the speed
        /// drops. The result is then limited to MaxForce.
        /// </summary>
        public Vector3 AdjustRawSteeringForce(Vector3 force, float deltaTime)
        {
            float maxAdjustedSpeed = 0.2f * MaxSpeed;
            Vector3 adjusted = force;

            if (Speed < maxAdjustedSpeed && force != Vector3.Zero)
            {
                float range = Speed / maxAdjustedSpeed;
                float cosine = Utilities.Interpolate((float)Math.Pow(range, 20), 1.0f, -1.0f);
                adjusted = LimitMaxDeviationAngle(force, cosine, Forward);
            }

            return Vector3Helpers.TruncateLength(adjusted, MaxForce);
        }

        // Steering toward a point: the desired velocity (target - Position) minus Velocity.
        private Vector3 SteerForSeek(Vector3 target)
        {
            return (target - Position) - Velocity;
        }

        // Time until this vehicle and other are nearest, both keeping their velocity; negative
        // when that moment has passed.
        private float PredictNearestApproachTime(SimpleVehicle other)
        {
            Vector3 relVelocity = other.Velocity - Velocity;
            float relSpeed = relVelocity.Length();

            if (relSpeed == 0)
                return 0;

            Vector3 relTangent = relVelocity / relSpeed;
            float projection = Vector3.Dot(relTangent, Position - other.Position);
            return projection / relSpeed;
        }

        // Bends source, keeping its length, so that it makes an angle with the unit basis no larger
        // than the one whose cosine is given.
        private static Vector3 LimitMaxDeviationAngle(Vector3 source, float cosineOfConeAngle, Vector3 basis)
        {
            float sourceLength = source.Length();
            float cosineOfSourceAngle = Vector3.Dot(source / sourceLength, basis);

            if (cosineOfSourceAngle >= cosineOfConeAngle)
            {
                return source;
            }

            Vector3 perpendicular = source - Vector3Helpers.ParallelComponent(source, basis);
            float perpendicularLength = perpendicular.Length();
            Vector3 unitPerpendicular = (perpendicularLength > 0) ? perpendicular / perpendicularLength : Vector3.Zero;

            float sine = (float)Math.Sqrt(1 - (cosineOfConeAngle * cosineOfConeAngle));
            return ((basis * cosineOfConeAngle) + (unitPerpendicular * sine)) * sourceLength;
        }
    }
}
