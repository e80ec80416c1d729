/*
 * Holds the race-wide tuning values, builds the catalogue of cars and tracks, and owns the
 * player's saved progress along with the unlock rules that depend on it. Initialize fills
 * carDefinitions and sceneDefinitions, plus the original and mirrored track subsets. LoadContent
 * loads the default save and pushes its settings into the global input, audio and video managers
 * through SetSavedGame. IsLocked and IsStillLocked combine trial mode with the achievement flags
 * in SavedGame, and UpdateAchievements sets those flags after a race and reports whether any
 * changed. The lock and achievement checks read SavedGame, so LoadContent or SetSavedGame must run
 * before them, and Initialize must run before UpdateAchievements, which maps tracks to save slots
 * by their position in sceneDefinitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Game;
using Game.Screens;

namespace Game.GameManagement
{

    /// <summary>
    /// Every tuning value below is a public, writable instance field rather than a const, so each
    /// value belongs to one GameManager instance and any code holding that instance can change it
    /// at run time; fields with no initializer start at 0.
    /// </summary>
    public class GameManager
    {

        // State duration
        public float kRaceStartTime = -6.0f;
        public float kFinishingDuration = 10.0f;
        public float kFinishedDuration = 5.0f;
// Start Countdown Duration
        public float kOffSemaphoreStartTime = -4.0f;
        /// <summary>
        /// With kRaceStartTime at -6 and kOffSemaphoreStartTime at -4, the countdown marks rise in
        /// steps of 2 toward green.
        /// </summary>
        public float kRedSemaphoreStartTime = -2.0f;
        /// <summary>
        /// No initializer, so green starts at 0: the marks read -6, -4, -2, 0, and the green phase
        /// then stops at 1. Moving any mark out of this increasing order changes the sequence of
        /// the countdown.
        /// </summary>
        public float kGreenSemaphoreStartTime;
        public float kGreenSemaphoreStopTime = 1.0f;
// Finish Countdown Duration
        public float kAchievementShowTime = 2.5f;
        /// <summary>
        /// At 2.5 the achievement mark comes before the ranks mark at 5.0 in the finish countdown.
        /// </summary>
        public float kStartShowRanks = 5.0f;
// Attract Mode Duration
        public float kAttractModeDelay = 30.0f;
        /// <summary>
        /// The integer literal 120 converts implicitly to 120.0f.
        /// </summary>
        public float kAttractModeDuration = 120;

// Respawn
        public float kRespawnDelay = 2.0f;
        public float kRespawnAiDelay = 0.5f;
        public float kRespawnHeight = 1.1f;
        public float kMinRespawnCarDistance = 5.0f;
        /// <summary>
        /// These three respawn values use integer literals that convert to float; the outside-track
        /// value, 10, is ten times the other two.
        /// </summary>
        public float kRespawnTimeSlowAi = 1;
        public float kRespawnTimeUpsideDownAi = 1;
        public float kRespawnTimeOutsideAi = 10;

// Weather
        public float kSunnyProbability = 0.7f;
        public float kCloudyProbability = 0.1f;
        public float kFoggyProbability = 0.1f;
        public float kRainyProbability = 0.1f;
        /// <summary>
        /// No initializer, so snowy is 0. The other four add up to 0.7 + 0.1 + 0.1 + 0.1 = 1.0, so
        /// giving snow a share without lowering another value makes the total exceed 1.
        /// </summary>
        public float kSnowyProbability;

// Time of Day
        public float kMorningHour = 6;    // hours
        /// <summary>
        /// The four hours are 6 apart (6, 12, 18, 24), and night ends the day at 24 rather than 0.
        /// </summary>
        public float kAfternoonHour = 12;  // hours
        public float kEveningHour = 18;   // hours
        public float kNightHour = 24;  // hours

// Boost parameters
        public float kTurboRechargeRate = 0.05f;  // Recharge time per seconds
        public float kTurboRechargeRankMultiplier = 0.1f;  // Recharge multiplier
        public float kNitroIntensity = 35.0f;  // Additional drive force applied on nitro
        public float kExternalTurboDuration = 1.3f;       // Duration in seconds
        public float kExternalTurboIntensity = 50.0f;       // Additional drive force applied on external turbo
        public float kSkiddingThreshold = 0.125f; // Maximum air velocity between two tyres to start skidding

// Vibration
        public float kHiSpeedCollision = 10.0f; // Hi-Speed collision threshold in km per hour
        public float kSkidVibrationIntensity = 0.02f;
        public float kVibrationIntensity = 0.02f;
        public float kNitroVibration = 0.05f;
        /// <summary>
        /// The high-speed collision vibration, 0.2, is twice the low-speed value of 0.1.
        /// </summary>
        public float kVibrationForHiSpeedCollision = 0.2f;
        public float kVibrationForLowSpeedCollision = 0.1f;

// AI
        public float kRankHandicapIntensity = 0.2f;
        public float kMaxRankHandicapIntensity = 3;

        /// <summary>
        /// Null until SetSavedGame runs, which LoadContent does through LoadDefaultSavedGame.
        /// IsLocked, IsStillLocked and UpdateAchievements dereference it, so calling them earlier
        /// throws a NullReferenceException.
        /// </summary>
        public SavedGame SavedGame;

        /// <summary>
        /// Filled only by InitializeCarDefinitions, which appends without clearing, so calling
        /// Initialize twice duplicates every entry.
        /// </summary>
        public List<CarDefinition> carDefinitions = new List<CarDefinition>();
        /// <summary>
        /// Filled by InitializeSceneDefinitions with 14 entries, each original track followed by
        /// its mirrored counterpart. UpdateAchievements uses an entry's position here as its index
        /// into SavedGame.timeAttackSaveData, so this order decides which save slot belongs to
        /// which track.
        /// </summary>
        public List<SceneDefinition> sceneDefinitions = new List<SceneDefinition>();

        /// <summary>
        /// Both subsets hold the same SceneDefinition objects that sceneDefinitions holds, 7 in
        /// each. UpdateAchievements compares its counts against their sizes and looks each one up
        /// with IndexOf in sceneDefinitions; an entry missing there would yield -1 and an invalid
        /// save-slot index.
        /// </summary>
        public List<SceneDefinition> originalSceneDefinitions = new List<SceneDefinition>();
        public List<SceneDefinition> mirroredSceneDefinitions = new List<SceneDefinition>();

        /// <summary>
        /// The constructor does no work, and the tuning fields come from their initializers. The
        /// definition lists stay empty until Initialize is called, and SavedGame stays null until
        /// LoadContent.
        /// </summary>
        public GameManager()
        {
        }

        /// <summary>
        /// Called when the game manager needs to be initialized.
        /// </summary>
        public void Initialize()
        {
            // Create car definitions
            InitializeCarDefinitions();
            // Create scene definitions
            InitializeSceneDefinitions();
        }

        /// <summary>
        /// Called when graphics resources need to be loaded.
        /// </summary>
        public void LoadContent()
        {
            // Read saved game
            LoadDefaultSavedGame();
        }

        /// <summary>
        /// Deletes the gamedata.bin file from the storage container named after Globals.GameName.
        /// With no storage device selected it returns at once, and any exception inside the try is
        /// swallowed, so the caller never learns whether the delete happened.
        /// </summary>
        public void DeleteGameData()
        {
            if (Globals.storageManager.Device == null)
                return;
            try
            {
                // Open a storage container.
                StorageContainer container = Globals.storageManager.Device.OpenContainer(Globals.GameName);
                // Get the path of the save game.
                string filename = System.IO.Path.Combine(container.Path, "gamedata.bin");

                // File.Delete does not throw when the file is absent, so deleting data that was
                // never saved, or deleting twice, is harmless.
                System.IO.File.Delete(filename);
                // Dispose the container, to commit changes.
                container.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the given SavedGame and applies its settings to the global managers straight
        /// away, so a newly loaded save takes effect without any further call. The object is stored
        /// as given, and later changes to it, such as new achievement flags, are seen by this
        /// manager.
        /// </summary>
        public void SetSavedGame(SavedGame savedGame)
        {
            // Set global saved game
            this.SavedGame = savedGame;
            // Set input manager
            Globals.inputManager.RumbleEnabled = this.SavedGame.RumbleEnabled;
            // Set audio manager
            Globals.audioManager.MasterSoundVolume = this.SavedGame.SoundVolume / 100.0f;
            // The save keeps volumes on a 0 to 100 scale and the audio manager expects 0 to 1.
            // Dividing by 100.0f keeps the result fractional even if the stored volume is an
            // integer: 75 gives 0.75, not 0.
            Globals.audioManager.MasterMusicVolume = this.SavedGame.MusicVolume / 100.0f;
            // Set video manager
            Globals.videoManager.Brightness = this.SavedGame.Brightness;
            // Brightness, contrast, saturation and hue pass through unchanged, with no scaling
            // like the volumes.
            Globals.videoManager.Contrast = this.SavedGame.Contrast;
            Globals.videoManager.Saturation = this.SavedGame.Saturation;
            Globals.videoManager.Hue = this.SavedGame.Hue;
        }

        /// <summary>
        /// Loads the "default_savegame" asset and gives SetSavedGame a new SavedGame built from it.
        /// The manager therefore does not hold the instance that ContentManager caches and returns
        /// from later loads of the same asset. This always returns true; a missing asset surfaces
        /// as an exception from Load instead.
        /// </summary>
        public bool LoadDefaultSavedGame()
        {
            // Default saved game
            SavedGame defaultSavedGame = Globals.contentManager.Load<SavedGame>("default_savegame");
            // Update game data
            SetSavedGame(new SavedGame(defaultSavedGame));
            // Done
            return true;
        }

        /// <summary>
        /// Does no file work itself. It only adds a SavingScreen carrying the optional controlling
        /// player to the screen manager, so the save happens on that screen's schedule rather than
        /// before this call returns.
        /// </summary>
        public void SaveGameData(PlayerIndex? controllingPlayer)
        {
            // Add the saving screen
            Globals.screenManager.AddScreen(new SavingScreen(controllingPlayer));
        }

        // Initialize car definitions
        public void InitializeCarDefinitions()
        {
            // The suffix array and the colour-name array run in parallel: index i pairs version[i]
            // with versionName[i]. versionName must be at least as long as version, or the loops
            // throw IndexOutOfRangeException.
            String[] version = new String[] { "_a", "_b", "_c", "_d", "_e", "_f" };
            // IsStillLocked matches the literal names "ALL BLACK" and "GOLDY", indexes 4 and 5, to
            // lock those variants of every model. Renaming them here without changing that check
            // would leave those variants unlocked.
            String[] versionName = new String[] { "RED", "BLUE", "YELLOW", "SPORT", "ALL BLACK", "GOLDY" };

            // Car models
            for(int i=0; i<version.Length; i++) carDefinitions.Add(new CarDefinition("Goldie GT 1969", i, versionName[i], "models/vc_cama" + version[i], "sfx_cama", "sfx_camaSkid", "sfx_camaHorn", "textures/menu_ranking_cama" + version[i], "textures/menu_car_selection_cama", true, true, 30.0f, 1.4f, 1.2f, 0.5f, 1.0f, 0.3f, 5.0f, 10.0f, 35.0f, 8.0f, new Vector3(0, 0.3f, 0), "textures/vc_cama_ao", false));
            // Each loop adds six variants of one model, 36 definitions across six models, grouped
            // by model in this order. The suffix is appended to the model and ranking-texture
            // paths; for i = 1 this gives "models/vc_proto_b", "textures/menu_ranking_proto_b" and
            // the name "BLUE". The selection texture and the sound names are shared by all six
            // variants.
            for(int i=0; i<version.Length; i++) carDefinitions.Add(new CarDefinition("ProtoGP TD46", i, versionName[i], "models/vc_proto" + version[i], "sfx_proto",  "sfx_protoSkid", "sfx_protoHorn", "textures/menu_ranking_proto" + version[i], "textures/menu_car_selection_proto", true, true, 30.0f, 2.0f, 1.5f, 0.5f, 0.8f, 0.4f, 5.0f, 9.0f, 35.0f, 2.0f, new Vector3(0, 0.355f, 0.04f), "textures/vc_proto_ao", false));
            for(int i=0; i<version.Length; i++) carDefinitions.Add(new CarDefinition("Beamer X8",    i, versionName[i], "models/vc_suv"  + version[i], "sfx_suv",  "sfx_suvSkid",  "sfx_suvHorn", "textures/menu_ranking_suv"  + version[i], "textures/menu_car_selection_suv", true, true, 30.0f, 1.5f, 1.0f, 0.6f, 0.9f, 0.5f, 5.0f, 10.0f, 35.0f, 6.0f, new Vector3(0, 0.45f, 0.05f), "textures/vc_suv_ao", true));

            // Secret Car Models
            for(int i=0; i<version.Length; i++) carDefinitions.Add(new CarDefinition("The BigBB",    i, versionName[i], "models/vc_maggiolone"  + version[i], "sfx_maggiolone",  "sfx_maggioloneSkid",  "sfx_maggioloneHorn", "textures/menu_ranking_magg"  + version[i], "textures/menu_car_selection_maggiolone", true, true, 30.0f, 1.2f, 1.0f, 0.5f, 1.0f, 0.3f, 5.0f, 10.0f, 35.0f, 8.0f, new Vector3(0, 0.3f, -0.025f), "textures/vc_maggiolone_ao", true));
            // IsStillLocked compares model names literally: "Royal Car", "Shopping Kart" and
            // "Battlecar Galactica" must stay spelled exactly as here to remain tied to their
            // achievements. Royal Car and Shopping Kart reuse the sfx_maggiolone engine and skid
            // sounds.
            for (int i = 0; i < version.Length; i++) carDefinitions.Add(new CarDefinition("Royal Car", i, versionName[i], "models/vc_royalcar" + version[i], "sfx_maggiolone", "sfx_maggioloneSkid", "sfx_royalcarHorn", "textures/menu_ranking_royal" + version[i], "textures/menu_car_selection_royal", true, true, 30.0f, 1.4f, 1.0f, 0.5f, 1.0f, 0.3f, 5.0f, 10.0f, 35.0f, 12.0f, new Vector3(0, 0.35f, 0.2f), "textures/vc_royalcar_ao", true));
            for (int i = 0; i < version.Length; i++) carDefinitions.Add(new CarDefinition("Shopping Kart", i, versionName[i], "models/vc_shoppingcar" + version[i], "sfx_maggiolone", "sfx_maggioloneSkid", "sfx_maggioloneHorn", "textures/menu_ranking_shoppingcar" + version[i], "textures/menu_car_selection_shoppingcar", true, true, 30.0f, 2.0f, 1.5f, 0.5f, 1.0f, 0.3f, 1.5f, 8.0f, 35.0f, 4.0f, new Vector3(0, 0.45f, -0.1f), "textures/vc_shoppingcar_ao", true));
            // The last argument is false for the first two models and true for the four after
            // them.
            for (int i = 0; i < version.Length; i++) carDefinitions.Add(new CarDefinition("Battlecar Galactica",    i, versionName[i], "models/vc_battlecargalactica"  + version[i], "sfx_battlecar",  "sfx_battlecarSkid",  "sfx_battlecarHorn", "textures/menu_ranking_battlecar"  + version[i], "textures/menu_car_selection_battlecar", true, true, 30.0f, 1.5f, 1.2f, 0.5f, 1.0f, 0.3f, 5.0f, 10.0f, 35.0f, 8.0f, new Vector3(0, 0.35f, -0.03f), "textures/vc_battlecargalactica_ao", true));
        }

        // Initialize scene definitions
        public void InitializeSceneDefinitions()
        {
            // Map definitions
            SceneDefinition track01 = new SceneDefinition();
            track01.Name = "Hot Park";
            track01.Filename = "Tracks/Track01";
            track01.MenuImageFilename = "textures/menu_trackselection_Track01";
            track01.splineRespawnDistance = 0;
            track01.maxCutDistance = 100;
            track01.enableSlowDownOutsideSpline = true;
            track01.kOutsideSplineHandicapIntensity = 2f;
            track01.enableSunnyWeather = true;
            track01.enableRainyWeather = true;
            track01.enableFoggyWeather = false;
            track01.enableCloudyWeather = true;
            track01.enableSnowyWeather = false;
            track01.enableMorningTime = true;
            track01.enableAfternoonTime = true;
            track01.enableEveningTime = true;
            track01.enableNightTime = false;
            track01.timeMultiplier = 200;
            track01.maxLaps = 3;
            track01.music = "music_JungleRun";
            track01.ambience = "";
            // Only Hot Park and The Racetrack set LockedInTrial to false; every mirrored track and
            // every other track sets it to true. IsLocked therefore leaves just these two tracks
            // open in trial mode.
            track01.LockedInTrial = false;
            SceneDefinition track01m = new SceneDefinition();
            track01m.Name = "Hot Park - Mirrored";
            track01m.Filename = "Tracks/Track01_mirrored";
            track01m.MenuImageFilename = "textures/menu_trackselection_Track01";
            track01m.splineRespawnDistance = 0;
            track01m.maxCutDistance = 100;
            track01m.enableSlowDownOutsideSpline = true;
            track01m.kOutsideSplineHandicapIntensity = 2f;
            track01m.enableSunnyWeather = true;
            track01m.enableRainyWeather = true;
            track01m.enableFoggyWeather = false;
            track01m.enableCloudyWeather = true;
            track01m.enableSnowyWeather = false;
            track01m.enableMorningTime = true;
            track01m.enableAfternoonTime = true;
            track01m.enableEveningTime = true;
            track01m.enableNightTime = false;
            track01m.timeMultiplier = 200;
            track01m.maxLaps = 3;
            track01m.music = "music_JungleRun";
            track01m.ambience = "";
            // Mirrored is the flag IsLocked checks against AchievementMirroredCup. The mirrored
            // track loads its own "_mirrored" file but reuses the original's menu image.
            track01m.Mirrored = true;
            track01m.LockedInTrial = true;
            SceneDefinition track02 = new SceneDefinition();
            track02.Name = "The Racetrack";
            track02.Filename = "Tracks/Track02";
            track02.MenuImageFilename = "textures/menu_trackselection_Track02";
            track02.splineRespawnDistance = 0;
            track02.maxCutDistance = 100;
            track02.enableSlowDownOutsideSpline = true;
            track02.kOutsideSplineHandicapIntensity = 2f;
            track02.enableSunnyWeather = true;
            track02.enableRainyWeather = true;
            track02.enableFoggyWeather = false;
            track02.enableCloudyWeather = true;
            track02.enableSnowyWeather = false;
            track02.enableMorningTime = true;
            track02.enableAfternoonTime = true;
            track02.enableEveningTime = true;
            track02.enableNightTime = false;
            track02.timeMultiplier = 200;
            track02.maxLaps = 3;
            track02.music = "music_IronMan";
            track02.ambience = "";
            track02.LockedInTrial = false;
            SceneDefinition track02m = new SceneDefinition();
            track02m.Name = "The Racetrack - Mirrored";
            track02m.Filename = "Tracks/Track02_mirrored";
            track02m.MenuImageFilename = "textures/menu_trackselection_Track02";
            track02m.splineRespawnDistance = 0;
            track02m.maxCutDistance = 100;
            track02m.enableSlowDownOutsideSpline = true;
            track02m.kOutsideSplineHandicapIntensity = 2f;
            track02m.enableSunnyWeather = true;
            track02m.enableRainyWeather = true;
            track02m.enableFoggyWeather = false;
            track02m.enableCloudyWeather = true;
            track02m.enableSnowyWeather = false;
            track02m.enableMorningTime = true;
            track02m.enableAfternoonTime = true;
            track02m.enableEveningTime = true;
            track02m.enableNightTime = false;
            track02m.timeMultiplier = 200;
            track02m.maxLaps = 3;
            track02m.music = "music_IronMan";
            track02m.ambience = "";
            track02m.Mirrored = true;
            track02m.LockedInTrial = true;
            SceneDefinition track04 = new SceneDefinition();
            track04.Name = "Cybersky Ltd";
            track04.Filename = "Tracks/Track04";
            track04.MenuImageFilename = "textures/menu_trackselection_Track04";
            track04.splineRespawnDistance = 0;
            track04.maxCutDistance = 100;
            // Cybersky Ltd and its mirror turn enableSlowDownOutsideSpline off and use a
            // kOutsideSplineHandicapIntensity of 3. Hot Park, The Racetrack and Sunny Beach turn
            // it on and use 2.
            track04.enableSlowDownOutsideSpline = false;
            track04.kOutsideSplineHandicapIntensity = 3f;
            track04.enableSunnyWeather = true;
            track04.enableRainyWeather = false;
            track04.enableFoggyWeather = true;
            track04.enableCloudyWeather = true;
            track04.enableSnowyWeather = false;
            track04.enableMorningTime = true;
            track04.enableAfternoonTime = true;
            track04.enableEveningTime = true;
            track04.enableNightTime = false;
            track04.timeMultiplier = 200;
            track04.maxLaps = 3;
            track04.music = "music_MidnightRide";
            track04.ambience = "ambient_cityTraffic";
            track04.LockedInTrial = true;
            SceneDefinition track04m = new SceneDefinition();
            track04m.Name = "Cybersky Ltd - Mirrored";
            track04m.Filename = "Tracks/Track04_mirrored";
            track04m.MenuImageFilename = "textures/menu_trackselection_Track04";
            track04m.splineRespawnDistance = 0;
            track04m.maxCutDistance = 100;
            track04m.enableSlowDownOutsideSpline = false;
            track04m.kOutsideSplineHandicapIntensity = 3f;
            track04m.enableSunnyWeather = true;
            track04m.enableRainyWeather = false;
            track04m.enableFoggyWeather = true;
            track04m.enableCloudyWeather = true;
            track04m.enableSnowyWeather = false;
            track04m.enableMorningTime = true;
            track04m.enableAfternoonTime = true;
            track04m.enableEveningTime = true;
            track04m.enableNightTime = false;
            track04m.timeMultiplier = 200;
            track04m.maxLaps = 3;
            track04m.music = "music_MidnightRide";
            track04m.ambience = "ambient_cityTraffic";
            track04m.Mirrored = true;
            track04m.LockedInTrial = true;
            SceneDefinition track05 = new SceneDefinition();
            track05.Name = "Average Joe's";
            track05.Filename = "Tracks/Track05";
            track05.MenuImageFilename = "textures/menu_trackselection_Track05";
            track05.splineRespawnDistance = 0;
            track05.maxCutDistance = 100;
            track05.enableSlowDownOutsideSpline = false;
            track05.kOutsideSplineHandicapIntensity = 3f;
            track05.enableSunnyWeather = true;
            track05.enableRainyWeather = false;
            track05.enableFoggyWeather = false;
            track05.enableCloudyWeather = false;
            track05.enableSnowyWeather = false;
            track05.enableMorningTime = false;
            track05.enableAfternoonTime = true;
            track05.enableEveningTime = false;
            track05.enableNightTime = false;
            // Average Joe's, Into The Bowling and Fabulous Box, with their mirrors, allow only
            // sunny weather and afternoon time, set disableSunShadow, and set timeMultiplier to 0
            // where the other tracks use 200.
            track05.disableSunShadow = true;
            track05.timeMultiplier = 0;
            track05.maxLaps = 3;
            track05.music = "music_BarnBeat";
            track05.ambience = "";
            track05.LockedInTrial = true;
            SceneDefinition track05m = new SceneDefinition();
            track05m.Name = "Average Joe's - Mirrored";
            track05m.Filename = "Tracks/Track05_mirrored";
            track05m.MenuImageFilename = "textures/menu_trackselection_Track05";
            track05m.splineRespawnDistance = 0;
            track05m.maxCutDistance = 100;
            track05m.enableSlowDownOutsideSpline = false;
            track05m.kOutsideSplineHandicapIntensity = 3f;
            track05m.enableSunnyWeather = true;
            track05m.enableRainyWeather = false;
            track05m.enableFoggyWeather = false;
            track05m.enableCloudyWeather = false;
            track05m.enableSnowyWeather = false;
            track05m.enableMorningTime = false;
            track05m.enableAfternoonTime = true;
            track05m.enableEveningTime = false;
            track05m.enableNightTime = false;
            track05m.disableSunShadow = true;
            track05m.timeMultiplier = 0;
            track05m.maxLaps = 3;
            track05m.music = "music_BarnBeat";
            track05m.ambience = "";
            track05m.Mirrored = true;
            track05m.LockedInTrial = true;
            SceneDefinition track08 = new SceneDefinition();
            track08.Name = "Sunny Beach";
            track08.Filename = "Tracks/Track08";
            track08.MenuImageFilename = "textures/menu_trackselection_Track08";
            track08.splineRespawnDistance = 0;
            track08.maxCutDistance = 100;
            track08.enableSlowDownOutsideSpline = true;
            track08.kOutsideSplineHandicapIntensity = 2.0f;
            track08.enableSunnyWeather = true;
            track08.enableRainyWeather = false;
            track08.enableFoggyWeather = false;
            track08.enableCloudyWeather = true;
            track08.enableSnowyWeather = false;
            track08.enableMorningTime = true;
            track08.enableAfternoonTime = true;
            track08.enableEveningTime = true;
            track08.enableNightTime = false;
            track08.timeMultiplier = 200;
            // Only the Sunny Beach definitions turn on debris emission and name a particle system.
            track08.enableDebrisEmission = true;
            track08.debrisParticleSystem = "particles/emitter_sand";
            track08.maxLaps = 3;
            track08.music = "music_JungleRun";
            track08.ambience = "ambient_oceanWave";
            track08.LockedInTrial = true;
            SceneDefinition track08r = new SceneDefinition();
            track08r.Name = "Sunny Beach - Reversed";
            track08r.Filename = "Tracks/Track08";
            track08r.MenuImageFilename = "textures/menu_trackselection_Track08";
            track08r.splineRespawnDistance = 0;
            track08r.maxCutDistance = 100;
            track08r.enableSlowDownOutsideSpline = true;
            track08r.kOutsideSplineHandicapIntensity = 2.0f;
            track08r.enableSunnyWeather = true;
            track08r.enableRainyWeather = false;
            track08r.enableFoggyWeather = false;
            track08r.enableCloudyWeather = true;
            track08r.enableSnowyWeather = false;
            track08r.enableMorningTime = true;
            track08r.enableAfternoonTime = true;
            track08r.enableEveningTime = true;
            track08r.enableNightTime = false;
            track08r.timeMultiplier = 200;
            track08r.enableDebrisEmission = true;
            track08r.debrisParticleSystem = "particles/emitter_sand";
            track08r.maxLaps = 3;
            track08r.music = "music_JungleRun";
            track08r.ambience = "ambient_oceanWave";
            track08r.LockedInTrial = true;
            track08r.Reversed = true;
            SceneDefinition track08m = new SceneDefinition();
            track08m.Name = "Sunny Beach - Mirrored";
            track08m.Filename = "Tracks/Track08_mirrored";
            track08m.MenuImageFilename = "textures/menu_trackselection_Track08";
            track08m.splineRespawnDistance = 0;
            track08m.maxCutDistance = 100;
            track08m.enableSlowDownOutsideSpline = true;
            track08m.kOutsideSplineHandicapIntensity = 2.0f;
            track08m.enableSunnyWeather = true;
            track08m.enableRainyWeather = false;
            track08m.enableFoggyWeather = false;
            track08m.enableCloudyWeather = true;
            track08m.enableSnowyWeather = false;
            track08m.enableMorningTime = true;
            track08m.enableAfternoonTime = true;
            track08m.enableEveningTime = true;
            track08m.enableNightTime = false;
            track08m.timeMultiplier = 200;
            track08m.enableDebrisEmission = true;
            track08m.debrisParticleSystem = "particles/emitter_sand";
            track08m.maxLaps = 3;
            track08m.music = "music_JungleRun";
            track08m.ambience = "ambient_oceanWave";
            track08m.Mirrored = true;
            track08m.LockedInTrial = true;
            SceneDefinition track09 = new SceneDefinition();
            track09.Name = "Into The Bowling";
            track09.Filename = "Tracks/Track09";
            track09.MenuImageFilename = "textures/menu_trackselection_Track09";
            track09.splineRespawnDistance = 0;
            track09.maxCutDistance = 100;
            track09.enableSlowDownOutsideSpline = false;
            track09.kOutsideSplineHandicapIntensity = 3f;
            track09.enableSunnyWeather = true;
            track09.enableRainyWeather = false;
            track09.enableFoggyWeather = false;
            track09.enableCloudyWeather = false;
            track09.enableSnowyWeather = false;
            track09.enableMorningTime = false;
            track09.enableAfternoonTime = true;
            track09.enableEveningTime = false;
            track09.enableNightTime = false;
            track09.disableSunShadow = true;
            track09.timeMultiplier = 0;
            track09.maxLaps = 3;
            track09.music = "music_OnTheRun2";
            track09.ambience = "ambient_bowlingAmbient";
            track09.LockedInTrial = true;
            SceneDefinition track09r = new SceneDefinition();
            track09r.Name = "Into The Bowling - Reversed";
            track09r.Filename = "Tracks/Track09";
            track09r.MenuImageFilename = "textures/menu_trackselection_Track09";
            track09r.splineRespawnDistance = 0;
            track09r.maxCutDistance = 100;
            track09r.enableSlowDownOutsideSpline = false;
            track09r.kOutsideSplineHandicapIntensity = 3f;
            track09r.enableSunnyWeather = true;
            track09r.enableRainyWeather = false;
            track09r.enableFoggyWeather = false;
            track09r.enableCloudyWeather = false;
            track09r.enableSnowyWeather = false;
            track09r.enableMorningTime = false;
            track09r.enableAfternoonTime = true;
            track09r.enableEveningTime = false;
            track09r.enableNightTime = false;
            track09r.disableSunShadow = true;
            track09r.timeMultiplier = 0;
            track09r.maxLaps = 3;
            track09r.music = "music_OnTheRun2";
            track09r.ambience = "ambient_bowlingAmbient";
            track09r.LockedInTrial = true;
            track09r.Reversed = true;
            SceneDefinition track09m = new SceneDefinition();
            track09m.Name = "Into The Bowling - Mirrored";
            track09m.Filename = "Tracks/Track09_mirrored";
            track09m.MenuImageFilename = "textures/menu_trackselection_Track09";
            track09m.splineRespawnDistance = 0;
            track09m.maxCutDistance = 100;
            track09m.enableSlowDownOutsideSpline = false;
            track09m.kOutsideSplineHandicapIntensity = 3f;
            track09m.enableSunnyWeather = true;
            track09m.enableRainyWeather = false;
            track09m.enableFoggyWeather = false;
            track09m.enableCloudyWeather = false;
            track09m.enableSnowyWeather = false;
            track09m.enableMorningTime = false;
            track09m.enableAfternoonTime = true;
            track09m.enableEveningTime = false;
            track09m.enableNightTime = false;
            track09m.disableSunShadow = true;
            track09m.timeMultiplier = 0;
            track09m.maxLaps = 3;
            track09m.music = "music_OnTheRun2";
            track09m.ambience = "ambient_bowlingAmbient";
            track09m.Mirrored = true;
            track09m.LockedInTrial = true;
            SceneDefinition track10 = new SceneDefinition();
            track10.Name = "Fabulous Box";
            track10.Filename = "Tracks/Track10";
            track10.MenuImageFilename = "textures/menu_trackselection_Track10";
            track10.splineRespawnDistance = 0;
            track10.maxCutDistance = 100;
            track10.enableSlowDownOutsideSpline = false;
            track10.kOutsideSplineHandicapIntensity = 3f;
            track10.enableSunnyWeather = true;
            track10.enableRainyWeather = false;
            track10.enableFoggyWeather = false;
            track10.enableCloudyWeather = false;
            track10.enableSnowyWeather = false;
            track10.enableMorningTime = false;
            track10.enableAfternoonTime = true;
            track10.enableEveningTime = false;
            track10.enableNightTime = false;
            track10.disableSunShadow = true;
            track10.timeMultiplier = 0;
            track10.maxLaps = 3;
            track10.music = "music_Affa";
            track10.ambience = "";
            track10.LockedInTrial = true;
            SceneDefinition track10r = new SceneDefinition();
            track10r.Name = "Fabulous Box - Reversed";
            track10r.Filename = "Tracks/Track10";
            track10r.MenuImageFilename = "textures/menu_trackselection_Track10";
            track10r.splineRespawnDistance = 0;
            track10r.maxCutDistance = 100;
            track10r.enableSlowDownOutsideSpline = false;
            track10r.kOutsideSplineHandicapIntensity = 3f;
            track10r.enableSunnyWeather = true;
            track10r.enableRainyWeather = false;
            track10r.enableFoggyWeather = false;
            track10r.enableCloudyWeather = false;
            track10r.enableSnowyWeather = false;
            track10r.enableMorningTime = false;
            track10r.enableAfternoonTime = true;
            track10r.enableEveningTime = false;
            track10r.enableNightTime = false;
            track10r.disableSunShadow = true;
            track10r.timeMultiplier = 0;
            track10r.maxLaps = 3;
            track10r.music = "music_Affa";
            track10r.ambience = "";
            track10r.LockedInTrial = true;
            track10r.Reversed = true;
            SceneDefinition track10m = new SceneDefinition();
            track10m.Name = "Fabulous Box - Mirrored";
            track10m.Filename = "Tracks/Track10_mirrored";
            track10m.MenuImageFilename = "textures/menu_trackselection_Track10";
            track10m.splineRespawnDistance = 0;
            track10m.maxCutDistance = 100;
            track10m.enableSlowDownOutsideSpline = false;
            track10m.kOutsideSplineHandicapIntensity = 3f;
            track10m.enableSunnyWeather = true;
            track10m.enableRainyWeather = false;
            track10m.enableFoggyWeather = false;
            track10m.enableCloudyWeather = false;
            track10m.enableSnowyWeather = false;
            track10m.enableMorningTime = false;
            track10m.enableAfternoonTime = true;
            track10m.enableEveningTime = false;
            track10m.enableNightTime = false;
            track10m.disableSunShadow = true;
            track10m.timeMultiplier = 0;
            track10m.maxLaps = 3;
            track10m.music = "music_Affa";
            track10m.ambience = "";
            track10m.Mirrored = true;
            track10m.LockedInTrial = true;

            // Add scenes
            sceneDefinitions.Add(track01);
            // The order adds each original track and then its mirror, so originals land at even
            // indexes 0 to 12 and mirrors at odd indexes 1 to 13; track04m, for example, is at
            // index 5. Changing this order moves the time-attack save slots those tracks map to in
            // UpdateAchievements.
            sceneDefinitions.Add(track01m);
            sceneDefinitions.Add(track02);
            sceneDefinitions.Add(track02m);
            sceneDefinitions.Add(track04);
            sceneDefinitions.Add(track04m);
            sceneDefinitions.Add(track05);
            sceneDefinitions.Add(track05m);
            sceneDefinitions.Add(track08);
            sceneDefinitions.Add(track08m);
            sceneDefinitions.Add(track09);
            sceneDefinitions.Add(track09m);
            sceneDefinitions.Add(track10);
            sceneDefinitions.Add(track10m);
 
            // Seven originals. This count is the target for AchievementBattlecar's time-attack
            // check and AchievementAllBlack's gold-cup check.
            originalSceneDefinitions.Add(track01);
            originalSceneDefinitions.Add(track02);
            originalSceneDefinitions.Add(track04);
            originalSceneDefinitions.Add(track05);
            originalSceneDefinitions.Add(track08);
            originalSceneDefinitions.Add(track09);
            originalSceneDefinitions.Add(track10);

            // Seven mirrors. This count is the target for AchievementShoppingcar and
            // AchievementGoldy.
            mirroredSceneDefinitions.Add(track01m);
            mirroredSceneDefinitions.Add(track02m);
            mirroredSceneDefinitions.Add(track04m);
            mirroredSceneDefinitions.Add(track05m);
            mirroredSceneDefinitions.Add(track08m);
            mirroredSceneDefinitions.Add(track09m);
            mirroredSceneDefinitions.Add(track10m);
        }

        /// <summary>
        /// Trial mode is checked first, so a car marked LockedInTrial is locked in trial mode
        /// whatever the achievements. Outside trial mode only the achievement locks in
        /// IsStillLocked apply.
        /// </summary>
        public bool IsLocked(CarDefinition def)
        {
            // Check lock in trial mode
            if(Globals.IsTrialMode && def.LockedInTrial) return true;
            // Check if still locked
            if(IsStillLocked(def)) return true;
            return false;
        }

        /// <summary>
        /// Returns true when any rule matches, so one car can be held by two rules. A GOLDY Royal
        /// Car, for example, needs both AchievementRoyalcar and AchievementGoldy. String comparison
        /// with == is ordinal and case-sensitive.
        /// </summary>
        public bool IsStillLocked(CarDefinition def)
        {
            // Check if still locked
            if (!this.SavedGame.AchievementRoyalcar && def.ModelName == "Royal Car") return true;
            // The first check reads this instance's SavedGame and the checks from here on read
            // Globals.gameManager.SavedGame.
            if (!Globals.gameManager.SavedGame.AchievementBattlecar && def.ModelName == "Battlecar Galactica") return true;
            if (!Globals.gameManager.SavedGame.AchievementShoppingcar && def.ModelName == "Shopping Kart") return true;
            // These two rules match the colour name rather than the model, so they lock the ALL
            // BLACK and GOLDY variants of all six models.
            if (!Globals.gameManager.SavedGame.AchievementAllBlack && def.VersionName == "ALL BLACK") return true;
            if (!Globals.gameManager.SavedGame.AchievementGoldy && def.VersionName == "GOLDY") return true;
            return false;
        }

        /// <summary>
        /// A track is locked in trial mode if it is LockedInTrial. Otherwise only mirrored tracks
        /// can be locked, until AchievementMirroredCup is set; original tracks outside trial mode
        /// are always open.
        /// </summary>
        public bool IsLocked(SceneDefinition def)
        {
            // Check lock in trial mode
            if (Globals.IsTrialMode && def.LockedInTrial) return true;
            // Check mirrored track
            if (def.Mirrored && !this.SavedGame.AchievementMirroredCup) return true;

            return false;
        }

        /// <summary>
        /// Checks each achievement that is not yet earned against the finished race and sets its
        /// flag in SavedGame. No flag is ever cleared here, and several can be set in one call. The
        /// return value tells the caller whether anything changed, for example so it can decide to
        /// save. The flags are only changed in memory; nothing is written to storage here.
        /// </summary>
        public bool UpdateAchievements(GameContext GameContext, RaceContext RaceContext, PlayerDefinition player)
        {
            // Stays false unless at least one check below sets a new flag.
            bool updated = false;
            // Race completed gold cup classic mode mirrored track -> the royal car
            if (!this.SavedGame.AchievementRoyalcar && GameContext.Definition.GameMode == GameMode.MirroredTournament && GameContext.IsCompleted && GameContext.GetTournamentRanking(player) == 0)
            {
                // Set after a completed MirroredTournament with a tournament ranking of 0, which
                // the comment above treats as the gold cup.
                this.SavedGame.AchievementRoyalcar = true;
                updated = true;
            }

            // Completed all original tracks on time attack -> Battlecar Galactica
            if (!this.SavedGame.AchievementBattlecar && GameContext.Definition.GameMode == GameMode.TimeAttack && RaceContext.Definition.Completed)
            {
                // This check looks at the stored time-attack data of every original track, not
                // only the one just raced. Once six tracks are done, finishing the seventh in time
                // attack triggers the unlock.
                int numCompleted = 0;
                foreach (SceneDefinition def in this.originalSceneDefinitions)
                {
                    // The track's position in sceneDefinitions is the slot index in
                    // timeAttackSaveData, so that array must have a slot for every one of the 14
                    // scene entries.
                    int index = this.sceneDefinitions.IndexOf(def);
                    // The && chain short-circuits, so a null slot, a null ghost list or an empty
                    // list stops before the next access. A track counts only when its first ghost
                    // exists and is not a staff ghost.
                    if ((this.SavedGame.timeAttackSaveData[index] != null) && (this.SavedGame.timeAttackSaveData[index].ghosts != null) && (this.SavedGame.timeAttackSaveData[index].ghosts.Count > 0) && (this.SavedGame.timeAttackSaveData[index].ghosts[0].IsStaff == false))
                    {
                        numCompleted++;
                    }
                }
                // The count must equal the list size exactly: with 6 of 7 originals counted, the
                // flag stays unset until a later time-attack race completes the last one.
                if(numCompleted == this.originalSceneDefinitions.Count)
                {
                    this.SavedGame.AchievementBattlecar = true;
                    updated = true;
                }
            }

            // Completed all mirrored tracks on time attack -> Shopping cart
            if (!this.SavedGame.AchievementShoppingcar && GameContext.Definition.GameMode == GameMode.TimeAttack && RaceContext.Definition.Completed)
            {
                // Same count as the Battlecar check, run over the seven mirrored tracks, whose
                // slots are the odd indexes of sceneDefinitions.
                int numCompleted = 0;
                foreach (SceneDefinition def in this.mirroredSceneDefinitions)
                {
                    int index = this.sceneDefinitions.IndexOf(def);
                    if ((this.SavedGame.timeAttackSaveData[index] != null) && (this.SavedGame.timeAttackSaveData[index].ghosts != null) && (this.SavedGame.timeAttackSaveData[index].ghosts.Count > 0) && (this.SavedGame.timeAttackSaveData[index].ghosts[0].IsStaff == false))
                    {
                        numCompleted++;
                    }
                }
                if (numCompleted == this.mirroredSceneDefinitions.Count)
                {
                    this.SavedGame.AchievementShoppingcar = true;
                    updated = true;
                }
            }

            // Race completed gold cup classic mode -> the mirrored track
            if (!this.SavedGame.AchievementMirroredCup && GameContext.Definition.GameMode == GameMode.Tournament && GameContext.IsCompleted && GameContext.GetTournamentRanking(player) == 0)
            {
                // Winning the classic Tournament with ranking 0 sets the flag that IsLocked uses
                // to open every mirrored track.
                this.SavedGame.AchievementMirroredCup = true;
                updated = true;
            }

            // Gold on every classic track -> Black car
            if (!this.SavedGame.AchievementAllBlack && GameContext.Definition.GameMode == GameMode.Tournament && GameContext.IsCompleted && player.GoldCups == this.originalSceneDefinitions.Count)
            {
                // Requires player.GoldCups to equal the number of original tracks, 7, at the end
                // of a completed Tournament; any other count, higher or lower, does not unlock.
                this.SavedGame.AchievementAllBlack = true;
                updated = true;
            }

            // Gold on every mirrored track -> Goldy car
            if (!this.SavedGame.AchievementGoldy && GameContext.Definition.GameMode == GameMode.MirroredTournament && GameContext.IsCompleted && player.GoldCups == this.mirroredSceneDefinitions.Count)
            {
                // Same rule for a completed MirroredTournament, compared against the mirrored
                // track count, which is also 7.
                this.SavedGame.AchievementGoldy = true;
                updated = true;
            }

            // Done
            return updated;
        }
    }
}
