using System.Configuration;

namespace SWCenter_v3
{
    /// <summary>
    /// Settings read from appSettings in App.config; MAINFRAME is set by Program.
    /// </summary>
    public static class GlobalSettings
    {
        public static MainFrame MAINFRAME;
        public static string UPDATE_URL = ConfigurationManager.AppSettings["UPDATE_URL"];
        public static string DOWNLOAD_URL = ConfigurationManager.AppSettings["DOWNLOAD_URL"];
        // A relative folder is taken from where the program starts.
        public static string DOWNLOAD_PATH = full_path(ConfigurationManager.AppSettings["DOWNLOAD_PATH"]);
        public static string UPDATE_PATH = ConfigurationManager.AppSettings["UPDATE_PATH"];
        public static bool DO_NOT_DOWNLOAD = "true".Equals(ConfigurationManager.AppSettings["DO_NOT_DOWNLOAD"], System.StringComparison.OrdinalIgnoreCase);

        private static string full_path(string path)
        {
            return string.IsNullOrEmpty(path) ? path : System.IO.Path.GetFullPath(path);
        }
    }
}
