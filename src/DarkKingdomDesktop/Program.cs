/*
 * Entry point: builds the desktop host and runs its loop until it exits.
 */
namespace DarkKingdomDesktop
{
    public static class Program
    {
        static void Main()
        {
            using var game = new DesktopGame();
            game.Run();
        }
    }
}
