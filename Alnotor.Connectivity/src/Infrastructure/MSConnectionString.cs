using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace Alnotor.Infrastructure
{
    /// <summary>
    /// Хранит и разбирает параметры строки подключения в мобильном устройстве
    /// </summary>
    public class MSConnectionString
    {
        /// <summary>
        /// Контейнер ошибок подключения
        /// </summary>
        private MSConnectionError _trouble;
        /// <summary>
        /// Never returns null: an empty error is created on first read, so callers can set Caption
        /// or OriginalURL without a check.
        /// </summary>
        public MSConnectionError Trouble
        {
            get
            {
                // ensure that we always have some error
                if (this._trouble == null)
                    this._trouble = new MSConnectionError();

                return _trouble;
            }
            set
            {
                _trouble = value;
            }
        }

        /// <summary>
        /// Домен по умолчанию
        /// </summary>
        public const string DefaultShortUrlHost = "short-link.example";

        /// <summary>
        /// Хост по умолчанию.
        /// </summary>
        private const string DefaultCloudHost = "https://cloud-gate.example";

        /// <summary>
        /// Cheme of connection
        /// </summary>
        public string UrlScheme { get; set; }

        /// <summary>
        /// MainHost of connection
        /// </summary>
        public string MainHost { get; set; }

        /// <summary>
        /// IP port of connection
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Alternative listed MainHosts of server separated by comma with no spaces 
        /// </summary>
        public string[] AltHosts { get; set; }

        /// <summary>
        /// Base identifier
        /// </summary>
        public string BaseIdentifier { get; set; }


        /// <summary>
        /// Base identifier as string
        /// </summary>
        public string BaseIdentifierAsString
        {
            get 
            {
                if (BaseIdentifier != null)
                    return BaseIdentifier.ToString();

                return String.Empty;
            }
        }

        /// <summary>
        /// If connection string contains at least one alternative url
        /// </summary>
        public bool HaveAltHosts { get; set; }

        /// <summary>
        /// Если строка подключения содержит gate-параметр.
        /// </summary>
        public bool HaveGate { get; set; }

        /// <summary>
        /// Если строка подключения содержит контрольную сумму CRC.
        /// </summary>
        public bool HaveCrc { get; set; }

        /// <summary>
        /// URL шлюза.
        /// </summary>
        public string GateUrl { get; set; }

        /// <summary>
        /// GATE-Сonnection-ID.
        /// </summary>
        public string GateConnectionId { get; set; }

        /// <summary>
        /// Контрольная сумма.
        /// </summary>
        public string Crc { get; set; }

        /// <summary
        /// >Временный ключ авторизации.
        /// </summary>
        public string TempUid { get; set; }

        private MSConnectionString()
        {
            this.UrlScheme = String.Empty;
            this.MainHost = String.Empty;
            HaveAltHosts = false;
            this.BaseIdentifier = String.Empty;
            AltHosts = new string[] { };
            // 10501 is the port used when none is given and the scheme is not https.
            Port = 10501;
        }
        /// <summary>
        /// Returns false on any parse failure and gives back an empty instance instead of null.
        /// </summary>
        public static bool TryParse(string url, out MSConnectionString result)
        {
            bool parsed = false;
            try
            {
                result = MSConnectionString.Parse(url);
                parsed = true;
            }
            catch (Exception)
            {
                result = new MSConnectionString();
            }

            return parsed;
        }
        /// <summary>
        /// Получаем расширенную ссылку из короткой
        /// </summary>
        /// <returns в случае неудачи - исходная ссылка></returns>
        public static string GetUrlFromShortUrl(string url)
        {
            try
            {
                if(!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    url = "https://" + url;
                }
                using (var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Head,
                    RequestUri = new Uri(url)
                })
                // Blocks on the async call with .Result, so this must not run on a thread whose
                // synchronization context the continuation needs.
                using (var client = new System.Net.Http.HttpClient(new HttpClientHandler() { AllowAutoRedirect = false }))
                using (var response = client.SendAsync(request).Result)
                {
                    return response.Headers.Location.AbsoluteUri;
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex, Log.LogType.Error);
                return url;
            }
        }
        /// <summary>
        /// Разбирает соедениительную строку
        /// </summary>
        public static MSConnectionString Parse(string url)
        {
            // Short links are expanded before parsing, so OriginalURL records the expanded
            // address.
            if(url.Contains(DefaultShortUrlHost))
            {
                url = GetUrlFromShortUrl(url);
            }
            MSConnectionString result = new MSConnectionString();
            result.Trouble.OriginalURL = url;

            try
            {
                url = url.Trim();
                // Unescaping comes before the scheme check, so a percent-encoded scheme prefix is
                // still recognised.
                url = Uri.UnescapeDataString(url);

                if (
                            !url.StartsWith("zhttp://") &&
                            !url.StartsWith("http://") &&
                            !url.StartsWith("https://") &&
                            !url.StartsWith("mobilesmarts://")
                        )
                {
                    // A bare "host:port/db" is given the http scheme so that Uri can parse it.
                    url = "http://" + url;
                }

                Uri conStr = null;

                try
                {
                    conStr = new Uri(url);
                }
                catch
                {
                    result.Trouble.Caption = LR.Get("The barcode does not contain a valid connection string");
                }

                // This is false only when the Uri constructor above failed, because the error
                // starts out empty.
                if (result.Trouble.NoTrouble)
                {
                    var baseidentifier = conStr.Segments.Length > 1 ? conStr.Segments[1].Trim() : string.Empty;
                    // An "&altip=" inside the path, without a "?", is cut off so that only the
                    // database id is left.
                    var altpos = baseidentifier.IndexOf("&altip=", StringComparison.OrdinalIgnoreCase);

                    // DB id can be detected before the &param
                    if (altpos > 0)
                    {
                        baseidentifier = baseidentifier.Substring(0, altpos);
                    }

                    // When no port is given, https uses 10502 and everything else uses 10501. Uri
                    // fills in the scheme's own default (80, 443, or -1 for the other schemes), so
                    // a default port counts as given only when the text names it after the host,
                    // and then stays in MainHost, which Authority leaves it out of.
                    bool portGiven = !conStr.IsDefaultPort || url.IndexOf(conStr.Host + ":" + conStr.Port, StringComparison.OrdinalIgnoreCase) >= 0;
                    result.MainHost = portGiven && conStr.IsDefaultPort ? conStr.Authority + ":" + conStr.Port : conStr.Authority;
                    result.UrlScheme = conStr.Scheme;
                    result.BaseIdentifier = baseidentifier;
                    result.Port = !portGiven ? conStr.Scheme == "https" ? 10502 : 10501 : conStr.Port;
                    result.HaveAltHosts = false;
                    result.HaveGate = false;

                    // Alternative addresses, gate and tempuid are read only when "altip=" appears
                    // anywhere in the string.
                    if (url.Contains("altip="))
                    {
                        if (!String.IsNullOrEmpty(conStr.Query))
                        {
                            System.Collections.Specialized.NameValueCollection qs = HttpUtility.ParseQueryString(conStr.Query);

                            var altAddresses = qs["altip"];
                            if (!String.IsNullOrEmpty(altAddresses))
                            {
                                // Entries are kept exactly as written, possibly with ":port". An
                                // empty entry from ",," is kept too.
                                string[] mas = altAddresses.Split(new char[] { ',' });

                                // has alt hosts
                                if (mas != null && mas.Length != 0)
                                {
                                    result.HaveAltHosts = true;
                                }

                                result.AltHosts = mas;
                            }

                            var gateHost = qs["gate"];

                            if (!String.IsNullOrEmpty(gateHost))
                            {
                                result.HaveGate = true;
                                Uri gateUri;
                                if (Uri.TryCreate(gateHost, UriKind.Absolute, out gateUri)) 
                                {
                                    result.GateUrl = gateUri.Scheme + "://" + gateUri.Host + ":" + gateUri.Port;
                                    result.GateConnectionId = gateUri.AbsolutePath.TrimStart('/');
                                }
                                else
                                {
                                    result.GateUrl = DefaultCloudHost;
                                    result.GateConnectionId = gateHost;
                                }

                            }

                            var tempuid = qs["tempuid"];

                            if (!String.IsNullOrEmpty(tempuid))
                            {
                                result.TempUid = tempuid;
                            }
                        }
                    }
                    else if (!String.IsNullOrEmpty(conStr.Query))
                    {
                        // Without altip a query is assumed to start with a six-character prefix,
                        // such as "?gate=", followed by the connection id. A query shorter than
                        // six characters throws and is reported by the outer catch; a string
                        // without a query has no gate.
                        result.HaveGate = true;
                        result.GateUrl = conStr.Scheme + "://" + conStr.Host;
                        result.GateConnectionId = conStr.Query.Substring(6);
                    }

                    // A connection needs either a database id or a gate. Otherwise it is rejected
                    // after parsing.
                    if (string.IsNullOrEmpty(result.BaseIdentifier) && !result.HaveGate)
                    {
                        result.Trouble.Caption = "Штрихкод не содержит корректной строки подключения.";
                    }

                    // Reordering runs DNS lookups and reads local interfaces, so parsing can
                    // block.
                    result.ReorderAddresses();
                }
            }
            catch (Exception exc)
            {
                result.Trouble.Caption = LR.Get("Error attempting to connect / add database ");
                Log.Write(LR.Get("Error when scanning the database barcode."), exc);
                // The exception is rethrown after the caption is set, so callers see the original
                // exception rather than MSConnectionExcetion.
                throw;
            }

            if (!result.Trouble.NoTrouble)
                throw result.Trouble.GetException();

            return result;
        }

        /// <summary>
        /// Метод для переопределения ожидаемых проблемных адресов  IP-адресов на первое место.
        /// Например, для WWAN/Wlan баркодов.
        /// В целях сохранения работоспособности данного метода, данные проблемные адреса
        /// не могут выдаваться сервером. 
        /// </summary>
        private void ReorderAddresses()
        {
            /*
             * Данный метод, как дополнительная проверка если сервер выдаст поключение
             * не из той же самой подсети, в которой находится устройство при разборе строки подключения.
             * Например, перепутаны кабели в роутере, к которому подключены устройство и сервер, таким образом,
             * что сервер имеет возможность выдать строку подключения из другой подсети, в которой доступного адреса
             * не существует. Для устройства это является проблемной ситуацией, которую мы и пытаемся разрешить.
             * */

            Dictionary<IPAddress, IPAddress> localAddresses = collectNetworkInterfaces();
            // Union drops duplicates and keeps the alternatives first, with MainHost last.
            var hosts = AltHosts.Union(new[] { MainHost }).ToList();

            String newMainHost = null;

            var commonAddresses = new List<String>();

            foreach (var host in hosts)
            {
                if (SameNetwork(host, localAddresses))
                {
                    commonAddresses.Add(host);
                }
            }

            // Не удается обнаружить сервер в сетях, к которым подключено устройство. Ничего не делаем.
            if (commonAddresses.Count == 0)
            {
                return;
            }

            // Если нашелся только один сервер в доступных подсетях, то устанавливаем его как приоритетный
            if (commonAddresses.Count == 1)
            {
                newMainHost = commonAddresses[0];
            }
            else
            {
                // Если подконтрольных адресов несколько, то первым ставим наиболее вероятный в соответствии с порядком,
                // в котором листятся сервера(первый в SharedConnections это первый в алтхостах).
                foreach (var host in commonAddresses)
                {
                    if (host == MainHost)
                    {
                        newMainHost = MainHost;
                        break;
                    }
                }
            }

            // Собираем в соответствии с порядком, сохраненным в hosts.
            var addresses = hosts.OrderBy(host => !commonAddresses.Contains(host));

            if (newMainHost != null)
            {
                MainHost = newMainHost;
            }
            else
            {
                MainHost = addresses.ToList()[0];
            }

            // The port is removed from alternatives only when it equals the main port. Other ports
            // are kept.
            AltHosts = addresses.Where(host => host != MainHost).Select(hostandport => removePort(hostandport, Port.ToString())).ToArray();

            // MainHost always ends up with an explicit port. IPv6 literals already contain ':' and
            // are left unchanged.
            if (!MainHost.Contains(":"))
            {
                MainHost += String.Format(":{0}", Port);
            }
        }

        /// <summary>
        /// True when the IPv4 address of serverHost, parsed or resolved through DNS, lies in the
        /// masked subnet of any local IPv4 interface. Any failure counts as not the same network.
        /// </summary>
        private bool SameNetwork(String serverHost, Dictionary<IPAddress, IPAddress> localAddresses)
        {
            try
            {
                IPAddress hostAddress;
                if (!IPAddress.TryParse(removePort(serverHost), out hostAddress))
                {
                    try
                    {
                        hostAddress = Dns.GetHostAddresses(removePort(serverHost)).Where(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();
                    }
                    catch (SocketException socketEx)
                    {
                        Log.Write(socketEx, Log.LogType.Error);
                        return false;
                    }
                }

                if (hostAddress == null)
                {
                    return false;
                }

                foreach (IPAddress localAddress in localAddresses.Keys)
                {
                    try
                    {
                        // IPAddress.Address works only for IPv4; both sides are limited to IPv4 by
                        // the filters above and in collectNetworkInterfaces.
                        if ((hostAddress.Address & localAddresses[localAddress].Address) ==
                            (localAddress.Address & localAddresses[localAddress].Address))
                        {
                            return true;
                        }
                    }
                    catch (SocketException socketEx)
                    {
                        Log.Write(socketEx, Log.LogType.Error);
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return false;
        }

        private String removePort(String serverHost, String onlyThisPort = null)
        {
            // With no port given, anything after the first ':' is removed. With a port given, text
            // is removed only when ":port" appears.
            if (onlyThisPort == null && serverHost.Contains(":") || serverHost.Contains(":" + onlyThisPort))
            {
                return serverHost.Split(':')[0];
            }

            return serverHost;
        }

        private static Dictionary<IPAddress, IPAddress> collectNetworkInterfaces()
        {
            Dictionary<IPAddress, IPAddress> ret = new Dictionary<IPAddress, IPAddress>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation uo in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (uo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // Keyed by address, so when one address appears on two adapters the last
                        // mask wins.
                        ret[uo.Address] = uo.IPv4Mask;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Печать строки подключения.
        /// </summary>
        public string Print()
        {
            string result = Trouble != null && !String.IsNullOrEmpty(Trouble.OriginalURL) ? Trouble.OriginalURL : String.Empty;

            StringBuilder sb = new StringBuilder();

            bool haveparams = false;

            sb.Append(UrlScheme);
            sb.Append("://");
            sb.Append(MainHost);
            sb.Append("/");
            sb.Append(BaseIdentifier);

            if (HaveAltHosts)
            {
                haveparams = true;

                sb.Append("?altip=");

                if (AltHosts != null && AltHosts.Length != 0)
                {
                    bool first = true;

                    foreach (string host in AltHosts)
                    {
                        if (!first)
                            sb.Append(",");

                        sb.Append(host);
                        first = false;
                    }
                }
            }

            if (HaveGate && !String.IsNullOrEmpty(GateUrl))
            {
                if (!haveparams)
                {
                    haveparams = true;
                    sb.Append("?");
                }
                else
                {
                    sb.Append("&");

                }

                sb.Append("gate=");

                // Gates on the default cloud host print only the id, matching the short form that
                // Parse accepts.
                if(GateUrl == DefaultCloudHost)
                {
                    sb.Append(GateConnectionId);
                }

                else
                {
                    sb.Append(GateUrl);
                    sb.Append("/");
                    sb.Append(GateConnectionId);
                }
            }


            if (sb.Length > 0)
            {
                result = sb.ToString();
            }

            return result;
        }

    }
}
