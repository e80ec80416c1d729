/*
 * The fixed step of the simulation: SceneContext runs physics and AI in steps of StepTime seconds,
 * however long the frame was.
 */
namespace Game.SceneManagement
{
    public static class SimulationLoop
    {
        /// <summary>
        /// Seconds simulated by one physics step (60 steps a second).
        /// </summary>
        public const float StepTime = 1.0f / 60.0f;
    }
}
