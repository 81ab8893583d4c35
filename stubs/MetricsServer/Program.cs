// Stand-in for the business and health metrics servers: serves the loopback prefix given as its
// argument until the process is stopped.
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
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
