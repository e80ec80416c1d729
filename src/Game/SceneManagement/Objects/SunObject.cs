/*
 * A directional sun light whose direction and colour follow a time of day. Theta is the time
 * mapped to an angle, with 24 hours as one full turn, and Phi is the compass direction. Each
 * Update sets Theta from the wall clock, advances it by elapsed time, or leaves it fixed. It then
 * builds LightDirection and a colour from GetSunColor, halves the colour in weathers other than
 * sunny, cloudy or raining, and places the light on the scene's bounding sphere. The fog, haze and
 * sun size values are only stored and exposed here; GetSunColor reads only WaveLengths.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.SceneManagement.Objects
{
	public class SunObject : LightObject
	{
		#region private members
		private Vector3 lightDirection;
		private Vector3 lightColorAmbient = new Vector3(0.1f, 0.1f, 0.1f);
		private Vector3 fogColor = new Vector3(1, 1, 1);
		private float fDensity = 0.000028f;
		private float sunLightness = 2;
		private float sunRadiusAttenuation = 256f;
		private float largeSunLightness = 0.2f;
		private float largeSunRadiusAttenuation = 1;

		private float dayToSunsetSharpness = 1.5f;
		private float hazeTopAltitude = 100f;
		private Vector3 waveLengths = new Vector3(0.65f, 0.57f, 0.475f);


		#endregion

		#region properties
		public Vector3 LightDirection
		{
			get { return lightDirection; }
			set { lightDirection = value; }
		}
		/// <summary>
		/// RealTime is checked first, so it wins over Immovable; with neither set, the sun moves
		/// with elapsed time.
		/// </summary>
		public bool RealTime;
		public bool Immovable;
		public Vector3 LightColorAmbient
		{
			get { return lightColorAmbient; }
			set { lightColorAmbient = value; }
		}

		public Vector3 FogColor
		{
			get { return fogColor; }
			set { fogColor = value; }
		}

		public float FogDensity
		{
			get { return fDensity; }
			set { fDensity = value; }
		}

		public float SunLightness
		{
			get { return sunLightness; }
			set { sunLightness = value; }
		}

		public float SunRadiusAttenuation
		{
			get { return sunRadiusAttenuation; }
			set { sunRadiusAttenuation = value; }
		}

		public float LargeSunLightness
		{
			get { return largeSunLightness; }
			set { largeSunLightness = value; }
		}

		public float LargeSunRadiusAttenuation
		{
			get { return largeSunRadiusAttenuation; }
			set { largeSunRadiusAttenuation = value; }
		}

		public float DayToSunsetSharpness
		{
			get { return dayToSunsetSharpness; }
			set { dayToSunsetSharpness = value; }
		}

		public Vector3 WaveLengths
		{
			get { return waveLengths; }
			set { waveLengths = value; }
		}
		public float HazeTopAltitude
		{
			get { return hazeTopAltitude; }
			set { hazeTopAltitude = value; }
		}
		//above 90 degree
		private float fTheta = 3 * MathUtils.QuarterPi;
		//start from west
		private float fPhi = MathUtils.QuarterPi;
		public float Theta
		{
			get
			{
				return fTheta;
			}
			// Wraps by at most one turn: setting 7 stores 7 − 2π ≈ 0.717 and setting −1 stores ≈
			// 5.283. A value more than 2π outside the range stays outside it.
			set
			{
				fTheta = value;
				if (fTheta > MathUtils.TwoPi)
				{
					fTheta = fTheta - MathUtils.TwoPi;
				}
				if (fTheta < 0)
				{
					fTheta = MathUtils.TwoPi + fTheta;
				}
			}
		}
		public float Phi
		{
			get
			{
				return fPhi;
			}
			set
			{
				fPhi = value;
			}
		}
		#endregion

		public SunObject(SceneContext i_scene)
			: base(i_scene, LightObject.LightType.Directional)
		{

			SetTime(DateTime.Now);
		}
		/// <summary>
		/// Minutes since midnight times π/720: 12:00 gives 720 minutes and Theta = π, 18:00 gives
		/// 1080 minutes and Theta = 1.5π.
		/// </summary>
		public void SetTime(DateTime i_time)
		{
			int minutes;
			minutes = (i_time.Hour) * 60 + i_time.Minute;
			Theta = minutes * MathUtils.Pi / 12 / 60;
		}
		/// <summary>
		/// Treats i_time as seconds since midnight: dividing by 60 gives minutes, then the same
		/// mapping applies, so 43200 s gives π.
		/// </summary>
		public void SetTime(float i_time)
		{
			Theta = i_time / 60 * MathUtils.Pi / 12 / 60;
		}
		public override void Update(float i_elapsedTime)
		{
			if (RealTime)
			{
				SetTime(DateTime.Now);
			}
			else if (!Immovable)
			{
				// Adds π for every 12 hours of elapsed seconds, so the simulated sun moves at
				// wall-clock speed.
				Theta += MathUtils.Pi * (i_elapsedTime / 12 / 60 / 60);
			}
			float sinTheta = MathUtils.Sin(fTheta);
			float cosTheta = MathUtils.Cos(fTheta);
			// A unit vector whose Y is cos Theta and whose horizontal part, of length sin Theta,
			// is split between X and Z by Phi. At Theta = π (noon) it is (0, −1, 0), pointing
			// straight down.
			LightDirection = new Vector3((sinTheta) * MathUtils.Cos(fPhi), cosTheta, (sinTheta) * MathUtils.Sin(fPhi));
			// Turbidity 4 is fixed here, and the negated angle is what GetSunColor expects.
			Color = this.GetSunColor(-fTheta, 4);
			if (sceneContext.weather != SceneWeather.Sunny && sceneContext.weather != SceneWeather.Cloudy && sceneContext.weather != SceneWeather.Rainy)
			{
				Color = Color * 0.5f;
			}
			// The light sits on the surface of the scene model's bounding sphere, at centre +
			// radius × direction, and faces along LightDirection.
			transform = new Transform(sceneContext.model.aabs.Center + (sceneContext.model.aabs.Radius * LightDirection), LightDirection, MathUtils.PerpendicularVector(LightDirection));
			base.Update(i_elapsedTime);
		}

		/// <summary>
		/// For each of the three wavelengths, multiplies two exponential falloffs whose strength
		/// grows with an optical path length time. At noon time ≈ 1, which gives the brightest
		/// colour. Near Theta = π/2 time is about 4580, which drives the colour almost to black.
		/// Past that point time turns negative and the method returns black.
		/// </summary>
		private Vector3 GetSunColor(float ffTheta, int nTurbidity)
		{

			Vector3 f3Color = Vector3.Zero;

			// For the turbidity of 4 passed by Update this is about 0.1385.
			float magicValue = 0.04608366f * nTurbidity - 0.04586026f;

			float r;
			float cosCurve = MathUtils.Cos(ffTheta + MathUtils.Pi);
			double degreesCurve = (ffTheta) / System.Math.PI * 180;
			// The base stays positive for Theta in [0, 2π], because the angle passed in is zero or
			// negative; for example −π gives 273.885.
			double powResult = System.Math.Pow(93.885 - degreesCurve, -1.253);
			float powResultLight = (float)powResult;

			// At Theta = π: cos 0 = 1 and 273.885^−1.253 ≈ 0.00088, so time ≈ 1/1.00013 ≈ 1. When
			// Theta is below π/2, the cosine is negative and so is time.
			float time = 1 / (cosCurve + 0.15f * powResultLight);
			if (time < 0)
			{
				return f3Color;
			}
			// The first falloff uses wavelength to the power 4, and the second below uses
			// wavelength to the power −1.3 scaled by magicValue.
			powResultLight = (float)System.Math.Pow(WaveLengths.X, 4);
			r = (float)System.Math.Exp(-time * 0.008735f * powResultLight);
			powResultLight = (float)System.Math.Pow(WaveLengths.X, -1.3);
			float g = (float)System.Math.Exp(-time * magicValue * powResultLight);
			f3Color.X = r * g;

			powResultLight = (float)System.Math.Pow(WaveLengths.Y, 4);
			r = (float)System.Math.Exp(-time * 0.008735f * powResultLight);
			powResultLight = (float)System.Math.Pow(WaveLengths.Y, -1.3);
			g = (float)System.Math.Exp(-time * magicValue * powResultLight);
			f3Color.Y = r * g;

			powResultLight = (float)System.Math.Pow(WaveLengths.Z, 4);
			r = (float)System.Math.Exp(-time * 0.008735f * powResultLight);
			powResultLight = (float)System.Math.Pow(WaveLengths.Z, -1.3);
			g = (float)System.Math.Exp(-time * magicValue * powResultLight);
			f3Color.Z = r * g;

			return f3Color;
		}

		public override void Synchronize()
		{
			base.Synchronize();
		}
	}
}
