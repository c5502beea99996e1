// Stand-in for the two servers RenmeDor.exe talks to: the base web service (SOAP 1.1,
// document/literal, at /Services/BaseService/Service.asmx, answering from agencies.xml) and the
// update host (/Updates/Version_X/..., serving the files of a program folder). Localhost only.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace BaseService
{
    public class Server
    {
        const string ServiceNamespace = "http://tempuri.org/";
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        const string ServicePath = "/Services/BaseService/Service.asmx";
        const string ManifestName = "CPMain4.exe.config.txt";

        static readonly string[] MetricsParameters = { "agencyName", "domainName", "hostName", "machineName", "userName", "userDomain",
            "versionPreloaded", "numberFilesPreloaded", "totalSizePreloaded", "totalTimePreloading", "errorCount", "errorDescription" };

        readonly HttpListener listener = new HttpListener();
        readonly int port;
        readonly string programFolder;
        readonly string dataFolder;

        /// <param name="port">the localhost port to listen on</param>
        /// <param name="programFolder">the files the update host offers for every version</param>
        /// <param name="dataFolder">holds agencies.xml; metrics.log is written there</param>
        public Server(int port, string programFolder, string dataFolder)
        {
            this.port = port;
            this.programFolder = Path.GetFullPath(programFolder);
            this.dataFolder = dataFolder;
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => answer(context));
            }
        }

        void answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                int fileStart = path.IndexOf('/', "/Updates/".Length) + 1;
                if (context.Request.HttpMethod == "POST" && path == ServicePath)
                    soap(context.Request.InputStream, response);
                else if (context.Request.HttpMethod == "GET" && path.StartsWith("/Updates/Version_") && fileStart > 0)
                    update(path.Substring(fileStart), response);
                else
                    response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        // ---- update host ----

        void update(string file, HttpListenerResponse response)
        {
            string source = file.EndsWith(".zip") ? programFile(file.Substring(0, file.Length - 4)) : null;
            if (file == ManifestName)
                write(response, "text/plain", manifest());
            else if (source != null)
                write(response, "application/zip", zip(source));
            else
                response.StatusCode = 404;
        }

        /// <summary>The full path of a file of the program folder, or null when there is none.</summary>
        string programFile(string name)
        {
            string full = Path.GetFullPath(Path.Combine(programFolder, name));
            return full.StartsWith(programFolder + Path.DirectorySeparatorChar) && File.Exists(full) ? full : null;
        }

        /// <summary>
        /// The update manifest: a dependentAssembly for each file of the program folder, files in a
        /// subfolder carrying the subfolder's name as their culture.
        /// </summary>
        byte[] manifest()
        {
            const string asm = "urn:schemas-microsoft-com:asm.v1";
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("configuration");
                w.WriteStartElement("runtime");
                w.WriteStartElement("assemblyBinding", asm);
                foreach (string file in Directory.GetFiles(programFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string culture = Path.GetDirectoryName(file).Substring(programFolder.Length).TrimStart(Path.DirectorySeparatorChar);
                    w.WriteStartElement("dependentAssembly", asm);
                    w.WriteStartElement("assemblyIdentity", asm);
                    w.WriteAttributeString("name", Path.GetFileNameWithoutExtension(file));
                    w.WriteAttributeString("extension", Path.GetExtension(file).TrimStart('.'));
                    w.WriteAttributeString("size", new FileInfo(file).Length.ToString());
                    w.WriteAttributeString("md5sum", md5(file));
                    if (culture.Length > 0)
                        w.WriteAttributeString("culture", culture);
                    w.WriteEndElement();
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file);
                    if (fvi.FileVersion != null)
                    {
                        string version = string.Join(".", fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
                        w.WriteStartElement("bindingRedirect", asm);
                        w.WriteAttributeString("oldVersion", "0.0.0.0-" + version);
                        w.WriteAttributeString("newVersion", version);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndDocument();
            }
            return stream.ToArray();
        }

        static string md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>The file alone in a zip archive, under its bare name.</summary>
        static byte[] zip(string file)
        {
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
            using (Stream source = File.OpenRead(file))
            {
                source.CopyTo(entry);
            }
            return stream.ToArray();
        }

        static void write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        // ---- base web service ----

        void soap(Stream input, HttpListenerResponse response)
        {
            var request = new XmlDocument();
            request.Load(input);
            var ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soap", SoapNamespace);
            var call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
            Func<string, string> arg = name => call[name, ServiceNamespace]?.InnerText ?? "";
            XmlElement agency = findAgency(arg("agencyName"));

            switch (call.LocalName)
            {
                case "TestConnection":
                    string archive = arg("archiveName");
                    bool known = agency != null && (archive.Length == 0 || agency.SelectNodes("archive").Cast<XmlNode>().Any(a => a.InnerText == archive));
                    reply(response, call.LocalName, w => w.WriteString(known ? "true" : "false"));
                    break;
                case "GetDatabaseVersionSettings":
                    if (agency == null)
                    {
                        fault(response, "Unknown agency: " + arg("agencyName"));
                        break;
                    }
                    reply(response, call.LocalName, w =>
                    {
                        foreach (XmlElement setting in agency.SelectNodes("setting"))
                        {
                            w.WriteStartElement("VersionSettings", ServiceNamespace);
                            w.WriteElementString("Key", ServiceNamespace, setting.GetAttribute("key"));
                            w.WriteElementString("Value", ServiceNamespace, setting.GetAttribute("value").Replace("{port}", port.ToString()));
                            w.WriteEndElement();
                        }
                    });
                    break;
                case "SubmitVersionPreloadMetrics":
                    lock (listener)
                    {
                        File.AppendAllText(Path.Combine(dataFolder, "metrics.log"), string.Join("|", MetricsParameters.Select(arg)) + Environment.NewLine);
                    }
                    reply(response, call.LocalName, w => w.WriteString("true"));
                    break;
                case "GetPreDownloadVersion":
                    reply(response, call.LocalName, w => w.WriteString(agency == null ? "" : agency.GetAttribute("preDownloadVersion")));
                    break;
                default:
                    fault(response, "Unknown operation: " + call.LocalName);
                    break;
            }
        }

        XmlElement findAgency(string name)
        {
            var data = new XmlDocument();
            data.Load(Path.Combine(dataFolder, "agencies.xml"));
            return data.DocumentElement.SelectNodes("agency").Cast<XmlElement>().FirstOrDefault(a => a.GetAttribute("name") == name);
        }

        static void reply(HttpListenerResponse response, string operation, Action<XmlWriter> writeResult)
        {
            envelope(response, w =>
            {
                w.WriteStartElement(operation + "Response", ServiceNamespace);
                w.WriteStartElement(operation + "Result", ServiceNamespace);
                writeResult(w);
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        static void fault(HttpListenerResponse response, string message)
        {
            response.StatusCode = 500;
            envelope(response, w =>
            {
                w.WriteStartElement("soap", "Fault", SoapNamespace);
                w.WriteElementString("faultcode", "soap:Server");
                w.WriteElementString("faultstring", message);
                w.WriteElementString("detail", "");
                w.WriteEndElement();
            });
        }

        static void envelope(HttpListenerResponse response, Action<XmlWriter> writeBody)
        {
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNamespace);
                w.WriteStartElement("soap", "Body", SoapNamespace);
                writeBody(w);
                w.WriteEndDocument();
            }
            write(response, "text/xml; charset=utf-8", stream.ToArray());
        }
    }
}
