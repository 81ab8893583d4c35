// Stand-in for the business and health metrics servers: serves the loopback prefix given as its
// argument until Enter is pressed or the process is stopped.
using System;
using System.Threading;

namespace MetricsServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (new MetricsReceiver(args[0], Console.Out))
            {
                Console.WriteLine("Listening on {0}", args[0]);
                // Started in the background, standard input may be closed at once, so only a line
                // that was really read stops it.
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }
    }
}
