// STAND-IN, not product code. It stands in for the outside web services that the code names by address:
// the short-link service (short-link.example). Clients keep their own addresses and reach this program
// through the standard proxy setting, http_proxy=http://127.0.0.1:PORT under Mono.
//   WebStandIn.exe <port> <folder>
// Short links: HEAD /{code} answers 302 with the address that <folder>/links.txt gives for the code
// (one "code address" pair a line), 404 for an unknown code.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace WebStandIn
{
    public class WebStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public WebStandIn(int port, string folder)
        {
            _folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(_folder);
            _listener.Prefixes.Add("http://+:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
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
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            Console.WriteLine(request.HttpMethod + " " + request.Url);
            string path = request.Url.AbsolutePath.Trim('/');
            string target = request.HttpMethod == "HEAD" ? FindLink(path) : null;
            if (target == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.StatusCode = 302;
            response.RedirectLocation = target;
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
            _listener.Close();
        }
    }
}
