// Stand-in for the vendor's servers: the download hosts and the RahAmoozSerial web service.
// Internet_Update reaches it through the http_proxy setting, so no address in the program changes.
// It serves the folder named on its command line and says nothing that it does not find there.
// Usage: mono UpdateServer.exe FOLDER PORT
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace UpdateServer
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Service = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("Serving " + folder + " on port " + args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, folder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            if (request.HttpMethod == "POST")
            {
                // File_LastVersions(source): the file in FOLDER/<source>/, with the build part of its file version.
                string source = XDocument.Load(request.InputStream).Descendants(Service + "source").Single().Value;
                string directory = Path.Combine(folder, source);
                string file = Directory.Exists(directory) ? Directory.GetFiles(directory).FirstOrDefault() : null;
                XElement result = new XElement(Service + "File_LastVersionsResult");
                if (file != null)
                {
                    string name = Path.GetFileName(file);
                    result.Add(new XElement(Service + "FileName", name),
                        new XElement(Service + "Version", FileVersionInfo.GetVersionInfo(file).FileBuildPart),
                        new XElement(Service + "FullURL", "http://" + request.UserHostName + "/" + source + "/" + name));
                }
                body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                    new XElement(Service + "File_LastVersionsResponse", result))).ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            else
            {
                string path = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                if (!File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = File.ReadAllBytes(path);
            }
            context.Response.ContentLength64 = body.Length;
            if (request.HttpMethod != "HEAD")
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
