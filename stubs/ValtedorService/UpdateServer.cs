// Stand-in for the product's update server: serves the files of one folder over HTTPS, so the
// update checks' "https://portal.vendor.example/UpdateInfo.meta" can be answered on this machine.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace ValtedorService
{
    public class UpdateServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public UpdateServer(string prefix, string folder)
        {
            this.folder = Path.GetFullPath(folder);
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                string file = Path.GetFullPath(Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/')));
                try
                {
                    if (!file.StartsWith(folder) || !File.Exists(file))
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }
    }
}
