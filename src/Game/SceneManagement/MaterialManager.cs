/*
 * Keeps every material read while loading track content and reuses an existing one when all render
 * flags and texture map names match. Otherwise it builds a new material, loads its textures
 * through the content manager and stores it for later matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Game.SceneManagement
{
	public class MaterialManager
	{
		private List<Material> materials = new List<Material>(1024);

		public MaterialManager()
        {
        }

		/// <summary>
		/// Fields are read in a fixed order: name, five flags, then three maps, each as a presence
		/// flag followed by a name only when the flag is true.
		/// </summary>
		public Material ParseMaterial(ContentReader input)
		{
			// material name
			string name = input.ReadString();

			// transparent
			bool transparent = input.ReadBoolean();

			// colorkey
			bool colorkey = input.ReadBoolean();

			// reflective
			bool reflective = input.ReadBoolean();

			// shadow caster
			bool shadowCaster = input.ReadBoolean();

			// shadow receiver
			bool shadowReceiver = input.ReadBoolean();

			// diffuse map
			string diffuseMap = input.ReadBoolean() ? input.ReadString() : null;

			// specular map
			string specularMap = input.ReadBoolean() ? input.ReadString() : null;

			// ambient occlusion map
			string aoMap = input.ReadBoolean() ? input.ReadString() : null;

			// see if there is already an existing material which suits these parameters, to reuse it
			foreach (Material material in materials)
			{
				// The name takes part in the match only through the water flag, so a reused
				// material keeps the name of the one first created with these settings.
				if (material.water == name.Contains("water") &&
					material.transparent == transparent &&
					material.colorkey == colorkey &&
					material.reflective == reflective &&
					material.shadowCaster == shadowCaster &&
					material.shadowReceiver == shadowReceiver &&
					material.diffusemap_def == diffuseMap &&
					material.specularmap_def == specularMap &&
					material.aomap_def == aoMap)
				{
					return material;
				}
			}

			Material matk = new Material();
			matk.name = name;
			matk.transparent = transparent;
			matk.colorkey = colorkey;
			matk.reflective = reflective;
			matk.shadowCaster = shadowCaster;
			matk.shadowReceiver = shadowReceiver;
			matk.diffusemap_def = diffuseMap;
			matk.specularmap_def = specularMap;
			matk.aomap_def = aoMap;

			// Any material whose name contains "water" is flagged as water, for example
			// "river_water".
			matk.water = name.Contains("water");

			// diffuse map
			if (diffuseMap != null)
			{
				matk.diffusemap = Globals.contentManager.Load<Texture2D>(diffuseMap);
			}

			// specular map
			if (specularMap != null)
			{
				matk.specularmap = Globals.contentManager.Load<Texture2D>(specularMap);
			}

			// ambient occlusion map
			if (aoMap != null)
			{
				matk.ambientocclusionmap = Globals.contentManager.Load<Texture2D>(aoMap);
			}

			// Only new materials are added, so the list holds one entry for each distinct
			// combination of flags and maps.
			materials.Add(matk);

			return matk;
		}
	}
}
