using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SWCenter_v3
{
    public static class Utils
    {
        /// <summary>
        /// True when the file exists and its MD5 equals the list entry's; false otherwise.
        /// </summary>
        public static bool compare_file(string path, RepoUpdateFile ruf)
        {
            try
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    string hash = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", string.Empty);
                    return hash.Equals(ruf.MD5, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void kill_process(string name)
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName(name))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// How a folder is opened through the shell: its "open" verb on Windows. Mono 6.8 no
        /// longer hands a folder on to xdg-open itself, so elsewhere xdg-open is started with it.
        /// </summary>
        public static ProcessStartInfo open_folder(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return new ProcessStartInfo { FileName = path, UseShellExecute = true, Verb = "open" };
            return new ProcessStartInfo { FileName = "xdg-open", Arguments = "\"" + path + "\"", UseShellExecute = false };
        }

        /// <summary>
        /// Lets the user pick the update package; null when cancelled.
        /// </summary>
        public static UpdateFile[] get_update_files()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Select update package";
                dialog.Filter = "Update package (*.zip)|*.zip|All files (*.*)|*.*";
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                return new UpdateFile[] { new UpdateFile { File = Path.GetFileName(dialog.FileName), Path = dialog.FileName } };
            }
        }
    }
}
