/*
 * Holds the persisted game state and stores it in a single binary file, gamedata.bin, inside a
 * storage container. The state covers top-10 tournament tables for normal and mirrored cups, a
 * ghost table for each scene, achievement flags and option settings. Each item type writes its
 * fields in a fixed order, and its ReadData must read them back in exactly that order. The stream
 * starts with a version integer. Ranking tables are kept sorted by their CompareOperator and
 * trimmed to 10 on every insert. Save and Load open the container, file and writer or reader one
 * step at a time, then close each in its own try block.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Game.SceneManagement;
using static Game.GameManagement.GhostRecorder;
using Game.AiManagement;
#endregion

namespace Game.GameManagement
{   
    /// <summary>
    /// One row of a tournament top-10 table, holding cup counts, total time, car and player
    /// identity.
    /// </summary>
    public class TournamentSaveItem
    {
        public float TotalTime;
        public int GoldCups;
        public int SilverCups;
        public int BronzeCups;
        public int CarDefinitionIndex;
        public string GamerTag;
        public bool IsStaff;
        public DateTime Date;

        public TournamentSaveItem() { }

        /// <summary>
        /// The copy requires a non-null GamerTag because Clone is called on it; for a string, Clone
        /// yields the same immutable instance.
        /// </summary>
        public TournamentSaveItem(TournamentSaveItem copy)
        {
            TotalTime   = copy.TotalTime;
            GoldCups    = copy.GoldCups;
            SilverCups  = copy.SilverCups;
            BronzeCups  = copy.BronzeCups;
            CarDefinitionIndex = copy.CarDefinitionIndex;
            GamerTag    = copy.GamerTag.Clone() as String;
            IsStaff     = copy.IsStaff;
            Date        = copy.Date;
        }

        /// <summary>
        /// CarDefinitionIndex is -1 when the car definition is not in the manager's list. IsStaff
        /// keeps its default of false.
        /// </summary>
        public TournamentSaveItem(PlayerDefinition def)
        {
            TotalTime   = def.TotalTime;
            GoldCups    = def.GoldCups;
            SilverCups  = def.SilverCups;
            BronzeCups  = def.BronzeCups;
            CarDefinitionIndex = Globals.gameManager.carDefinitions.IndexOf(def.CarDefinition);
            GamerTag    = def.Profile != null ? def.Profile.gamer.Gamertag : "Unknown player";
            Date        = DateTime.Now;
        }

        /// <summary>
        /// The date is split into six integers, so milliseconds and DateTime.Kind are not stored.
        /// ReadData must read the fields in this same order.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(GamerTag);
            writer.Write(IsStaff);
            writer.Write(CarDefinitionIndex);
            writer.Write(GoldCups);
            writer.Write(SilverCups);
            writer.Write(BronzeCups);
            writer.Write(TotalTime);
            writer.Write(Date.Year);
            writer.Write(Date.Month);
            writer.Write(Date.Day);
            writer.Write(Date.Hour);
            writer.Write(Date.Minute);
            writer.Write(Date.Second);
        }

        public void ReadData(BinaryReader reader)
        {
            GamerTag            = reader.ReadString();
            IsStaff             = reader.ReadBoolean();
            CarDefinitionIndex  = reader.ReadInt32();
            GoldCups            = reader.ReadInt32();
            SilverCups          = reader.ReadInt32();
            BronzeCups          = reader.ReadInt32();
            TotalTime           = reader.ReadSingle();
            // C# evaluates arguments left to right, so the six reads map to year, month, day,
            // hour, minute and second in the order they were written.
            Date                = new DateTime(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                       reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        /// <summary>
        /// TOP 10 comparison function
        /// </summary>
        /// <param name="a">TournamentSaveItem</param>
        /// <param name="b">TournamentSaveItem</param>
        public static int CompareOperator(TournamentSaveItem a, TournamentSaveItem b)
        {
            // Ordering puts more gold first, then more silver, then more bronze, then lower total
            // time, then earlier date. For example, with gold tied at 2, a player with 1 silver
            // sorts before one with 0 (the result is 1 when b has more).
            if      (a.GoldCups     > b.GoldCups)   return -1;
            else if (a.GoldCups     < b.GoldCups)   return 1 ;

            if      (a.SilverCups   > b.SilverCups) return -1;
            else if (a.SilverCups   < b.SilverCups) return 1 ;

            if      (a.BronzeCups   > b.BronzeCups) return -1;
            else if (a.BronzeCups   < b.BronzeCups) return 1 ;

            if      (a.TotalTime    < b.TotalTime)  return -1;
            else if (a.TotalTime    > b.TotalTime)  return 1 ;

            if      (a.Date         < b.Date)       return -1;
            else if (a.Date         > b.Date)       return 1 ;

            return 0;
        }
    }

    /// <summary>
    /// One row of a scene's time-attack table, with optional replay frames for drawing a ghost.
    /// </summary>
    public class GhostSaveItem
    {
        public int      CarDefinitionIndex;
        public String   GamerTag;
        public bool     IsStaff;
        public float    TotalTime;
        public float    BestTime;
        public DateTime Date;    

        /// <summary>
        /// Time and Transforms are parallel arrays, indexed by recorded frame. Either both are set
        /// with equal length or both are null.
        /// </summary>
        public Single[]     Time;
        public Transform[]  Transforms;

        public GhostSaveItem() { }

        public GhostSaveItem(GhostSaveItem copy)
        {
            CarDefinitionIndex  = copy.CarDefinitionIndex;
            GamerTag            = copy.GamerTag.Clone() as String;
            IsStaff             = copy.IsStaff;
            TotalTime           = copy.TotalTime;
            BestTime            = copy.BestTime;
            Date                = copy.Date;
            // Only Time is tested, so a copy with Time set also needs Transforms set. Because
            // Transform is a value type, Clone copies the element values.
            if (copy.Time != null)
            {
                Time = copy.Time.Clone() as Single[];
                Transforms = copy.Transforms.Clone() as Transform[];
            }
        }

        public GhostSaveItem(PlayerDefinition playerDefinition, 
                             float i_totalTime, float i_bestTime,
                             List<GhostData> timeAttackDatas)
        {
            TotalTime           = i_totalTime;
            BestTime            = i_bestTime;
            Date                = DateTime.Now;
            CarDefinitionIndex  = Globals.gameManager.carDefinitions.IndexOf(playerDefinition.CarDefinition);
            GamerTag            = playerDefinition.Profile != null ? playerDefinition.Profile.gamer.Gamertag : "Unknown player";

            // When no recorded data is passed, the arrays stay null and the item carries no
            // replay.
            if (timeAttackDatas != null)
            {
                Time = new Single[timeAttackDatas.Count];
                Transforms = new Transform[timeAttackDatas.Count];

                for (int i = 0; i < timeAttackDatas.Count; i++)
                {
                    Time[i]       = timeAttackDatas[i].time;
                    Transforms[i] = timeAttackDatas[i].transform;
                }
            }
        }

        /// <summary>
        /// TOP 10 comparison function
        /// </summary>
        /// <param name="a">GhostSaveItem</param>
        /// <param name="b">GhostSaveItem</param>
        public static int CompareOperator(GhostSaveItem a, GhostSaveItem b)
        {
            // Ordering puts lower total time first, then lower best time, then earlier date.
            if      (a.TotalTime    < b.TotalTime)  return -1;
            else if (a.TotalTime    > b.TotalTime)  return 1 ;

            if      (a.BestTime     < b.BestTime)   return -1;
            else if (a.BestTime     > b.BestTime)   return 1 ;

            if      (a.Date         < b.Date)       return -1;
            else if (a.Date         > b.Date)       return 1 ;

            return 0;
        }

        public void WriteData(BinaryWriter writer)
        {
            writer.Write(TotalTime);
            writer.Write(BestTime);
            writer.Write(CarDefinitionIndex);
            writer.Write(GamerTag);
            writer.Write(IsStaff);
            writer.Write(Date.Year);
            writer.Write(Date.Month);
            writer.Write(Date.Day);
            writer.Write(Date.Hour);
            writer.Write(Date.Minute);
            writer.Write(Date.Second);
            // Each frame takes eight singles (time, position XYZ, rotation XYZW), so 32 bytes.
            // Having no replay is written as a frame count of 0.
            if (Time != null)
            {
                writer.Write(Time.Length);
                for (int i = 0; i < Time.Length; i++ )
                {
                    writer.Write(Time[i]);
                    writer.Write(Transforms[i].Position.X);
                    writer.Write(Transforms[i].Position.Y);
                    writer.Write(Transforms[i].Position.Z);
                    writer.Write(Transforms[i].Rotation.X);
                    writer.Write(Transforms[i].Rotation.Y);
                    writer.Write(Transforms[i].Rotation.Z);
                    writer.Write(Transforms[i].Rotation.W);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        public void ReadData(BinaryReader reader)
        {
            TotalTime           = reader.ReadSingle();
            BestTime            = reader.ReadSingle();
            CarDefinitionIndex  = reader.ReadInt32();
            GamerTag            = reader.ReadString();
            IsStaff             = reader.ReadBoolean();
            Date                = new DateTime(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                       reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

            int repLen = reader.ReadInt32();
            // A count of 0 leaves both arrays null, so an empty replay array reads back as null.
            if (repLen != 0)
            {
                Time        = new Single[repLen];
                Transforms  = new Transform[repLen];

                for (int i = 0; i < Time.Length; i++ )
                {
                    Time[i] = reader.ReadSingle();
                    // Assigning members directly on freshly allocated array slots works only
                    // because Transform is a value type.
                    Transforms[i].Position = new Microsoft.Xna.Framework.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    Transforms[i].Rotation = new Microsoft.Xna.Framework.Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }
            }
        }

        public void RemoveReplayData()
        {
            Time       = null;
            Transforms = null;
        }
    }

    /// <summary>
    /// A scene's time-attack ranking, holding up to 10 ghosts after each ProcessData.
    /// </summary>
    public class TimeAttackSaveItem
    {
        public List<GhostSaveItem> ghosts;

        public TimeAttackSaveItem()
        {
            ghosts = new List<GhostSaveItem>();
        }

        public TimeAttackSaveItem(TimeAttackSaveItem copy)
        {
            ghosts = new List<GhostSaveItem>(copy.ghosts.Count);
            foreach (GhostSaveItem item in copy.ghosts)
            {
                GhostSaveItem newItem = new GhostSaveItem(item);
                ghosts.Add(newItem);
            }
        }

        /// <summary>
        /// Adds the new ghost, sorts, keeps the best 10 and strips replay data from all but the
        /// best one, so only rank 0 can be replayed. The return value is the new ghost's index, or
        /// -1 if trimming removed it. For example, with 10 ghosts already stored, a new one that
        /// sorts 11th is dropped and -1 is returned. A new best ghost takes the replay, and the
        /// previous leader loses its own.
        /// </summary>
        public int ProcessData(PlayerDefinition playerDefinition, 
                               float i_totalTime, float i_bestTime, 
                               List<GhostData> timeAttackDatas)
        {
            GhostSaveItem newGhost = new GhostSaveItem(playerDefinition, i_totalTime, i_bestTime, timeAttackDatas);
            ghosts.Add(newGhost);
            ghosts.Sort(GhostSaveItem.CompareOperator);
            if(ghosts.Count > 10)
                ghosts.RemoveRange(10, ghosts.Count - 10);

            for(int i = 1; i < ghosts.Count; ++i)
                ghosts[i].RemoveReplayData();

            return ghosts.IndexOf(newGhost);
        }

        public void WriteData(BinaryWriter writer)
        {
            writer.Write(ghosts.Count);
            foreach (GhostSaveItem item in ghosts)
            {
                item.WriteData(writer);
            }
        }

        /// <summary>
        /// Replaces the list entirely with the count and ghosts read from the stream.
        /// </summary>
        public void ReadData(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            ghosts = new List<GhostSaveItem>(count);
            for (int i = 0; i < count; i++)
            {
                GhostSaveItem ghost = new GhostSaveItem();
                ghost.ReadData(reader);
                ghosts.Add(ghost);
            }
        }
    }

    /// <summary>
    /// Root of all persisted data. It is deep-copied through the copy constructor and written or
    /// read through WriteData and ReadData.
    /// </summary>
    public class SavedGame
    {
        //SavedGame FILE STRUCTURE RULES:
        //After adding more save data fields:
        //  change the savegame_version,
        //  save the new fields in WriteData,
        //  read the new fields in ReadData,
        //  if the ReadData checks the version ->
        //    set the apropriate defaults for older savegame files !!! need to do this when 
        //    changing things in the reader as well to be backward compatible !!!
        //

        private const int savegame_version = 7;
        public List<TournamentSaveItem> tournamentSaveData;
        public List<TournamentSaveItem> mirroredTournamentSaveData;
        /// <summary>
        /// The array has one entry per scene definition, and the array index equals the scene's
        /// index in Globals.gameManager.sceneDefinitions.
        /// </summary>
        public TimeAttackSaveItem[] timeAttackSaveData;  //one for each scene

        // Achievements
        public bool AchievementRoyalcar     ;
        public bool AchievementBattlecar    ;
        public bool AchievementShoppingcar  ;
        public bool AchievementMirroredCup  ;
        public bool AchievementAllBlack     ;
        public bool AchievementGoldy        ;

        public bool RumbleEnabled;
        public int SoundVolume;
        public int MusicVolume;
        public int SensibilityLevel;
        public float Brightness;
        public float Contrast;
        public float Saturation;
        public float Hue;

        /// <summary>
        /// Every scene gets an empty table, and options start at their default values.
        /// </summary>
        public SavedGame()
        {
            tournamentSaveData = new List<TournamentSaveItem>();
            mirroredTournamentSaveData = new List<TournamentSaveItem>();
            timeAttackSaveData = new TimeAttackSaveItem[Globals.gameManager.sceneDefinitions.Count];
            for (int i = 0; i < timeAttackSaveData.Length; i++ )
                timeAttackSaveData[i] = new TimeAttackSaveItem();
            RumbleEnabled = true;
            SoundVolume = 100;
            MusicVolume = 100;
            SensibilityLevel = 0;
            Brightness = 1.0f;
            Contrast = 1.0f;
            Saturation = 0;
            Hue = 0;
        }

        /// <summary>
        /// Deep Copy
        /// </summary>
        public SavedGame(SavedGame copy)
        {
            // Deep copy: each tournament row and each scene table is rebuilt through its own copy
            // constructor.
            tournamentSaveData = new List<TournamentSaveItem>(copy.tournamentSaveData.Count);
            foreach(TournamentSaveItem item in copy.tournamentSaveData)
            {
                TournamentSaveItem newItem = new TournamentSaveItem(item);
                tournamentSaveData.Add(newItem);
            }

            mirroredTournamentSaveData = new List<TournamentSaveItem>(copy.mirroredTournamentSaveData.Count);
            foreach(TournamentSaveItem item in copy.mirroredTournamentSaveData)
            {
                TournamentSaveItem newItem = new TournamentSaveItem(item);
                mirroredTournamentSaveData.Add(newItem);
            }

            timeAttackSaveData = new TimeAttackSaveItem[copy.timeAttackSaveData.Length];
            for(int i = 0; i < copy.timeAttackSaveData.Length; i++)
                timeAttackSaveData[i] = new TimeAttackSaveItem(copy.timeAttackSaveData[i]);

            AchievementRoyalcar    = copy.AchievementRoyalcar;
            AchievementBattlecar   = copy.AchievementBattlecar;
            AchievementShoppingcar = copy.AchievementShoppingcar;
            AchievementMirroredCup = copy.AchievementMirroredCup;
            AchievementAllBlack    = copy.AchievementAllBlack;
            AchievementGoldy       = copy.AchievementGoldy;

            RumbleEnabled   = copy.RumbleEnabled;
            SoundVolume     = copy.SoundVolume;
            MusicVolume     = copy.MusicVolume;
            SensibilityLevel= copy.SensibilityLevel;
            Brightness      = copy.Brightness;
            Contrast        = copy.Contrast;
            Saturation      = copy.Saturation;
            Hue             = copy.Hue;
        }

        #region File Operations

        /// <summary>
        /// A player with no cups at all is not recorded. Otherwise the row is inserted, the list is
        /// re-sorted and cut back to the best 10.
        /// </summary>
        public void UpdateTournamentData(PlayerDefinition def)
        {
            //i don't save dead meat :)
            if(def.GoldCups == 0 && def.SilverCups == 0 && def.BronzeCups == 0)
                return;

            TournamentSaveItem newItem = new TournamentSaveItem(def);
            tournamentSaveData.Add(newItem);
            tournamentSaveData.Sort(TournamentSaveItem.CompareOperator);
            if(tournamentSaveData.Count > 10)//for top 10
                tournamentSaveData.RemoveRange(10, tournamentSaveData.Count - 10);
        }

        /// <summary>
        /// Same as UpdateTournamentData, but on the mirrored-cup table.
        /// </summary>
        public void UpdateMirroredTournamentData(PlayerDefinition def)
        {
            //i don't save dead meat :)
            if(def.GoldCups == 0 && def.SilverCups == 0 && def.BronzeCups == 0)
                return;

            TournamentSaveItem newItem = new TournamentSaveItem(def);
            mirroredTournamentSaveData.Add(newItem);
            mirroredTournamentSaveData.Sort(TournamentSaveItem.CompareOperator);
            if(mirroredTournamentSaveData.Count > 10)//for top 10
                mirroredTournamentSaveData.RemoveRange(10, mirroredTournamentSaveData.Count - 10);
        }

        /// <summary>
        /// returns the rank of the new ghost, 0 if first rank.. if -1, the ghost isnt in the top 10
        /// </summary>
        public int ProcessTimeAttackData(SceneDefinition sceneDefinition, 
                                         PlayerDefinition playerDefinition,
                                         float i_totalTime, float i_bestTime,
                                         List<GhostData> timeAttackDatas)
        {
            // The scene must be in the manager's list; an index of -1 would throw when used on the
            // array.
            int sceneIndex = Globals.gameManager.sceneDefinitions.IndexOf(sceneDefinition);
            return timeAttackSaveData[sceneIndex].ProcessData(playerDefinition, i_totalTime, i_bestTime, timeAttackDatas);
        }

        /// <summary>
        /// The order here is the file format: version, the two tournament tables, the scene tables,
        /// the achievements, then the options. Any exception turns into a false return.
        /// </summary>
        public bool WriteData(StorageContainer container, BinaryWriter writer)
        {
            int version = savegame_version;

            try
            {
                writer.Write(version);            

                writer.Write(tournamentSaveData.Count);
                foreach (TournamentSaveItem item in tournamentSaveData)
                {
                    item.WriteData(writer);
                }

                writer.Write(mirroredTournamentSaveData.Count);
                foreach (TournamentSaveItem item in mirroredTournamentSaveData)
                {
                    item.WriteData(writer);
                }

                writer.Write(timeAttackSaveData.Length);
                for (int i = 0; i < timeAttackSaveData.Length; i++)
                {
                    // Each present scene writes true, then its index, then its table. A null entry
                    // writes only false.
                    if (timeAttackSaveData[i] != null)
                    {
                        writer.Write(true);
                        writer.Write(i);
                        timeAttackSaveData[i].WriteData(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                }

                // Achievements
                writer.Write(AchievementRoyalcar   );
                writer.Write(AchievementBattlecar  );
                writer.Write(AchievementShoppingcar);
                writer.Write(AchievementMirroredCup);
                writer.Write(AchievementAllBlack   );
                writer.Write(AchievementGoldy      );

                writer.Write(RumbleEnabled);
                writer.Write(SoundVolume);
                writer.Write(MusicVolume);
                writer.Write(SensibilityLevel);
                writer.Write(Brightness);
                writer.Write(Contrast);
                writer.Write(Saturation);
                writer.Write(Hue);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fields are read in WriteData's order. A short or corrupt stream throws midway, leaving
        /// the fields read so far replaced, and Load catches that exception.
        /// </summary>
        public bool ReadData(BinaryReader reader)
        {
            int version = reader.ReadInt32();
            
            int tournamentsCount = reader.ReadInt32();
            tournamentSaveData = new List<TournamentSaveItem>(tournamentsCount);
            for (int i = 0; i < tournamentsCount; i++)
            {
                TournamentSaveItem item = new TournamentSaveItem();
                item.ReadData(reader);
                tournamentSaveData.Add(item);
            }

            int mirroredTournamentsCount = reader.ReadInt32();
            mirroredTournamentSaveData = new List<TournamentSaveItem>(mirroredTournamentsCount);
            for (int i = 0; i < mirroredTournamentsCount; i++)
            {
                TournamentSaveItem item = new TournamentSaveItem();
                item.ReadData(reader);
                mirroredTournamentSaveData.Add(item);
            }

            
            int sceneCount = reader.ReadInt32();
            for (int i = 0; i < sceneCount; i++)
            {
                if (reader.ReadBoolean())
                {
                    // The scene index comes from the file and is applied to the existing array.
                    // Scenes absent from the file keep their current tables.
                    int sceneIndex = reader.ReadInt32();
                    timeAttackSaveData[sceneIndex] = new TimeAttackSaveItem();
                    timeAttackSaveData[sceneIndex].ReadData(reader);
                }
            }

            // Achievements
            AchievementRoyalcar    = reader.ReadBoolean();
            AchievementBattlecar   = reader.ReadBoolean();
            AchievementShoppingcar = reader.ReadBoolean();
            AchievementMirroredCup = reader.ReadBoolean();
            AchievementAllBlack    = reader.ReadBoolean();
            AchievementGoldy       = reader.ReadBoolean();

            RumbleEnabled = reader.ReadBoolean();
            SoundVolume = reader.ReadInt32();
            MusicVolume = reader.ReadInt32();
            SensibilityLevel = reader.ReadInt32();
            Brightness = reader.ReadSingle();
            Contrast = reader.ReadSingle();
            Saturation = reader.ReadSingle();
            Hue = reader.ReadSingle();

            // Files of version 6 have their SensibilityLevel reset to 0 after reading.
            if(version == 6)
            {
                SensibilityLevel = 0;
            }

            return true;
        }

        /// <summary>
        /// Saves game
        /// </summary>
        public bool Save(StorageDevice device)
        {
            StorageContainer container  = null;
            FileStream fileStream  = null;
            BinaryWriter writer    = null;
            
            String fileName = null;
            
            bool ret = true;

            try
            {
                //make sure the device is not null!
                if (device == null || !device.IsConnected) ret = false;

                //open container for "read/write/create" access
                if (ret)
                {
                    container = 
                        device.OpenContainer(Globals.GameName);
                    ret &= container != null;
                }

                //create the savegame and open the binary writer
                if (ret)
                {
                    fileName = Path.Combine(container.Path, "gamedata.bin");
                    
                    fileStream =
                        File.Open(fileName, FileMode.Create, FileAccess.Write);
                    ret &= fileStream != null;
                }

                //create the writer
                if (ret)
                {
                    writer = new BinaryWriter(fileStream);
                    ret &= writer != null;
                }

                //save the savegame data
                if (ret)
                {
                    ret &= WriteData(container, writer);
                }
            }
            catch (Exception) //destroy everything on exceptions
            {
                ret = false;
            }

            // Writer, stream and container are closed in separate try blocks, so a failure in one
            // still lets the later ones run. Any such failure makes the result false.
            try
            {
                //destroy the objects
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            
            try
            {
                //destroy the objects
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            
            try
            {
                //destroy the objects
                if (container != null)
                {
                    container.Dispose();
                    container = null;
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Loads game
        /// </summary>
        public bool Load(StorageDevice device, out int error)
        {
            StorageContainer container  = null;
            FileStream fileStream  = null;
            BinaryReader reader    = null;
            
            String fileName = null;

            bool ret = true;
            error = 0;

            try
            {
                //make sure the device is not null!
                if (device == null || !device.IsConnected) ret = false;

                //open the container
                if (ret)
                {
                    container = 
                        device.OpenContainer(Globals.GameName);
                    ret &= container != null;
                    error = ret ? 0 : 1;
                }

                //test the existance of the file
                if(ret)
                {
                    fileName = Path.Combine(container.Path, "gamedata.bin");
                    // A missing file stops the load before anything is opened for reading.
                    ret &= File.Exists(fileName);
                    error = ret ? 0 : 2;
                }

                //open the savegame for reading
                if (ret)
                {
                    fileStream =
                        File.Open(fileName, FileMode.Open, FileAccess.Read);
                    ret &= fileStream != null;
                    error = ret ? 0 : 3;
                }

                //create the reader
                if (ret)
                {
                    reader = new BinaryReader(fileStream);
                    ret &= reader != null;
                    error = ret ? 0 : 4;
                }

                //load the savegame data
                if (ret)
                {
                    // ReadData overwrites this object's fields in place, so a load that fails
                    // partway can leave some fields already replaced.
                    ret &= ReadData(reader);
                    error = ret ? 0 : 5;
                }
            }
            catch (Exception) //destroy everything on exceptions
            {
                ret = false;
                error = -1;
            }
            
            try
            {
                //destroy the objects
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
            catch (Exception)
            {
                ret = false;
                error = -1;
            }

            try
            {
                //destroy the objects
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
            catch (Exception)
            {
                ret = false;
                error = -1;
            }
            
            try
            {
                //destroy the objects
                if (container != null)
                {
                    container.Dispose();
                    container = null;
                }
            }
            catch (Exception)
            {
                ret = false;
                error = -1;
            }

            return ret;
        } 
        #endregion
    }
}
