// Stand-in for the JalraLia ad server: answers the SDK's showad.asm POST with an ad XML built from the request and the
// ads kept in its folder, and the click URL it put in each ad with the ad's landing target. It listens on 127.0.0.1 and
// is reached through the proxy setting, so it takes any host name. An https URL comes through the proxy as CONNECT:
// the stand-in serves that TLS itself, for the asked host, under its own CA (CaFile). A client trusts it only when told
// to (SSL_CERT_FILE=CaFile at its start, or a certificate check that chains to CaFile); otherwise the handshake fails.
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
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace JalraLia.StandIn
{
    public class AdServer
    {
        public class Request
        {
            public string Method, Url;
            public Dictionary<string, string> Headers, Form;
        }

        /// <summary>An ad of the folder: the file name gives its type, its first line (a comment) actionName and target.</summary>
        public class Ad
        {
            public string Type, ActionName, Target, Markup;
        }

        public static readonly string CaFile = Path.Combine(Path.GetTempPath(), "adserver-ca.pem");

        private static readonly Dictionary<string, string> Slots = new Dictionary<string, string>
        {
            { "9", "320x48" }, { "10", "300x250" }, { "11", "728x90" }, { "12", "468x60" }, { "13", "120x600" }, { "15", "320x50" },
            { "21", "480x75" }, { "27", "500x130" }, { "28", "292x60" }, { "29", "250x250" }, { "30", "250x125" },
        };

        public readonly List<Request> Requests = new List<Request>();
        public readonly List<Ad> Ads = new List<Ad>();
        public readonly HashSet<string> Sites;
        private readonly Dictionary<string, string> m_clicks = new Dictionary<string, string>();
        private readonly Dictionary<string, X509Certificate2> m_certificates = new Dictionary<string, X509Certificate2>();
        private static readonly X509Certificate2 s_ca = Ca();
        private TcpListener m_listener;
        private int m_served;

        public AdServer(string folder = null)
        {
            folder = folder ?? Path.Combine(AppContext.BaseDirectory, "ads");
            foreach (string file in Directory.GetFiles(folder, "*.html").OrderBy(f => f))
            {
                string[] lines = File.ReadAllLines(file);
                var head = Regex.Matches(lines[0], "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
                Ads.Add(new Ad { Type = Path.GetFileName(file).Split('.')[0], ActionName = head["actionName"], Target = head["target"],
                    Markup = string.Join("\n", lines.Skip(1)) });
            }
            Sites = new HashSet<string>(File.ReadAllLines(Path.Combine(folder, "sites.txt")).Where(l => l.Length > 0));
        }

        public int Start(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(() =>
            {
                try { while (true) { TcpClient client = m_listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Serve(client)); } }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            m_listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string scheme = "http";
                    List<string> head = ReadHead(stream);
                    if (head[0].StartsWith("CONNECT "))
                    {
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(Certificate(head[0].Split(' ')[1].Split(':')[0]));
                        stream = tls;
                        scheme = "https";
                        head = ReadHead(stream);
                    }
                    var headers = head.Skip(1).Select(l => l.Split(':', 2)).ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
                    string value;
                    if (headers.TryGetValue("Expect", out value) && value == "100-continue") Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    var body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
                    for (int read = 0; read < body.Length; ) read += stream.Read(body, read, body.Length - read);
                    string[] line = head[0].Split(' ');
                    var url = new Uri(new Uri(scheme + "://" + headers["Host"]), line[1]);
                    var request = new Request
                    {
                        Method = line[0], Url = url.AbsoluteUri, Headers = headers,
                        Form = Encoding.UTF8.GetString(body).Split('&').Where(p => p.Length > 0).Select(p => p.Split('=', 2))
                            .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : ""),
                    };
                    lock (Requests) Requests.Add(request);
                    string target = null;
                    if (url.AbsolutePath == "/showad.asm" && request.Method == "POST")
                        Answer(stream, "200 OK", "text/xml; charset=utf-8", AdXml(request, url), null);
                    else if (url.AbsolutePath.StartsWith("/click/") && TryClick(url.AbsolutePath.Substring(7), out target))
                        Answer(stream, "302 Found", "text/plain; charset=utf-8", target, target);
                    else
                        Answer(stream, "404 Not Found", "text/plain", "", null);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is AuthenticationException)
                {
                    Console.Error.WriteLine("AdServer: " + e.Message);
                }
            }
        }

        private bool TryClick(string id, out string target)
        {
            lock (m_clicks) return m_clicks.TryGetValue(id, out target);
        }

        /// <summary>The first ad of the folder in turn that fits the slot, for a site it knows; else none (no fill).</summary>
        private string AdXml(Request request, Uri url)
        {
            var ads = new XElement("Ads");
            string site, slot, adType, size = null;
            if (!request.Headers.TryGetValue("x-mkhoj-siteid", out site)) request.Headers.TryGetValue("x-tordelor-siteid", out site);
            request.Form.TryGetValue("mk-ad-slot", out slot);
            if (request.Form.TryGetValue("adtype", out adType) && adType == "int") size = "320x480";
            else if (slot != null) Slots.TryGetValue(slot, out size);
            Ad ad = null;
            lock (Ads) if (Ads.Count > 0) ad = Ads[m_served++ % Ads.Count];
            if (site != null && Sites.Contains(site) && size != null && ad != null)
            {
                string id;
                lock (m_clicks) m_clicks[id = (m_clicks.Count + 1).ToString()] = ad.Target;
                ads.Add(new XElement("Ad", new XAttribute("type", ad.Type), new XAttribute("width", size.Split('x')[0]),
                    new XAttribute("height", size.Split('x')[1]), new XAttribute("actionName", ad.ActionName), new XCData(ad.Markup),
                    new XElement("AdURL", url.GetLeftPart(UriPartial.Authority) + "/click/" + id)));
            }
            return new XElement("AdResponse", ads).ToString();
        }

        private static List<string> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            for (int b; (b = stream.ReadByte()) >= 0; )
            {
                if (b != '\n') { if (b != '\r') line.Append((char)b); continue; }
                if (line.Length == 0) return lines;
                lines.Add(line.ToString());
                line.Clear();
            }
            throw new IOException("connection closed in the request head");
        }

        private static void Answer(Stream stream, string status, string type, string text, string location)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length
                + (location != null ? "\r\nLocation: " + location : "") + "\r\nConnection: close\r\n\r\n");
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The stand-in's CA: made once, kept in CaFile and its .key beside it.</summary>
        private static X509Certificate2 Ca()
        {
            string keyFile = Path.ChangeExtension(CaFile, ".key");
            if (!File.Exists(keyFile))
            {
                var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var request = new CertificateRequest("CN=Ad server stand-in CA", key, HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                File.WriteAllText(CaFile, request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10)).ExportCertificatePem());
                File.WriteAllText(keyFile, key.ExportPkcs8PrivateKeyPem());
            }
            return X509Certificate2.CreateFromPemFile(CaFile, keyFile);
        }

        /// <summary>A certificate for the host, issued by the stand-in's CA.</summary>
        private X509Certificate2 Certificate(string host)
        {
            lock (m_certificates)
            {
                X509Certificate2 certificate;
                if (m_certificates.TryGetValue(host, out certificate)) return certificate;
                var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(host);
                request.CertificateExtensions.Add(names.Build());
                byte[] serial = Guid.NewGuid().ToByteArray();
                serial[0] &= 0x7f;
                certificate = request.Create(s_ca, DateTimeOffset.UtcNow.AddDays(-1), s_ca.NotAfter, serial).CopyWithPrivateKey(key);
                return m_certificates[host] = certificate;
            }
        }

        public static void Main(string[] args)
        {
            var server = new AdServer(args.Length > 1 ? args[1] : null);
            int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Ad server stand-in on 127.0.0.1:{0}: set http_proxy and https_proxy to http://127.0.0.1:{0}"
                + " (https: start the client with SSL_CERT_FILE={1})", port, CaFile);
            for (int shown = 0; ; Thread.Sleep(200))
                lock (server.Requests)
                    for (; shown < server.Requests.Count; shown++) Console.WriteLine(server.Requests[shown].Method + " " + server.Requests[shown].Url);
        }
    }
}
