/*
 * Records a car's time-stamped transforms at no more than 15 per second and thins the list by
 * dropping keyframes that interpolation of their neighbours can reproduce. ProcessData is the
 * per-frame entry point: it skips samples that arrive too soon, appends the rest to ghostKeyframes
 * and, once 60 keyframes have built up past lastProcessedKeyframe, runs OptimizeKeyframes over
 * only that newer part. StopRecording runs one last pass over whatever remains, and ReleaseData
 * drops the list and resets the pass start.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game.SceneManagement;

namespace Game.GameManagement
{
    /// <summary>
    /// A class that records the car's keyframes.
    /// </summary>
    /// <remarks>
    /// Keyframes would be the car's positions and transforms over a certain sampling rate.
    /// 
    /// The only problem with this is that not all positions and keyframes are equal to time,
    /// resulting in certain transforms being quicker or slower than they should be. To my
    /// understanding, that is what frame skipping is...? (Frame skipping where a keyframe
    /// is not equal with a time mark anyways)
    /// </remarks>
    public class GhostRecorder
    {
        /// <summary>
        /// One sample: the recording time and the car's transform at that time. OptimizeKeyframes
        /// reads the transform's Position and Rotation.
        /// </summary>
        public struct GhostData
        {
            public float time;
            public SceneManagement.Transform transform;

            public GhostData(float i_time, SceneManagement.Transform i_transform)
            {
                this.time = i_time;
                this.transform = i_transform;
            }
        }

        /// <summary>
        /// Index where the next OptimizeKeyframes pass starts, so earlier keyframes are not
        /// rescanned; ProcessData also uses it to count new keyframes.
        /// </summary>
        private int lastProcessedKeyframe;

        public List<GhostData> ghostKeyframes = new List<GhostData>();

        /// <summary>
        /// Adds a Ghost Data into its pseudo-array using
        /// a float as time, and a transform as the position itself.
        /// </summary>
        /// <param name="i_time"></param>
        /// <param name="i_transform"></param>
        public void ProcessData(float i_time, SceneManagement.Transform i_transform)
        {
            const float recordingInterval = 1.0f / 15.0f;  // record 15 keyframes every second

            // The spacing check applies only once two keyframes exist, so the first two samples
            // are always stored.
            if (ghostKeyframes.Count > 1)
            {
                // first, check that we haven't cached a keyframe for the current time already
                if (i_time < ghostKeyframes[ghostKeyframes.Count - 1].time + recordingInterval)
                {
                    return;
                }
            }

            ghostKeyframes.Add(new GhostData(i_time, i_transform));

            // if we have 60 new keyframes, let's process them to find potentially redundant keyframes.
            if (ghostKeyframes.Count > lastProcessedKeyframe + 60)
            {
                OptimizeKeyframes();
            }
        }

        /// <summary>
        /// If a keyframe can be estimated from an interpolation of neighbour keyframes, it's ignored.
        /// </summary>
        public void OptimizeKeyframes()
        {
            if (ghostKeyframes == null)
            {
                return;
            }

            // Each step looks at keyframes i, i+1 and i+2 and may remove i+1, so i stops three
            // from the end and the last two keyframes are never removed.
            for (int i = lastProcessedKeyframe; i < (ghostKeyframes.Count - 2); ++i)
            {
                // Get the position and rotation such that the keyframe i is such that when you
                // take i once, it becomes i+2 (linear interpolation).
                float t = (ghostKeyframes[i + 1].time - ghostKeyframes[i].time) /
                    (ghostKeyframes[i + 2].time - ghostKeyframes[i].time);

                Vector3 predictedPosition =
                Vector3.Lerp(ghostKeyframes[i].transform.Position, ghostKeyframes[i + 2].transform.Position, t);

                Quaternion predictedRotation =
                    Quaternion.Slerp(ghostKeyframes[i].transform.Rotation, ghostKeyframes[i + 2].transform.Rotation, t);

                Vector3 positionDifference = ghostKeyframes[i + 1].transform.Position - predictedPosition;
                // Quaternion subtraction is component-wise, so this measures how far the four
                // components differ, not an angle.
                Quaternion rotationDifference = ghostKeyframes[i + 1].transform.Rotation - predictedRotation;

                const float maxPositionDifference = 0.02f;
                const float maxRotationDifference = 0.02f;

                // Both values are plain lengths, so the 0.02 limits apply to a distance and a
                // component difference directly, not to squared values.
                float positionDifferenceLength = positionDifference.Length();
                float rotationDifferenceLength = rotationDifference.Length();

                // can we use the predicted data for a precise or approximated value?
                if (positionDifferenceLength <= maxPositionDifference && rotationDifferenceLength <= maxRotationDifference)
                {
                    // Removing i+1 shifts the next keyframe into its place, and i-- makes the loop
                    // retest the same i against it. Keyframe i stays the anchor while several
                    // keyframes in a row may be dropped.
                    ghostKeyframes.RemoveAt(i + 1);
                    i--;
                }
            }

            // The next pass begins at the second-last keyframe, so it and the last one open the
            // first triple checked.
            lastProcessedKeyframe = ghostKeyframes.Count - 2;
        }

        public void StartRecording()
        {
        }

        /// <summary>
        /// Optimizes keyframes.
        /// </summary>
        public void StopRecording()
        {
            // Covers the keyframes added since the last automatic pass, which ProcessData triggers
            // only every 60.
            OptimizeKeyframes();
        }

        /// <summary>
        /// Releases all previously recorded keyframes with the use of GhostData.
        /// </summary>
        public void ReleaseData()
        {
            // OptimizeKeyframes returns at once while the list is null, and lastProcessedKeyframe
            // goes back to 0 for a fresh list.
            ghostKeyframes = null;
            lastProcessedKeyframe = 0;
        }
    }
}
