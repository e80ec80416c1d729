/*
 * Reads the built-in staff ghost laps from compiled content into a new SavedGame. Each record
 * gives a scene, a car, a sample count and a best time, followed by lists of objective times,
 * positions and rotations. These become parallel arrays on a ghost marked as staff and filed under
 * that scene's time-attack data.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Game.SceneManagement;

namespace Game.GameManagement
{
    public class SavedGameReader : ContentTypeReader<SavedGame>
    {
        protected override SavedGame Read(ContentReader input, SavedGame existingInstance)
        {
            SavedGame savedGame = new SavedGame();

            int count = input.ReadInt32();
            for (int i = 0; i < count; i++ )
            {
                GhostSaveItem ghost = new GhostSaveItem();

                // Fields are read in a fixed order that has to match the order the content was
                // written in.
                int sceneIndex = input.ReadInt32();
                int carIndex = input.ReadInt32();
                int length = input.ReadInt32();
                float best = input.ReadSingle();

                List<float> timeToObjective = input.ReadObject<List<float>>();
                List<Vector3> objTransformPosition = input.ReadObject<List<Vector3>>();
                List<Quaternion> objTransformRotation = input.ReadObject<List<Quaternion>>();

                // sceneIndex has to be a valid index into timeAttackSaveData.
                savedGame.timeAttackSaveData[sceneIndex].ghosts.Add(ghost);

                ghost.IsStaff = true;

                // Total time is the last objective time, so length has to be at least one and
                // within the list sizes; e.g. length 3 with times 10, 20, 30 gives 30.
                ghost.TotalTime = timeToObjective[length - 1];
                ghost.GamerTag = "STAFF";
                ghost.CarDefinitionIndex = carIndex;
                ghost.BestTime = best;
                ghost.Time = new float[length];
                ghost.Transforms = new Transform[length];
                for (int index = 0; index < length; index++)
                {
                    ghost.Time[index] = timeToObjective[index];
                    // The same index pairs the position and rotation lists into one transform per
                    // sample.
                    ghost.Transforms[index] = new Transform(objTransformPosition[index], objTransformRotation[index]);
                }
            }

            return savedGame;
        }
    }
}
