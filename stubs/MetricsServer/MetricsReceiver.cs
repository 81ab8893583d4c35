// Stand-in for the business and health metrics servers, which can't be had here: a loopback HTTP
// receiver that answers 200 to every POST and prints what it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MetricsServer
{
    public class MetricsReceiver : IDisposable
    {
        private static readonly string[] ShownHeaders =
            {
                "Content-Type", "User-Agent", "X-DSN", "X-DeviceType", "X-DeviceFirmwareVersion", "X-Content-Type"
            };

        private readonly HttpListener _listener;
        private readonly TextWriter _output;
        private readonly List<string> _received;

        public MetricsReceiver(string prefix, TextWriter output)
        {
            _output = output;
            _received = new List<string>();
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// Each POST as printed: its path and query, the shown headers and the body.
        /// </summary>
        public string[] Received
        {
            get
            {
                lock (_received)
                {
                    return _received.ToArray();
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                // The listener was closed.
                return;
            }

            var request = context.Request;
            if (request.HttpMethod == "POST")
            {
                var text = new StringBuilder();
                text.AppendFormat("POST {0}", request.Url.PathAndQuery).AppendLine();
                foreach (var header in ShownHeaders)
                {
                    if (request.Headers[header] != null)
                    {
                        text.AppendFormat("{0}: {1}", header, request.Headers[header]).AppendLine();
                    }
                }

                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    text.AppendLine().AppendLine(reader.ReadToEnd());
                }

                // Kept before the answer, so a sender that has its reply finds its post here.
                lock (_received)
                {
                    _received.Add(text.ToString());
                    _output.WriteLine(text);
                }
            }

            // HttpListener answers 200 unless told otherwise.
            context.Response.Close();
        }
    }
}
