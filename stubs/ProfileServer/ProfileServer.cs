// Stand-in for the vendor's management/licence server (the SOAP service behind
// Shared.ProfileAccess.solderia_profileManagement and the backup module's restore download).
// Every registration and licence call is refused; it never makes a device licensed.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ProfileServer
{
    class Program
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        static readonly string[] LicenceCalls = { "registerHandset", "updateLicensePin" };

        static readonly string[] OneWayCalls = { "reportHandsetVirus" };

        static string backupDir;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 80;
            backupDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backups");
            Directory.CreateDirectory(backupDir);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("ProfileServer listening on http://127.0.0.1:{0}/", port);
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    try { Reply(ctx, 500, "text/plain", ex.Message); } catch (Exception) { }
                }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;

            if (req.HttpMethod == "GET" && req.Url.AbsolutePath == "/service/restore_handset.backup")
            {
                string token = (req.QueryString["tkn"] ?? "").ToLowerInvariant();
                string file = Path.Combine(backupDir, token + ".txt");
                string text = IsToken(token) && File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : "";
                Reply(ctx, 200, "text/plain; charset=utf-8", text);
                return;
            }

            if (req.HttpMethod != "POST")
            {
                Reply(ctx, 404, "text/plain", "");
                return;
            }

            XmlDocument doc = new XmlDocument();
            using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                doc.LoadXml(reader.ReadToEnd());
            }
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", SoapNs);
            XmlElement call = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/*[1]", ns);

            string op = (req.Headers["SOAPAction"] ?? "").Trim('"');
            if (op.StartsWith("urn:"))
                op = op.Substring(4);
            if (op == "" && call != null)
                op = call.LocalName;

            if (Array.IndexOf(LicenceCalls, op) >= 0)
            {
                Fault(ctx, "Registration refused: the licence server does not accept this registration code.");
            }
            else if (Array.IndexOf(OneWayCalls, op) >= 0)
            {
                Reply(ctx, 202, "text/xml; charset=utf-8", "");
            }
            else if (op == "sendBackupFile" && call != null)
            {
                XmlElement contents = Part(doc, call, "contents");
                byte[] data = Convert.FromBase64String(contents.InnerText);
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(data)));

                string token = NewToken();
                File.WriteAllText(Path.Combine(backupDir, token + ".txt"), text, new UTF8Encoding(false));
                Console.WriteLine("backup token: " + token);
                Console.Out.Flush();

                Reply(ctx, 200, "text/xml; charset=utf-8",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<soap:Envelope xmlns:soap=\"" + SoapNs + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                    "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                    "<tns:sendBackupFileResponse xmlns:tns=\"urn:profilemanagementservice\">" +
                    "<body xsi:type=\"xsd:string\">" + token + "</body>" +
                    "</tns:sendBackupFileResponse></soap:Body></soap:Envelope>");
            }
            else
            {
                Fault(ctx, "handset not registered");
            }
        }

        // An RPC/encoded part is either inline or a reference (href="#id") to a multi-ref element in the body.
        static XmlElement Part(XmlDocument doc, XmlElement call, string name)
        {
            foreach (XmlNode node in call.ChildNodes)
            {
                XmlElement el = node as XmlElement;
                if (el == null || el.LocalName != name)
                    continue;
                string href = el.GetAttribute("href");
                if (href.StartsWith("#"))
                    return (XmlElement)doc.SelectSingleNode("//*[@id='" + href.Substring(1) + "']");
                return el;
            }
            throw new ArgumentException("missing part " + name);
        }

        // Tokens are 10 hex digits, which the restore screen's token check (9 to 10 hex chars) accepts.
        static string NewToken()
        {
            byte[] bytes = new byte[5];
            string token;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                do
                {
                    rng.GetBytes(bytes);
                    token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
                }
                while (File.Exists(Path.Combine(backupDir, token + ".txt")));
            }
            return token;
        }

        static bool IsToken(string token)
        {
            return Regex.IsMatch(token, "^[a-f0-9]{9,10}$");
        }

        static void Fault(HttpListenerContext ctx, string reason)
        {
            Reply(ctx, 500, "text/xml; charset=utf-8",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body><soap:Fault>" +
                "<faultcode>soap:Server</faultcode><faultstring>" + reason + "</faultstring>" +
                "</soap:Fault></soap:Body></soap:Envelope>");
        }

        static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.KeepAlive = false;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
