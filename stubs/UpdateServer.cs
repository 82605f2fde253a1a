// Stand-in for the vendor's update server, which can't be had here. It serves the files of one
// folder over HTTP, the way Updater.cs and Downloader.cs ask for them: the bare URL answers 200
// (their connection probe), and "<any path>?<name>" answers the bytes of <name>, a '/'-separated
// path relative to the folder. A missing file, or a name outside the folder, answers 404.
//
//   mono UpdateServer.exe <folder> <loopback address> <port>

using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UpdateServer
{
    public class UpdateServer : IDisposable
    {
        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public UpdateServer(string folder, string address, int port)
        {
            _root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            _listener.Prefixes.Add("http://" + address + ":" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(serve);
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    answer(context);
                }
                catch (Exception)
                {
                }
            }
        }

        private void answer(HttpListenerContext context)
        {
            byte[] body = new byte[0];
            string query = context.Request.Url.Query;
            if (query.Length > 1)
            {
                string name = Uri.UnescapeDataString(query.Substring(1)).Replace('/', Path.DirectorySeparatorChar);
                string path = Path.GetFullPath(Path.Combine(_root, name));
                if (path.StartsWith(_root, StringComparison.Ordinal) && File.Exists(path))
                    body = File.ReadAllBytes(path);
                else
                    context.Response.StatusCode = 404;
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <folder> <loopback address> <port>");
                return 2;
            }
            UpdateServer server = new UpdateServer(args[0], args[1], int.Parse(args[2]));
            server.Start();
            Console.WriteLine("Update-server stand-in: serving " + server._root + " on http://" + args[1] + ":" + args[2] + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
