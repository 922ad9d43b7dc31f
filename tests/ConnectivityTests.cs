using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Alnotor.Infrastructure;
using Alnotor.Connectivity.CloudLite;
using Alnotor.Connectivity.CloudLite.Extensions;
using Alnotor.Warehouse;
using Xunit;

namespace Tests
{
    public class ConnectivityTests
    {
        [Fact]
        public void DirectStringWithPortBaseAndAlternatives()
        {
            var cs = MSConnectionString.Parse("http://127.0.0.5:1234/base7?altip=198.51.100.7,127.0.0.6:1234");
            Assert.Equal("http", cs.UrlScheme);
            Assert.Equal(1234, cs.Port);
            Assert.Equal("base7", cs.BaseIdentifier);
            Assert.True(cs.HaveAltHosts);
            Assert.False(cs.HaveGate);
            Assert.Equal("127.0.0.5:1234", cs.MainHost);
            Assert.Equal(new[] { "127.0.0.6", "198.51.100.7" }, cs.AltHosts);
            Assert.Equal("http://127.0.0.5:1234/base7?altip=127.0.0.6,198.51.100.7", cs.Print());
        }

        [Fact]
        public void AddressesReorderedByLocalSubnet()
        {
            var cs = MSConnectionString.Parse("mobilesmarts://198.51.100.5:1234/db?altip=198.51.100.9:77,127.0.0.6");
            Assert.Equal("127.0.0.6:1234", cs.MainHost);
            Assert.Equal(new[] { "198.51.100.9:77", "198.51.100.5" }, cs.AltHosts);

            // %26 is an encoded ampersand in the path, so the altip=x there must not be read as a
            // parameter; only the query's altip counts. With no loopback address among the hosts,
            // the main host stays first.
            cs = MSConnectionString.Parse("http://198.51.100.5:1234/db%26altip=x?altip=198.51.100.9");
            Assert.Equal("198.51.100.5:1234", cs.MainHost);
            Assert.Equal("db", cs.BaseIdentifier);
            Assert.Equal(new[] { "198.51.100.9" }, cs.AltHosts);
        }

        [Fact]
        public void GateOnDefaultHostAndOnFullAddress()
        {
            // A gate given as a bare connection id is expected to use the default gate address;
            // tempuid is parsed, but Print leaves it out.
            var cs = MSConnectionString.Parse("http://127.0.0.5:1234/db?altip=127.0.0.6&gate=conn1&tempuid=t9");
            Assert.True(cs.HaveGate);
            Assert.Equal("https://cloud-gate.example", cs.GateUrl);
            Assert.Equal("conn1", cs.GateConnectionId);
            Assert.Equal("t9", cs.TempUid);
            Assert.Equal("http://127.0.0.5:1234/db?altip=127.0.0.6&gate=conn1", cs.Print());

            // A full gate address is split into its origin and the connection id, and Print writes
            // it back whole.
            cs = MSConnectionString.Parse("http://127.0.0.5:1234/db?altip=127.0.0.6&gate=https://gate.example:8443/conn2");
            Assert.Equal("https://gate.example:8443", cs.GateUrl);
            Assert.Equal("conn2", cs.GateConnectionId);
            Assert.Equal("http://127.0.0.5:1234/db?altip=127.0.0.6&gate=https://gate.example:8443/conn2", cs.Print());

            // With no base and no port, the gate address is taken from the main host's own scheme
            // and host. Print then adds the https default port 10502 and writes the gate in full;
            // the http case below gets 10501.
            cs = MSConnectionString.Parse("https://127.0.0.5/?gate=conn3");
            Assert.Equal("https://127.0.0.5", cs.GateUrl);
            Assert.Equal("conn3", cs.GateConnectionId);
            Assert.Equal("", cs.BaseIdentifier);
            Assert.Equal("https://127.0.0.5:10502/?gate=https://127.0.0.5/conn3", cs.Print());

            cs = MSConnectionString.Parse("http://127.0.0.5/db?gate=conn4");
            Assert.Equal("http://127.0.0.5:10501/db?gate=http://127.0.0.5/conn4", cs.Print());
        }

        [Fact]
        public void PlainStringAndDefaultPorts()
        {
            var cs = MSConnectionString.Parse("http://198.51.100.5:1234/db");
            Assert.Equal("db", cs.BaseIdentifier);
            Assert.False(cs.HaveGate);
            Assert.Equal("http://198.51.100.5:1234/db", cs.Print());
            Assert.Equal(10501, MSConnectionString.Parse("mobilesmarts://198.51.100.5/db").Port);
            Assert.Equal(10502, MSConnectionString.Parse("https://198.51.100.5/db").Port);
            cs = MSConnectionString.Parse("http://198.51.100.5:80/db");
            Assert.Equal(80, cs.Port);
            Assert.Equal("http://198.51.100.5:80/db", cs.Print());
        }

        [Fact]
        public void NoConnectionStringRaisesTrouble()
        {
            // An address that is not a valid URI raises MSConnectionExcetion, whose message is the
            // caption, a space and the given address.
            var ex = Assert.Throws<MSConnectionExcetion>(() => MSConnectionString.Parse("http://[bad"));
            Assert.Equal("The barcode does not contain a valid connection string", ex.Trouble.Caption);
            Assert.Equal("http://[bad", ex.Trouble.OriginalURL);
            Assert.Equal("The barcode does not contain a valid connection string http://[bad", ex.Message);
            Assert.False(ex.Trouble.NoTrouble);

            // A valid address with altip but no base and no gate is also refused, with a different
            // caption.
            ex = Assert.Throws<MSConnectionExcetion>(() => MSConnectionString.Parse("http://127.0.0.5:1/?altip=127.0.0.6"));
            Assert.Equal("Штрихкод не содержит корректной строки подключения.", ex.Trouble.Caption);

            // An unknown query parameter is expected to surface as ArgumentOutOfRangeException,
            // not wrapped in MSConnectionExcetion.
            Assert.Throws<ArgumentOutOfRangeException>(() => MSConnectionString.Parse("http://127.0.0.5:1/db?x=1"));
        }

        [Fact]
        public void ErrorDetailsAndShortUrl()
        {
            // The address is 11 + 150 + 3 = 164 characters. ShortURL is expected to keep the first
            // 50 and the last 50 characters, with a line of dots between and a note line after,
            // while the 11-character address below comes back whole.
            string url = "http://[bad" + new string('a', 150) + "END";
            var error = Assert.Throws<MSConnectionExcetion>(() => MSConnectionString.Parse(url)).Trouble;
            string[] lines = error.ShortURL.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { url.Substring(0, 50), "...", url.Substring(url.Length - 50), "</b>(for full text, see log)<b>" }, lines);
            Assert.Equal("http://[bad", Assert.Throws<MSConnectionExcetion>(() => MSConnectionString.Parse("http://[bad")).Trouble.ShortURL);

            var fresh = new MSConnectionError();
            Assert.True(fresh.NoTrouble);
            fresh.AddDetail("detail");
            Assert.False(fresh.NoTrouble);
        }

        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public ContentType Kind { get; set; }
        }

        [Fact]
        public void RowsCastToTypeWithEnums()
        {
            // Kind is given once as the enum name and once as a number; 9 is expected to become
            // CellsBook.
            var rows = new[]
            {
                new Row(new Dictionary<string, object> { { "Name", "a" }, { "Count", 3 }, { "Kind", "Labels" } }),
                new Row(new Dictionary<string, object> { { "Name", "b" }, { "Count", 0 }, { "Kind", 9 } }),
            };
            var items = rows.CastRowCollectionToType<Item>().ToList();
            Assert.Equal(new[] { "a:3:Labels", "b:0:CellsBook" }, items.Select(i => i.Name + ":" + i.Count + ":" + i.Kind));
            // A null collection gives an empty result; a row missing Count and Kind is expected to
            // throw NullReferenceException.
            Assert.Empty(((IEnumerable<Row>)null).CastRowCollectionToType<Item>());
            Assert.Throws<NullReferenceException>(() => new[] { new Row(new Dictionary<string, object> { { "Name", "c" } }) }.CastRowCollectionToType<Item>());
        }

        private static readonly Lazy<string> Certificate = new Lazy<string>(() =>
        {
            string folder = Path.Combine(Path.GetTempPath(), "alnotor-cert-" + Guid.NewGuid().ToString("N"));
            new WebStandIn.WebStandIn(WebStandIn.WebStandIn.FreePort(), folder).Dispose();
            return Path.Combine(folder, "standin.pfx");
        });

        // A stand-in folder with the one certificate that this run makes, since making one is slow.
        internal static string StandInFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            File.Copy(Certificate.Value, Path.Combine(folder, "standin.pfx"));
            return folder;
        }

        [Fact]
        public void ShortLinkExpandedThroughStandIn()
        {
            string folder = StandInFolder(Path.Combine(Path.GetTempPath(), "alnotor-web-" + Guid.NewGuid().ToString("N")));
            File.WriteAllText(Path.Combine(folder, "links.txt"), "k1 http://127.0.0.5:1234/base9?altip=127.0.0.6&gate=g1\n");
            int port = WebStandIn.WebStandIn.FreePort();
            string old = Environment.GetEnvironmentVariable("http_proxy");
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            try
            {
                using (new WebStandIn.WebStandIn(port, folder))
                {
                    var cs = MSConnectionString.Parse("http://short-link.example/k1");
                    Assert.Equal("base9", cs.BaseIdentifier);
                    Assert.Equal("g1", cs.GateConnectionId);
                    Assert.Equal("http://127.0.0.5:1234/base9?altip=127.0.0.6&gate=g1", cs.Trouble.OriginalURL);
                    Assert.Equal("http://short-link.example/none", MSConnectionString.GetUrlFromShortUrl("http://short-link.example/none"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", old);
                Directory.Delete(folder, true);
            }
        }
    }
}
