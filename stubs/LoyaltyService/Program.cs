// Stand-in for the loyalty service, which can't be had here: starts LoyaltyServer from the command
// line and serves until Enter is pressed.
using System;
using System.Threading;

namespace LoyaltyService
{
    public static class Program
    {
        /// <summary>
        /// Usage: LoyaltyService PORT API_KEY
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: LoyaltyService PORT API_KEY");
                return 2;
            }

            using (var server = new LoyaltyServer(port, args[1]))
            {
                Console.WriteLine($"Loyalty service stand-in listening on {server.BaseAddress}; Enter stops it.");
                // Without a console to read from (started in the background) it serves until killed.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
