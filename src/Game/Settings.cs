/*
 * Keeps every setting as a string in one dictionary keyed by name: the typed setters store
 * ToString results and the getters parse them back. A missing key gives null, false or 0 instead
 * of an error, so readers fall back quietly. The defaults hold no windowed MSAA key, so windowed
 * mode reads 0 there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Game
{
	public class Settings
	{
		public Dictionary<string, string> setting;

		public Settings()
		{
			setting = new Dictionary<string, string>();
		}

		public void LoadDefaultSettings()
		{
			SetBool("v_fullscreen", true);
			SetInt("v_fullscreen_width", 1280);
			SetInt("v_fullscreen_height", 720);
			SetInt("v_fullscreen_msaa", 2);
			SetBool("v_fullscreen_vsync", true);
			SetBool("v_bloom", true);
			SetBool("v_shadow", true);
			SetBool("v_motionblur", true);
			SetBool("v_lensflare", true);

			SetBool("a_enableaudio", true);
			SetFloat("a_soundvolume", 1f);
			SetFloat("a_musicvolume", 1f);

			SetBool("i_rumbleenabled", true);
		}

		public bool Load(string filename)
		{
			return true;
		}

		public string GetString(string i_name)
		{
			if (setting.ContainsKey(i_name))
				return setting[i_name];
			else
				return null;
		}

		public bool GetBool(string i_name)
		{
			// Boolean.Parse accepts the True and False text SetBool writes, ignoring case; any
			// other stored text throws.
			return setting.ContainsKey(i_name) && Boolean.Parse(setting[i_name]);
		}

		public int GetInt(string i_name)
		{
			if (setting.ContainsKey(i_name))
				return Int32.Parse(setting[i_name]);
			else
				return 0;
		}

		public float GetFloat(string i_name)
		{
			if (setting.ContainsKey(i_name))
				return Single.Parse(setting[i_name], NumberFormatInfo.InvariantInfo);
			else
				return 0;
		}

		public void SetString(string i_name, string i_value)
		{
			// Adds or overwrites, so a name never holds more than one value.
			if (!setting.ContainsKey(i_name))
				setting.Add(i_name, i_value);
			else
				setting[i_name] = i_value;
		}

		public void SetBool(string i_name, bool i_value)
		{
			SetString(i_name, i_value.ToString());
		}

		public void SetInt(string i_name, int i_value)
		{
			SetString(i_name, i_value.ToString());
		}

		public void SetFloat(string i_name, float i_value)
		{
			SetString(i_name, i_value.ToString(NumberFormatInfo.InvariantInfo));
		}
	}
}
