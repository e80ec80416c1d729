namespace Game
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            using (Main game = new Main())
            {
                game.Run();
            }
        }
    }
}
