using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SWCenter_v3.Tests
{
    /// <summary>
    /// One test's world: a temporary folder holding the server's files, an install folder, a
    /// download folder and %TEMP%; the update-server stand-in serving the server folder on a free
    /// loopback port; GlobalSettings pointed at all of them; and the main window as Program makes it.
    /// </summary>
    public sealed class TestEnv : IDisposable
    {
        public readonly string Server;
        public readonly string Install;
        public readonly string Download;
        public readonly string Temp;
        private readonly string _dir;
        private static readonly string PATH = Environment.GetEnvironmentVariable("PATH");
        private readonly UpdateServer.UpdateServer _server;

        /// <summary>The file in which the stand-in xdg-open notes the folder it was given.</summary>
        public string Opened { get { return Path.Combine(_dir, "opened"); } }

        public TestEnv(bool server_up = true)
        {
            _dir = Path.Combine(Path.GetTempPath(), "swc_" + Guid.NewGuid().ToString("N"));
            Server = Path.Combine(_dir, "server");
            Install = Path.Combine(_dir, "install");
            Download = Path.Combine(_dir, "download");
            Temp = Path.Combine(_dir, "temp");
            Directory.CreateDirectory(Server);
            Directory.CreateDirectory(Path.Combine(Install, "Common"));
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("TEMP", Temp);
            // The download jobs end by starting xdg-open on their folder: this one notes the folder.
            string bin = Path.Combine(_dir, "bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"$0.txt\" && mv \"$0.txt\" \"" + Opened + "\"\n");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "+x " + bin + "/xdg-open") { UseShellExecute = false }).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + PATH);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GlobalSettings.UPDATE_URL = "http://127.0.0.1:" + port + "/update";
            GlobalSettings.DOWNLOAD_URL = "http://127.0.0.1:" + port + "/download";
            GlobalSettings.UPDATE_PATH = Install;
            GlobalSettings.DOWNLOAD_PATH = Download;
            GlobalSettings.DO_NOT_DOWNLOAD = false;
            if (server_up)
            {
                _server = new UpdateServer.UpdateServer(Server, "127.0.0.1", port);
                _server.Start();
            }
        }

        /// <summary>Creates and shows the main window as Program.Main does.</summary>
        public MainFrame open_main_frame()
        {
            GlobalSettings.MAINFRAME = new MainFrame();
            GlobalSettings.MAINFRAME.Show();
            Application.DoEvents();
            return GlobalSettings.MAINFRAME;
        }

        /// <summary>Writes a file under root and returns its list line "rel|md5".</summary>
        public static string put(string root, string rel, string content)
        {
            string path = Path.Combine(root, rel.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return rel + "|" + BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(content))).Replace("-", "").ToLower();
        }

        public void write_list(string name, params string[] lines)
        {
            File.WriteAllText(Path.Combine(Server, name), string.Join("\r\n", lines) + "\r\n");
        }

        public static string read(string root, string rel)
        {
            return File.ReadAllText(Path.Combine(root, rel));
        }

        /// <summary>The control of that name directly inside parent.</summary>
        public static Control find(Control parent, string name)
        {
            return parent.Controls.Find(name, false)[0];
        }

        /// <summary>Pumps the message loop until done() holds, at most the given seconds.</summary>
        public static void pump_until(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
            Assert.True(done(), "timed out");
        }

        /// <summary>Runs act on the next modal form (not the main window) once it is shown.</summary>
        public static void when_dialog_shown(Action<Form> act)
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f != GlobalSettings.MAINFRAME && f.Visible)
                    {
                        timer.Dispose();
                        act(f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            if (GlobalSettings.MAINFRAME != null)
                GlobalSettings.MAINFRAME.Dispose();
            GlobalSettings.MAINFRAME = null;
            if (_server != null)
                _server.Dispose();
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
