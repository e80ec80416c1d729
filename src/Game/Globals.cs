/*
 * Process-wide static registry. It holds one field per manager (content, input, video, audio,
 * game, menus, materials, profiles, storage, avatars), plus the main game object, graphics device
 * objects, the shared sprite batch and full-screen quad, settings and the preloader. Only
 * IsTrialMode and LoadingInProgress are initialized here, both to false. Every reference stays
 * null until startup code assigns it, so readers of these fields depend on that code having run
 * first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Game.StorageManagement;
using Game.AudioManagement;
using Game.SceneManagement.Objects;
using Game.VideoManagement;
using Game.GameManagement;
using Game.InputManagement;
using Game.ParticleManagement;
using Game.MenuManagement;
using Game.SceneManagement;
using Game.ProfileManagement;
using Game.AvatarManagement;

namespace Game
{
    public static class Globals
    {
        public static Main game;
        public static ContentManagement.ContentTracker contentManager;
        public static InputManagement.InputManager inputManager;
        public static VideoManagement.VideoManager videoManager;
        public static AudioManagement.AudioManager audioManager;
        public static GameManagement.GameManager gameManager;
        public static MenuManagement.MenuManager screenManager;
        public static SceneManagement.MaterialManager materialManager;
        public static ProfileManagement.ProfileManager profileManager;

        public static StorageManagement.StorageManager storageManager;
        public static AvatarManagement.AvatarModelManager avatarModelManager;

        /// <summary>
        /// time and elapsedTime are plain fields with no update logic of their own; the code that
        /// writes them each frame defines their meaning.
        /// </summary>
        public static float time;        
        public static float elapsedTime;

        public static string GameName;
        public static bool IsTrialMode = false;

        public static Settings settings;

        public static GraphicsDevice graphicsDevice;
        public static GraphicsDeviceManager graphicsDeviceManager;

        public static DepthStencilBuffer defaultDepthStencilBuffer;      

        public static FullScreenQuad fullscreenQuadDrawer;        

        public static SpriteBatch spriteBatch;

        public static Rectangle safeViewport;

        public static Preloader preloader;        

        public static bool LoadingInProgress = false;    
    }
}
