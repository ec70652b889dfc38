// Stand-in for the cross-promotion ad server that AdNetAds reads (http://ads.example/): an HTTP proxy on 127.0.0.1
// that answers method=getad with an ad XML, serves its blank 4:1 banner PNG and records method=log clicks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AdServerStub
{
    public class AdServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly byte[] banner = new UnityEngine.Texture2D(512, 128).EncodeToPNG();
        private int adRequests;

        public int Port { get; }
        public int AdRequests { get { return Volatile.Read(ref adRequests); } }
        /// <summary>The adid of each logged click; lock on the list to read it while the server runs.</summary>
        public List<string> LoggedClicks { get; } = new List<string>();

        public AdServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = reader.ReadLine() ?? string.Empty;
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                var parts = requestLine.Split(' ');
                var target = parts.Length > 1 ? parts[1] : "/";
                var uri = target.StartsWith("http://") ? new Uri(target) : new Uri("http://ads.example" + target);
                var query = new Dictionary<string, string>();
                foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
                }
                query.TryGetValue("method", out var method);
                if (uri.AbsolutePath == "/banner.png")
                {
                    Reply(stream, "200 OK", "image/png", banner);
                }
                else if (method == "getad")
                {
                    var adid = Interlocked.Increment(ref adRequests);
                    query.TryGetValue("app", out var app);
                    var xml = "<ad><adid>" + adid + "</adid><url>http://ads.example/app/" + Uri.EscapeDataString(app ?? string.Empty)
                        + "</url><asset>http://ads.example/banner.png</asset></ad>";
                    Reply(stream, "200 OK", "text/xml", Encoding.UTF8.GetBytes(xml));
                }
                else if (method == "log")
                {
                    query.TryGetValue("adid", out var adid);
                    lock (LoggedClicks) { LoggedClicks.Add(adid); }
                    Reply(stream, "200 OK", "text/plain", Encoding.ASCII.GetBytes("OK"));
                }
                else
                {
                    Reply(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("Not Found"));
                }
            }
        }

        private static void Reply(Stream stream, string status, string contentType, byte[] body)
        {
            var head = "HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length
                + "\r\nConnection: close\r\n\r\n";
            var headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
