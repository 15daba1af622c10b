using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Armour.Tests
{
    // Serves update feeds and files over HTTP on 127.0.0.1, at a free port, and records the paths asked for.
    internal sealed class FeedServer : IDisposable
    {
        private readonly HttpListener http = new HttpListener();

        public FeedServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            http.Prefixes.Add(BaseUri);
            http.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUri { get; }

        // Path (without the leading slash) to content; "{base}" in a text is replaced by BaseUri.
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public List<string> Requested { get; } = new List<string>();

        public void SetText(string path, string text)
        {
            lock (Files) Files[path] = Encoding.UTF8.GetBytes(text.Replace("{base}", BaseUri));
        }

        // The signature of ArmourInstaller.exe in the tests (the stand-in package as built once), made with the private half of the key in UpdateHelper.
        public const string PackageSignature = "jmoi4BOrphokkOjlRK1GiWC/lsGrrwU2D9OcBnWxzXaYgR+3A7P7UGtq2OZPGfJIZWQjpesGunN9MwHYS3P05MAazGlmCq/CAn+6/mIB0BSMoBuBW36lnSOJUctMf/Edg56K+xzo5jmquhx2EKolgIXPHgHb1lf00tAB19Mpvhh+EC311ZntusWFbJ0Uu9oVtiWnrb6Yc+Z9txqgkB4QwxnV4IXjSVXVc/M4TXbdaSmRFiw9M8pfs68b5bwHFzmBgeij01sT5IiEjSOC06+pKzGpkn8fYfK0lqklNkPbDiw/Y2rJ7aCuIe10PWXNxp8+8oi4Kq/PbDBfjrdABMB4uQ==";

        // An update feed naming one signed package for every version given.
        public static string Feed(params string[] versions)
        {
            var entries = new List<string>();
            foreach (var version in versions)
            {
                entries.Add("{\"version\":\"" + version + "\",\"package32\":\"{base}package.exe\",\"package64\":\"{base}package.exe\",\"sign32\":\"" + PackageSignature + "\",\"sign64\":\"" + PackageSignature + "\"}");
            }
            return "{\"updates\":[" + string.Join(",", entries) + "]}";
        }

        private void Serve()
        {
            try
            {
                while (http.IsListening)
                {
                    var context = http.GetContext();
                    string path = context.Request.Url.AbsolutePath.TrimStart('/');
                    byte[] body;
                    lock (Files)
                    {
                        Requested.Add(path);
                        Files.TryGetValue(path, out body);
                    }
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // Stopped
            }
        }

        public void Dispose()
        {
            http.Stop();
        }
    }
}
