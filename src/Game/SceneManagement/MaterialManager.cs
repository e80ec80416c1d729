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

			Material newMaterial = new Material();
			newMaterial.name = name;
			newMaterial.transparent = transparent;
			newMaterial.colorkey = colorkey;
			newMaterial.reflective = reflective;
			newMaterial.shadowCaster = shadowCaster;
			newMaterial.shadowReceiver = shadowReceiver;
			newMaterial.diffusemap_def = diffuseMap;
			newMaterial.specularmap_def = specularMap;
			newMaterial.aomap_def = aoMap;

			// Any material whose name contains "water" is flagged as water, for example
			// "river_water".
			newMaterial.water = name.Contains("water");

			// diffuse map
			if (diffuseMap != null)
			{
				newMaterial.diffusemap = Globals.contentManager.Load<Texture2D>(diffuseMap);
			}

			// specular map
			if (specularMap != null)
			{
				newMaterial.specularmap = Globals.contentManager.Load<Texture2D>(specularMap);
			}

			// ambient occlusion map
			if (aoMap != null)
			{
				newMaterial.ambientocclusionmap = Globals.contentManager.Load<Texture2D>(aoMap);
			}

			// Only new materials are added, so the list holds one entry for each distinct
			// combination of flags and maps.
			materials.Add(newMaterial);

			return newMaterial;
		}
	}
}
