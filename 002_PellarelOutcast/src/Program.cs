namespace Pellarel.Outcast
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the game.
        /// </summary>
        public static void Main()
        {
            using (Outcast game = new Outcast())
                game.Run();
        }
    }
}
