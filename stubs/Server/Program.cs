// Stand-in for the app's web servers: module and image downloads, the standards store and the study server.
// The app reaches it when PROGRAM_SERVER is set (see RALNOFEN.Web.Web.Resolve).
//   dotnet run --project stubs/Server -- --root DIR --port N
//   dotnet run --project stubs/Server -- --make DIR    (writes the app's downloads into DIR, see DataMaker)
// GET /a/b answers the file DIR/a/b (404 when missing). POST and PUT keep their body in DIR/posted/ and answer the
// file DIR/a/b when there is one (a canned reply, e.g. for the meter's /Remote/Data), else a small JSON receipt.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        private static int postedCount;

        public static int Main(string[] args)
        {
            string root = Directory.GetCurrentDirectory();
            int port = 8080;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--root")
                {
                    root = args[++i];
                }
                else if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--make")
                {
                    DataMaker.Make(Path.GetFullPath(args[++i]));
                    return 0;
                }
            }
            root = Path.GetFullPath(root);
            string posted = Path.Combine(root, "posted");
            postedCount = Directory.Exists(posted) ? Directory.GetFiles(posted).Length : 0;

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                Console.WriteLine($"Serving {root} on http://localhost:{port}/");

                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context, root));
                }
            }
        }

        private static void Handle(HttpListenerContext context, string root)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                string relative = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
                string file = Path.GetFullPath(Path.Combine(root, relative));
                bool inside = file.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
                bool exists = inside && File.Exists(file);

                if (request.HttpMethod == "POST" || request.HttpMethod == "PUT")
                {
                    string stored = Store(request, root, relative);
                    if (exists)
                    {
                        Answer(response, 200, File.ReadAllBytes(file), ContentType(file));
                    }
                    else
                    {
                        string receipt = $"{{\"ok\":true,\"stored\":\"{stored.Replace("\\", "/")}\"}}";
                        Answer(response, 200, Encoding.UTF8.GetBytes(receipt), "application/json");
                    }
                }
                else if (request.HttpMethod == "GET" && exists)
                {
                    Answer(response, 200, File.ReadAllBytes(file), ContentType(file));
                }
                else
                {
                    Answer(response, 404, Encoding.UTF8.GetBytes("{\"error\":\"not found\"}"), "application/json");
                }
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {response.StatusCode}");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.Abort();
            }
        }

        /// <summary>Writes the request body to root/posted/NNNN_METHOD_path and returns that path relative to root.</summary>
        private static string Store(HttpListenerRequest request, string root, string relative)
        {
            string directory = Path.Combine(root, "posted");
            Directory.CreateDirectory(directory);

            int number = Interlocked.Increment(ref postedCount);
            string name = $"{number:0000}_{request.HttpMethod}_{relative.Replace('/', '_')}";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            using (FileStream output = File.Create(Path.Combine(directory, name)))
            {
                request.InputStream.CopyTo(output);
            }
            return Path.Combine("posted", name);
        }

        private static void Answer(HttpListenerResponse response, int status, byte[] body, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        private static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json":
                    return "application/json";
                case ".png":
                    return "image/png";
                case ".zip":
                    return "application/zip";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
