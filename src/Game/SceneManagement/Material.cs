/*
 * Plain data record for a surface material, holding its render flags, texture names and loaded
 * textures, which other code fills in and reads.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Game.SceneManagement
{
    public class Material
    {
        public string name;

        public bool transparent;
        public bool colorkey;
        public bool reflective;
        public bool shadowCaster;
        public bool shadowReceiver;
        public bool water;

        /// <summary>
        /// Only three maps carry a name string; the normal and emissive textures have none here.
        /// </summary>
        public string diffusemap_def;
        public string specularmap_def;
        public string aomap_def;

        public Texture2D diffusemap;
        public Texture2D specularmap;
        public Texture2D normalmap;
        public Texture2D emissivemap;
        public Texture2D ambientocclusionmap;
    }
}
