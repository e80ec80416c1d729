/*
 * Computes steering forces for an AI car that drives along the first track path. Update sums
 * weighted obstacle, neighbour and path-following forces, adds a pull toward maximum speed and
 * stores the clipped result in TotalForce. Path following predicts where the car will be by
 * rotating its position around the centre of its current turning circle, then steers toward the
 * path at that point. The path field is set only by Update, so IsBodyInsidePath and
 * MaxSpeedForCurvature need at least one Update with a non-empty path list first.
 */
using System;
using System.Linq;
using Solletix.AI.Steering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable

namespace Game.AiManagement.Driver
{
	public class AiDriver : Ai
	{
		AiPath path;
		/// <summary>
		/// Base look-ahead in seconds; Reset sets it to 3, and both look-ahead helpers scale or
		/// bound it.
		/// </summary>
		public float baseLookAheadTime;
		public float halfWidth;
		public float halfLength;

		public bool collisionDetected;

		public bool collisionLastTime;

		public float timeOfLastCollision;


		public float sumOfCollisionFreeTimes;
		public int countOfCollisionFreeTimes;

		public float totalDistance;
		public float totalTime;


		public float pathFollowTime;
		public float pathFollowOffTime;
		public bool wingDrawFlagL;
		public bool wingDrawFlagR;

		public Vector3 qqqLastNearestObstacle = Vector3.Zero;

		public bool QQQoaJustScraping;


		/// <summary>
		/// Smoothed steering kept between frames by ConvertAbsoluteToIncrementalSteering and zeroed
		/// by Reset.
		/// </summary>
		public Vector3 currentSteering;

		// constructor
		public AiDriver(AiContext context, float i_width, float i_length, float i_MaxSpeed)
			: base(context)
		{
			// vehicle state
			Reset();

			// Reset above already ran AdjustVehicleRadiusForSpeed while these half sizes were
			// still zero, which is why the radius is computed again at the end of the constructor.
			halfWidth = i_width / 2.0f;
			halfLength = i_length / 2.0f;

			// steering state
			Mass = 10.0f; // arbitrary
			MaxSpeed = i_MaxSpeed;
			// The force limit scales with top speed; with the mass of 10, a MaxSpeed of 50 gives a
			// MaxForce of 5.
			MaxForce = MaxSpeed / Mass;
			sumOfCollisionFreeTimes = 0;
			countOfCollisionFreeTimes = 0;
			collisionLastTime = false;

			// timing
			totalDistance = 0;
			totalTime = 0;
			pathFollowTime = 0;

			AdjustVehicleRadiusForSpeed();
		}

		public override void Reset()
		{
			// reset the vehicle 
			base.Reset();

			// Speed
			Speed = 0;
			AdjustVehicleRadiusForSpeed();
			qqqLastNearestObstacle = Vector3.Zero;

			// reset pathway
			baseLookAheadTime = 3;

			// reset other internal state
			ResetStuckCycleDetection();
			currentSteering = Vector3.Zero;

			QQQoaJustScraping = false;

		}

		/// <summary>
		/// update AiDriver
		/// </summary>
		/// <param name="currentTime"></param>
		/// <param name="elapsedTime"></param>
		public void Update(float currentTime, float elapsedTime)
		{
			// do nothing if paused
			if (context.Enabled == false)
				return;

			// With no paths the method returns before touching TotalForce, so the car keeps the
			// force from its last update.
			if (context.paths == null)
				return;

			if (context.paths.Count == 0)
				return;

			path = context.paths[0];

			AdjustVehicleRadiusForSpeed();

			// pathfollowing
			Vector3 steeringForce = Vector3.Zero;
			// Used as the prediction time for all three steering terms, so each looks one second
			// ahead.
			float timeToCollision = 1;

			steeringForce = Vector3.Zero;

			//
			// Obstacle Avoidance is always used
			//
			steeringForce +=
				0.85f * SteerToAvoidObstacles(timeToCollision,
					 context.internal_obstacles);

			//
			// Neighbor Avoidance
			//
			steeringForce +=
				0.5f * SteerToAvoidNeighbors(timeToCollision,
					 context.internal_vehicles);


			//
			// In-path following
			//
			steeringForce += SteerToFollowPathCurve(1,
						timeToCollision,
						path);


			// Both branches add the speed term and clip the force the same way; the early return
			// only ends the method.
			if (steeringForce != Vector3.Zero)
			{
				steeringForce += SteerForTargetSpeed(MaxSpeed);

				// save steering adjusted for max force before returning it
				TotalForce = AdjustRawSteeringForce(steeringForce,
						 elapsedTime);

				return;
			}

			steeringForce += SteerForTargetSpeed(MaxSpeed);


			TotalForce = AdjustRawSteeringForce(steeringForce,
								 elapsedTime);

		}


		public void AdjustVehicleRadiusForSpeed()
		{
			// The radius is twice the half-diagonal of the body: a 2 by 4 car has half sizes 1 and
			// 2, a half-diagonal of about 2.24 and a radius of about 4.47. The current speed does
			// not enter.
			float hyp = (float)Math.Sqrt(Utilities.Square(halfWidth) +
				Utilities.Square(halfLength));

			float fudge = hyp;

			Radius = hyp + fudge;
		}

		public override Vector3 PredictFuturePosition(float predictionTime)
		{
			// NonZeroCurvatureQQQ never returns zero, so this is a finite signed turning radius;
			// the centre of the turn lies along Side at that distance.
			float radiusOfCurvature = 1 / NonZeroCurvatureQQQ();
			Vector3 localCenter = Side * radiusOfCurvature;
			Vector3 rotationCenter = Position + localCenter;

			float dir = (radiusOfCurvature < 0) ? 1.0f : -1.0f;
			float adjCurvature = (radiusOfCurvature * -dir);
			float circumference = (MathHelper.TwoPi * adjCurvature);

			// Example: curvature 0.1 gives a radius of 10, dir -1 and a circumference of about
			// 62.8; at speed 5 over one second the arc is -5, about -0.5 radians of rotation. The
			// arc is capped at a quarter circle, so the prediction never turns more than 90
			// degrees.
			float steerArcLength = (Speed * (predictionTime) * dir);
			float actualTurnArcLength =
						ArcLengthLimit(steerArcLength,
						  circumference / 4);
			float actualSteerAngle =
						MathHelper.TwoPi * actualTurnArcLength / circumference;

			Vector3 offsetFromCenter = Position - rotationCenter;

			Vector3 rotatedOffset = Vector3Helpers.RotateAboutGlobalY(offsetFromCenter, actualSteerAngle);
			Vector3 fut = rotatedOffset + rotationCenter;

			return fut;

		}

		/// <summary>
		/// Clamps the magnitude to limit while keeping the sign: 20 with a limit of 15.7 gives
		/// 15.7, -20 gives -15.7, and 0 gives 0.
		/// </summary>
		public float ArcLengthLimit(float length, float limit)
		{
			if (length > 0)
				return Math.Min(length, limit);
			return -(Math.Min(-length, limit));
		}



		public Vector3 SteerToFollowPathCurve(int direction,
									  float predictionTime,
									  AiPath path)
		{
			// The future point is projected onto the path, and the tangent there sets which way is
			// along the track.
			Vector3 futurePosition = PredictFuturePosition(predictionTime);

			float dontcare;
			Vector3 mpPoint =
				path.MapPointToPath(futurePosition, out dontcare);

			Vector3 tangent = path.TangentAt(mpPoint, direction);

			// compute the steering towrds the path
			Vector3 steeringForLocalPath =
				SteerToFollowPath(direction,
					predictionTime, path) * 0.2f;

			// fix for backwards driving
			if (steeringForLocalPath == Vector3.Zero)
			{
				// test whether left or right of path center line
				Vector3 localRotation = LocalRotateForwardToSide(tangent);

				Vector3 pathToFuture = futurePosition - mpPoint;
				// Projecting the offset from the path point onto the rotated tangent tells which
				// side of the centre line the predicted point lies on; the car is then pushed
				// sideways by a fifth of MaxForce and also turned toward the tangent.
				float sign =
					Vector3.Dot(localRotation, pathToFuture) < 0 ? +1 : -1;
				steeringForLocalPath += Side * MaxForce * sign * 0.2f;
				steeringForLocalPath += SteerTowardHeading(tangent) * .1f;
			}

			return steeringForLocalPath;
		}


		public float RelativeSpeed()
		{
			// Fraction of top speed, 1 at MaxSpeed; a MaxSpeed of zero gives a division by zero.
			return Speed / MaxSpeed;
		}

		public float WingSlope()
		{
			return Utilities.Interpolate(RelativeSpeed(),
				0.3f,   // high speed -> narrow
				0.06f); // low speed -> wide
		}

		public void ResetStuckCycleDetection()
		{
		}

		public float LookAheadTimeOA()
		{
			// The minimum time is the base time scaled by a factor between 0.4 and 0.7 chosen by
			// relative speed; the result also covers at least 3 distance units of travel.
			float adjustedMinTime = baseLookAheadTime * Utilities.Interpolate(
				RelativeSpeed(),
				0.4f,   // low speed -> low look1
				0.7f);  // high speed -> high long

			return CombinedLookAheadTime(adjustedMinTime,
						3);
		}

		public float LookAheadTimePF()
		{
			return CombinedLookAheadTime(baseLookAheadTime,
						2);
		}

		public float CombinedLookAheadTime(float minTime, float minDistance)
		{
			// At zero speed no look-ahead is returned instead of dividing. Otherwise the result is
			// the larger of minTime and the time to cover minDistance: minTime 2 and distance 3
			// give 3 seconds at speed 1 and 2 seconds at speed 10.
			if (this.Speed == 0) // QQQ avoid div by zero
				return 0;

			return Math.Max(minTime, minDistance / this.Speed);
		}

		public bool IsBodyInsidePath()
		{
			Vector3 side = Side * halfWidth;
			Vector3 forward = Forward * halfLength;

			// All four corners of the body rectangle, built from Side and Forward times the half
			// sizes, must lie inside the path.
			return path.IsInsidePath(Position - forward + side)
				   && path.IsInsidePath(Position + forward + side)
				   && path.IsInsidePath(Position + forward - side)
				   && path.IsInsidePath(Position - forward - side);
		}


		public Vector3 ConvertAbsoluteToIncrementalSteering(Vector3 absolute,
														   float elapsedTime)
		{
			Vector3 globalBendingForceWrapUncorrected =
						  ConvertLinearToCurvedSpaceGlobal(absolute);

			// The new target is blended into currentSteering with weight elapsedTime * 8, so
			// steering changes over several frames instead of jumping; the returned vector is that
			// same accumulated state.
			Utilities.BlendIntoAccumulator(elapsedTime * 8, // QQQbrake factor
										   globalBendingForceWrapUncorrected,
										   ref currentSteering);

			return currentSteering;
		}

		public Vector3 ConvertLinearToCurvedSpaceGlobal(Vector3 linear)
		{
			// The force is first limited to MaxForce. Its forward part is treated as an arc length
			// along the current turning circle, and the car's offset from the circle centre is
			// rotated by the matching angle.
			Vector3 truncated =
					Vector3Helpers.TruncateLength(linear, MaxForce);

			float radiusOfCurvature = 1 / (NonZeroCurvatureQQQ() * 1);
			Vector3 localCenter = Side * radiusOfCurvature;
			Vector3 rotationCenter = Position + localCenter;

			float dir = (radiusOfCurvature < 0) ? 1.0f : -1.0f;
			float forwardness = Vector3.Dot(truncated, Forward);
			float adjCurvature = (radiusOfCurvature * -dir);
			float circumference = (MathHelper.TwoPi * adjCurvature);

			float steerArcLength = (forwardness);
			float actualSteerAngle = (MathHelper.TwoPi * steerArcLength / circumference);
			Vector3 offsetFromCenter = Position - rotationCenter;
			Vector3 resultPreTurnLeft =
						Vector3Helpers.RotateAboutGlobalY(offsetFromCenter,
												actualSteerAngle * dir);

			// are we going to turn left?
			Vector3 windForward = -localCenter;
			windForward.Normalize();
			float qqqLeftness = Vector3.Dot(truncated, windForward);

			// normalize the leftness value so that it doesn't create insane
			// vectors
			float qqqNormLeftness = (qqqLeftness + adjCurvature) / adjCurvature;

			Vector3 result = rotationCenter + resultPreTurnLeft * qqqNormLeftness;

			// The result is an offset from the car, not a point.
			return result - Position;
		}

		public Vector3 AdjustSteeringForMinimumTurningRadius(Vector3 steering)
		{
			// Example: a MinTurningRadius of 5 allows curvature up to 0.2. Beyond that, only the
			// forward part of the steering is kept, clipped to MaxForce, and the side part is
			// replaced by a full MaxForce push with the opposite sign of the curvature.
			float maxRightOrLeftCurvature = 1.0f / MinTurningRadius;
			if (Math.Abs(Curvature) > maxRightOrLeftCurvature)
			{
				float dir = (Curvature < 0) ? 1.0f : -1.0f;

				Vector3 rotSteer = Vector3Helpers.ParallelComponent(steering, Forward);
				Vector3 forwardSteering = Vector3Helpers.TruncateLength(rotSteer, MaxForce);
				Vector3 sideSteering = Side * MaxForce * dir;

				return forwardSteering + sideSteering;
			}

			return steering;
		}

		public float NonZeroCurvatureQQQ()
		{
			float curvature = Curvature;
			// Curvatures within 0.00001 of zero, of either sign, become +0.00001, so straight
			// driving is handled as a turn of radius 100000.
			float minCurvatureQQQ = 0.00001f;

			bool qqqCuvIzSmall =
				((curvature < minCurvatureQQQ) &&
					(curvature > -minCurvatureQQQ));

			return (qqqCuvIzSmall ? (minCurvatureQQQ) : (curvature));
		}

		public float MaxSpeedForCurvature()
		{
			float quotient = 1;
			float absCurvature = Math.Abs(Curvature);
			float maxRightOrLeftCurvature = 1.0f / MinTurningRadius;
			// Takes the square root of how close the car is to its tightest turn, clipped to 0..1,
			// then maps it from 1 (straight) down to 0.1 (tightest); at a quarter of the maximum
			// curvature the root is 0.5 and the factor is 0.55.
			float speedQ1 = (float)Math.Sqrt(Utilities.Clip(absCurvature / maxRightOrLeftCurvature, 0.0f, 1.0f));
			float speedQ2 = Utilities.Interpolate(speedQ1, 1.0f, 0.1f);

			Vector3 tangent = path.TangentAt(Position, 1);
			float dotTan = Vector3.Dot(tangent, Forward);
			float dotNegOffset = 0.2f;
			// Alignment with the path tangent gives a second factor from 0.2 to 1, and facing
			// against the tangent always gets 0.2; the smaller of the two factors limits the
			// speed.
			float dotTanAbs = (dotTan < 0) ? (dotNegOffset) : Utilities.Interpolate(dotTan, dotNegOffset, 1.0f);

			quotient = Math.Min(speedQ2, dotTanAbs);
			return MaxSpeed * quotient;
		}

		public Vector3 SteerTowardHeading(Vector3 desiredGlobalHeading)
		{
			// Returns zero when already on the desired heading; otherwise returns a MaxForce-long
			// push along the difference.
			Vector3 sum = desiredGlobalHeading - Forward;
			if (sum != Vector3.Zero)
			{
				sum.Normalize();
				sum *= MaxForce;
			}
			return sum;
		}
	}

}
