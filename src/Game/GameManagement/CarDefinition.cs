/*
 * Holds one car's full specification: model and version identity, asset, sound and icon names,
 * drive flags, steering, wheel friction and suspension tuning, engine torque, mass, top speed,
 * turbo limit, cockpit camera offset and trial lock. The single constructor takes every value as a
 * parameter and copies it straight into a public field. Only the top speed is converted, from
 * kilometres per hour to metres per second. All fields stay writable afterwards, and FullName
 * builds a display name from the model and version names each time it is read.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Game.GameManagement
{
	/// <summary>
	/// Plain data holder: no value is validated, so a car with both drive flags false, a zero mass
	/// or a negative torque is stored as given.
	/// </summary>
	public class CarDefinition
	{
		/// <summary>
		/// Name of the model of the car
		/// </summary>
		public string ModelName;

		public int VersionId;
        /// <summary>
        /// VersionName may be null, and FullName treats null as a car with no version suffix.
        /// </summary>
        public string VersionName;

        /// <summary>
        /// Full name of the model = ModelName + VersionName
        /// </summary>
        public string FullName
        {
            get
            {
                // Example: ModelName "Rally" with VersionName null gives "Rally", while
                // VersionName "Sport" gives "Rally - Sport".
                if (VersionName == null)
                    return ModelName;
                else
                    return ModelName + " - " + VersionName;
            }
        }

		/// <summary>
		/// Base asset name for the given car.
		/// </summary>
		public string Filename;

        /// <summary>
        /// Specs file for car.
        /// </summary>
        public string SpecificationFilename;

		/// <summary>
		/// Name of engine sound effect
		/// </summary>
        public string EngineSfxName = null;

		/// <summary>
		/// Name of horn sound effect
		/// </summary>
        public string HornSfxName = null;

		/// <summary>
		/// Name of skid tyre sound effect
		/// </summary>
        public string SkidSfxName = null;

        /// <summary>
        /// The only constructor assigns all four sound and icon name fields, so these null
        /// initializers are always replaced by the passed arguments, which may themselves be null.
        /// </summary>
        public string IconName = null;

        /// <summary>
        /// Front wheel drive
        /// </summary>
        public bool FrontWheelDrive;

        /// <summary>
        /// Rear wheel drive
        /// </summary>
        public bool RearWheelDrive;

		/// <summary>
		/// Maximum angle the wheels can turn, in radians.
		/// </summary>
		public float MaxSteerAngle;

		/// <summary>
		/// Lateral wheel friction (adhesion).
		/// </summary>
		public float SideFriction;
	
		/// <summary>
		/// Forward wheel friction (adhesion).
		/// </summary>
		public float ForwardFriction;

		/// <summary>
		/// Limits how far the wheels can travel on the suspension line, as a fraction of the resting suspension length.
		/// </summary>
		public float MaxWheelTravelFraction;

		/// <summary>
		/// How long the suspension should be when the car is at rest.
		/// </summary>
		public float WheelRestingFrac;

		/// <summary>
		/// The spring hardness, expressed as a fraction of optimum.
		/// </summary>
		public float WheelDampingFrac;

		/// <summary>
		/// The engine torque of the car, in Newton-meters.
		/// </summary>
		public float EngineTorque;

		/// <summary>
		/// The mass of the car, in kg.
		/// </summary>
		public float Mass;

        /// <summary>
        /// The vector from the mesh space origin to the drivers eye, in meters.
        /// </summary>
        public Vector3 CameraCockpitPosition;

        /// <summary>
        /// Maximum length a car can do a turbo for (in seconds).
        /// </summary>
        public float MaxTurboDuration;

        /// <summary>
        /// The absolute speed of the vehicle at which it should be pulled up.
        /// </summary>
        public float MaxSpeed;

        /// <summary>
        /// Is this vehicle locked (ie. can't be used) in Trial mode?
        /// </summary>
        public bool LockedInTrial;

        /// <summary>
        /// Texture used to occlude moving objects from lights.
        /// </summary>
        public string DynamicOcclusionTextureName;

        /// <summary>
        /// Argument order differs from field order: the skid sound comes before the horn sound, the
        /// specs file name follows the icon name, and max speed precedes turbo duration. Positional
        /// callers must follow this signature exactly.
        /// </summary>
        public CarDefinition(string i_name, int i_VersionId, string i_versionname, string i_filename,
             string i_engineSfxName, string i_skidSfxName, string i_hornSfxName, string i_iconName, string i_specsName,
             bool i_FWDrive, bool i_RWDrive,
             float i_maxSteerAngle,
             float i_wheelSideFriction, float i_wheelFwdFriction,
             float i_wheelTravel, float i_wheelRestingFrac, float i_wheelDampingFrac,
             float i_engineTorque, float i_mass, float i_maxSpeed, float i_maxTurboDuration,
             Vector3 i_CameraCockpitPosition, string i_DynamicOcclusionTextureName, bool i_LockedInTrial)
		{
			ModelName               = i_name;
			VersionId               = i_VersionId;
            VersionName             = i_versionname;
			Filename                = i_filename;
            SpecificationFilename   = i_specsName;

            EngineSfxName           = i_engineSfxName;
            HornSfxName             = i_hornSfxName;
            SkidSfxName             = i_skidSfxName;
            IconName                = i_iconName;

			DynamicOcclusionTextureName = i_DynamicOcclusionTextureName;

            FrontWheelDrive         = i_FWDrive;
            RearWheelDrive          = i_RWDrive;
			MaxSteerAngle           = i_maxSteerAngle;
			SideFriction            = i_wheelSideFriction;
			ForwardFriction         = i_wheelFwdFriction;
			MaxWheelTravelFraction  = i_wheelTravel;
			WheelRestingFrac        = i_wheelRestingFrac;
			WheelDampingFrac        = i_wheelDampingFrac;
			Mass                    = i_mass;
			EngineTorque            = i_engineTorque;
            MaxTurboDuration        = i_maxTurboDuration;

            CameraCockpitPosition   = i_CameraCockpitPosition;

            // Example: i_maxSpeed 72 gives 72 / 3.6 = 20 m/s; every other argument, including the
            // steer angle and cockpit vector, is stored unconverted.
            MaxSpeed                = i_maxSpeed / 3.6f; // Convert from kph to m/s
            LockedInTrial           = i_LockedInTrial;
        }		
	}
}
