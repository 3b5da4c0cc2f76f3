// Stand-in for the web site the plug-in came from: serves a folder's files by URL path (the query
// is ignored) on 127.0.0.1 and tells each request with its status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Browser
{
    public class SiteServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string root;

        /// <summary>Every request, as "GET /path?query 200".</summary>
        public readonly List<string> Requests = new List<string>();

        /// <summary>A site that answers by more than the path: given the path and query, a text to answer, or null for the file.</summary>
        public Func<string, string> Answer;

        public event Action<string> Logged;

        public SiteServer(string root, int port)
        {
            this.root = Path.GetFullPath(root);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(new Func<Task>(Serve));
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Respond(context);
            }
        }

        void Respond(HttpListenerContext context)
        {
            string pathAndQuery = context.Request.Url.PathAndQuery;
            string file = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            string answer = Answer == null ? null : Answer(pathAndQuery);
            byte[] body = answer != null ? System.Text.Encoding.UTF8.GetBytes(answer)
                : File.Exists(file) && file.StartsWith(root) ? File.ReadAllBytes(file) : null;
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
            string line = "site: " + context.Request.HttpMethod + " " + pathAndQuery + " " + context.Response.StatusCode;
            lock (Requests)
            {
                Requests.Add(line);
            }
            if (Logged != null)
            {
                Logged(line);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
