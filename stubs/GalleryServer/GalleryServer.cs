// Stand-in of the two web servers the program calls by fixed host names: the template gallery with
// the licence check (www.gifface-host.example) and the social gallery (www.gallery-host.example,
// gallery-host.example). The program reaches it through the HTTP proxy setting, so each request
// arrives with its original host and path. It listens on 127.0.0.1 only; the port, the template
// folder and the data folder are settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace GalleryServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            int port = int.Parse(builder.Configuration["Port"] ?? "5080");
            string templates = builder.Configuration["TemplateFolder"] ?? Path.Combine(AppContext.BaseDirectory, "templates");
            string data = builder.Configuration["DataFolder"] ?? Path.Combine(Path.GetTempPath(), "gallery-data");
            Build(builder, port, templates, data).Run();
        }

        /// <summary>
        /// Starts the server in-process on 127.0.0.1:port, as the tests do.
        /// </summary>
        public static Gallery Start(int port, string templateFolder, string dataFolder)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = Build(builder, port, templateFolder, dataFolder);
            Task.Run(delegate { return app.StartAsync(); }).Wait();
            return (Gallery)app.Services.GetService(typeof(Gallery));
        }

        private static WebApplication Build(WebApplicationBuilder builder, int port, string templateFolder, string dataFolder)
        {
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            Gallery gallery = new Gallery(templateFolder, dataFolder);
            builder.Services.AddSingleton(gallery);
            WebApplication app = builder.Build();
            gallery.WebApp = app;
            app.Run(gallery.Handle);
            Console.WriteLine("GalleryServer: listening on 127.0.0.1:" + port + ", templates in " + templateFolder + ", data in " + dataFolder);
            return app;
        }
    }

    /// <summary>
    /// Answers the requests of the program from its own template folder and data folder.
    /// </summary>
    public class Gallery
    {
        private static readonly Regex TemplateGif = new Regex("^/testing/giffaceoffmaker/giffaceoffmaker([0-9]+)\\.gif$");
        private static readonly Regex TemplatePng = new Regex("^/testing/giffaceoffmaker_png/giffaceoffmaker([0-9]+)\\.png$");
        private static readonly Regex Uploader = new Regex("^/social-galleries/index\\.php/uploader/([^/]+)/?$");
        private static readonly Regex UserPage = new Regex("^/social-galleries/index\\.php/([^/]+)/?$");
        private readonly string _templates;
        private readonly string _data;
        private readonly object _gate = new object();

        /// <summary>
        /// The log of requests: method, host and path.
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        public WebApplication WebApp { get; internal set; }

        public Gallery(string templateFolder, string dataFolder)
        {
            _templates = templateFolder;
            _data = dataFolder;
            Directory.CreateDirectory(_data);
        }

        public async Task Handle(HttpContext context)
        {
            HttpRequest request = context.Request;
            string path = request.Path.Value;
            string entry = request.Method + " " + request.Host + path;
            lock (Requests)
            {
                Requests.Add(entry);
            }
            Console.WriteLine("GalleryServer: " + entry + request.QueryString);
            Match match;
            if (path == "/myoindex.php")
            {
                // The licence check: refused, so the answer carries no marker.
                Console.WriteLine("GalleryServer: licence check refused");
                await Text(context, "<html><head><title>Not licensed</title></head><body></body></html>", "text/html");
            }
            else if (path == "/testing/giffaceoffmaker/totalgifface.txt")
            {
                await Text(context, TemplateCount().ToString(), "text/plain");
            }
            else if ((match = TemplateGif.Match(path)).Success && File.Exists(TemplateFile(match)))
            {
                await Bytes(context, File.ReadAllBytes(TemplateFile(match)), "image/gif");
            }
            else if ((match = TemplatePng.Match(path)).Success && File.Exists(TemplateFile(match)))
            {
                await Bytes(context, Thumbnail(TemplateFile(match)), "image/png");
            }
            else if (path.StartsWith("/social-galleries/index.php/login2", StringComparison.Ordinal))
            {
                string[] user = FindUser(request.Query["username"]);
                await Text(context, user != null && user[1] == request.Query["password"] ? "success" : "failed", "text/plain");
            }
            else if (path.StartsWith("/social-galleries/index.php/signup2", StringComparison.Ordinal))
            {
                await Text(context, SignUp(request.Query["username"], request.Query["password"], request.Query["email"]), "text/plain");
            }
            else if (request.Method == "POST" && (match = Uploader.Match(path)).Success)
            {
                string folder = Path.Combine(_data, "galleries", Path.GetFileName(match.Groups[1].Value));
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, Path.GetFileName((string)request.Query["filename"]));
                using (FileStream output = File.Create(file))
                {
                    await request.Body.CopyToAsync(output);
                }
                Console.WriteLine("GalleryServer: stored " + file);
                await Text(context, "success", "text/plain");
            }
            else if ((match = UserPage.Match(path)).Success)
            {
                await Text(context, GalleryPage(match.Groups[1].Value), "text/html");
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        /// <summary>
        /// Templates are giffaceoffmaker1.gif, giffaceoffmaker2.gif, ... without a gap.
        /// </summary>
        private int TemplateCount()
        {
            int count = 0;
            while (File.Exists(Path.Combine(_templates, "giffaceoffmaker" + (count + 1) + ".gif")))
            {
                count++;
            }
            return count;
        }

        private string TemplateFile(Match match)
        {
            return Path.Combine(_templates, "giffaceoffmaker" + match.Groups[1].Value + ".gif");
        }

        /// <summary>
        /// The template's first frame as PNG.
        /// </summary>
        private static byte[] Thumbnail(string gifFile)
        {
            using (SKBitmap bitmap = SKBitmap.Decode(gifFile))
            {
                using (SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return data.ToArray();
                }
            }
        }

        private string UsersFile
        {
            get { return Path.Combine(_data, "users.txt"); }
        }

        /// <summary>
        /// A registered user as name, password and email, or null.
        /// </summary>
        private string[] FindUser(string name)
        {
            lock (_gate)
            {
                if (!File.Exists(UsersFile))
                {
                    return null;
                }
                foreach (string line in File.ReadAllLines(UsersFile))
                {
                    string[] fields = line.Split('\t');
                    if (fields.Length == 3 && fields[0] == name)
                    {
                        return fields;
                    }
                }
                return null;
            }
        }

        private string SignUp(string name, string password, string email)
        {
            lock (_gate)
            {
                string[] lines = File.Exists(UsersFile) ? File.ReadAllLines(UsersFile) : new string[0];
                foreach (string line in lines)
                {
                    string[] fields = line.Split('\t');
                    if (fields[0] == name)
                    {
                        return "usererror";
                    }
                    if (fields.Length == 3 && fields[2] == email)
                    {
                        return "emailerror";
                    }
                }
                File.AppendAllText(UsersFile, name.Replace("\t", " ") + "\t" + password.Replace("\t", " ") + "\t" + email.Replace("\t", " ") + "\n");
                return "success";
            }
        }

        private string GalleryPage(string user)
        {
            StringBuilder page = new StringBuilder();
            page.Append("<html><body><h1>Gallery of " + WebUtility.HtmlEncode(user) + "</h1><ul>");
            string folder = Path.Combine(_data, "galleries", Path.GetFileName(user));
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder);
                Array.Sort(files);
                foreach (string file in files)
                {
                    page.Append("<li>" + WebUtility.HtmlEncode(Path.GetFileName(file)) + "</li>");
                }
            }
            page.Append("</ul></body></html>");
            return page.ToString();
        }

        private static Task Text(HttpContext context, string text, string type)
        {
            return Bytes(context, Encoding.UTF8.GetBytes(text), type);
        }

        private static Task Bytes(HttpContext context, byte[] body, string type)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength = body.Length;
            return context.Response.Body.WriteAsync(body, 0, body.Length);
        }
    }
}
