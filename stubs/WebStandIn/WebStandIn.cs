// STAND-IN, not product code. It stands in for the outside web services that the code names by address:
// the short-link service (short-link.example) and the support portal's upload API
// (logs.support-portal.example). Clients keep their own addresses and reach this program through the
// standard proxy setting, http_proxy=http://127.0.0.1:PORT under Mono. An https address comes as a
// CONNECT: the TLS is ended here with the stand-in's own certificate for both names, made once and kept
// in <folder>/standin.pfx, with <folder>/standin.crt to trust (cert-sync --user <folder>/standin.crt).
//   WebStandIn.exe <port> <folder>
// Short links: HEAD /{code} answers 302 with the address that <folder>/links.txt gives for the code
// (one "code address" pair a line), 404 for an unknown code.
// Uploads: GET /api/Support/Upload/ gives a new id; POST .../{id}/Parts/{key}?fileName=N keeps a part in
// order; POST .../{id}/Commit joins each file's parts into <folder>/{id}/N; POST .../{id}/Cancel drops them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Mono.Security.X509;
using Mono.Security.X509.Extensions;

namespace WebStandIn
{
    public class WebStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly TcpListener _front;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly X509Certificate2 _certificate;
        private readonly int _innerPort;
        private readonly string _folder;
        private readonly Dictionary<string, List<KeyValuePair<string, byte[]>>> _uploads = new Dictionary<string, List<KeyValuePair<string, byte[]>>>();

        public WebStandIn(int port, string folder)
        {
            _folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(_folder);
            _certificate = LoadCertificate();
            _innerPort = FreePort();
            _listener.Prefixes.Add("http://+:" + _innerPort + "/");
            _listener.Start();
            _front = new TcpListener(IPAddress.Any, port);
            _front.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A loopback port that is free at the time of the call.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private X509Certificate2 LoadCertificate()
        {
            string pfx = Path.Combine(_folder, "standin.pfx");
            if (!File.Exists(pfx))
            {
                var key = new RSACryptoServiceProvider(2048);
                var builder = new X509CertificateBuilder(3);
                builder.SerialNumber = Guid.NewGuid().ToByteArray();
                builder.IssuerName = builder.SubjectName = "CN=WebStandIn";
                builder.NotBefore = DateTime.UtcNow.AddDays(-1);
                builder.NotAfter = DateTime.UtcNow.AddYears(10);
                builder.SubjectPublicKey = key;
                builder.Hash = "SHA256";
                builder.Extensions.Add(new SubjectAltNameExtension(null, new[] { "logs.support-portal.example", "short-link.example" }, null, null));
                byte[] raw = builder.Sign(key);
                var store = new PKCS12 { Password = "standin" };
                store.AddCertificate(new Mono.Security.X509.X509Certificate(raw));
                store.AddPkcs8ShroudedKeyBag(key);
                File.WriteAllText(Path.Combine(_folder, "standin.crt"), "-----BEGIN CERTIFICATE-----\n"
                    + Convert.ToBase64String(raw, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
                File.WriteAllBytes(pfx, store.GetBytes());
            }
            return new X509Certificate2(pfx, "standin");
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _front.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients) _clients.Add(client);
                new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
            }
        }

        // Passes one client connection on to the HttpListener; a CONNECT is answered first and its TLS
        // ended here.
        private void Tunnel(TcpClient client)
        {
            try
            {
                using (client)
                using (var inner = new TcpClient("127.0.0.1", _innerPort))
                {
                    Stream outer = client.GetStream();
                    var head = new List<byte>();
                    while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n"))
                    {
                        int next = outer.ReadByte();
                        if (next < 0) return;
                        head.Add((byte)next);
                    }
                    if (Encoding.ASCII.GetString(head.ToArray()).StartsWith("CONNECT "))
                    {
                        byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        outer.Write(ok, 0, ok.Length);
                        var tls = new SslStream(outer);
                        tls.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                        outer = tls;
                    }
                    else
                        inner.GetStream().Write(head.ToArray(), 0, head.Count);
                    var back = new Thread(() => { try { inner.GetStream().CopyTo(outer); } catch (Exception) { } client.Close(); }) { IsBackground = true };
                    back.Start();
                    outer.CopyTo(inner.GetStream());
                    inner.Client.Shutdown(SocketShutdown.Send);
                    back.Join();
                }
            }
            catch (Exception) { }
            lock (_clients) _clients.Remove(client);
        }

        public static void Main(string[] args)
        {
            using (new WebStandIn(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Listening on port " + args[0] + ", folder " + Path.GetFullPath(args[1]));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context.Request, context.Response); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.Abort();
                    continue;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            Console.WriteLine(request.HttpMethod + " " + request.Url);
            string path = request.Url.AbsolutePath.Trim('/');
            if (path.StartsWith("api/Support/Upload", StringComparison.OrdinalIgnoreCase))
            {
                byte[] body = null;
                response.StatusCode = Upload(request, path.Split('/').Skip(3).ToArray(), ref body) ? 200 : 404;
                if (body != null)
                    response.OutputStream.Write(body, 0, body.Length);
                return;
            }
            string target = request.HttpMethod == "HEAD" ? FindLink(path) : null;
            if (target == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.StatusCode = 302;
            response.RedirectLocation = target;
        }

        private bool Upload(HttpListenerRequest request, string[] segments, ref byte[] body)
        {
            lock (_uploads)
            {
                if (segments.Length == 0 && request.HttpMethod == "GET")
                {
                    string id = Guid.NewGuid().ToString("N");
                    _uploads[id] = new List<KeyValuePair<string, byte[]>>();
                    body = Encoding.UTF8.GetBytes(id);
                    return true;
                }
                List<KeyValuePair<string, byte[]>> parts;
                if (segments.Length < 2 || request.HttpMethod != "POST" || !_uploads.TryGetValue(segments[0], out parts))
                    return false;
                switch (segments[1])
                {
                    case "Parts":
                        string fileName = Path.GetFileName(request.QueryString["fileName"] ?? "");
                        if (segments.Length != 3 || fileName.Length == 0)
                            return false;
                        var data = new MemoryStream();
                        request.InputStream.CopyTo(data);
                        parts.Add(new KeyValuePair<string, byte[]>(fileName, data.ToArray()));
                        return true;
                    case "Commit":
                        string folder = Path.Combine(_folder, segments[0]);
                        Directory.CreateDirectory(folder);
                        foreach (var file in parts.GroupBy(p => p.Key))
                            using (var output = File.Create(Path.Combine(folder, file.Key)))
                                foreach (var part in file)
                                    output.Write(part.Value, 0, part.Value.Length);
                        _uploads.Remove(segments[0]);
                        return true;
                    case "Cancel":
                        return _uploads.Remove(segments[0]);
                }
                return false;
            }
        }

        private string FindLink(string code)
        {
            string file = Path.Combine(_folder, "links.txt");
            if (code.Length == 0 || !File.Exists(file)) return null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (pair.Length == 2 && pair[0] == code) return pair[1].Trim();
            }
            return null;
        }

        public void Dispose()
        {
            _front.Stop();
            // Kept-alive connections end too, so that nothing more gets through once the stand-in stops.
            lock (_clients) _clients.ForEach(client => client.Close());
            _listener.Close();
        }
    }
}
