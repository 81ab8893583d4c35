using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MetricsServer;
using Newtonsoft.Json;

namespace CloudDrive.Installer.Win.Tests
{
    /// <summary>
    /// The stand-in receiver on a free loopback port, and readers for the posts it prints.
    /// </summary>
    internal static class Peer
    {
        public static MetricsReceiver Start(out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            return new MetricsReceiver(url, TextWriter.Null);
        }

        public static string Body(string post)
        {
            var start = post.IndexOf("\n\n") + 2;
            return post.Substring(start, post.Length - start - 1);
        }

        public static Dictionary<string, string> Json(string post)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(Body(post));
        }

        /// <summary>
        /// The EVENT_NAME of each business post, with its EVENT_TAG after a colon where it has one.
        /// </summary>
        public static string[] BusinessEvents(MetricsReceiver receiver)
        {
            return receiver.Received.Where(p => p.StartsWith("POST /business"))
                           .Select(Json)
                           .Select(j => j["EVENT_TAG"] == "" ? j["EVENT_NAME"] : j["EVENT_NAME"] + ":" + j["EVENT_TAG"])
                           .ToArray();
        }

        /// <summary>
        /// The "source:name:attributes" part of each health post's event line.
        /// </summary>
        public static string[] HealthEvents(MetricsReceiver receiver)
        {
            return receiver.Received.Where(p => p.StartsWith("POST /health"))
                           .Select(p => Body(p).Split('\n').Last(l => l.Length > 0))
                           .Select(l => l.Substring(l.IndexOf(" I ") + 3).Replace(": -", ""))
                           .ToArray();
        }
    }
}
