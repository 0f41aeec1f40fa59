// Stand-in for the game's HTTP server: runs it on its own and prints its address.
using System;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        /// <summary>Arguments: [port (0 = a free one)] [data folder]. Runs until killed (Ctrl+C).</summary>
        public static void Main(string[] args)
        {
            var server = new StandInServer(args.Length > 1 ? args[1] : null);
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(server.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
