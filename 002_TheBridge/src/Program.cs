namespace TheBridge
{
    static class Program
    {
        /// <summary>
        /// The start of the game: creates the game world and runs it until it exits.
        /// </summary>
        static void Main()
        {
            using (GameElements.GameWorld game = new GameElements.GameWorld())
            {
                game.Run();
            }
        }
    }
}
