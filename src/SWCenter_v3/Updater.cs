/*
 * Finds an existing installation of the suite's components, reads their installed versions,
 * fetches the server's version list, and updates components either online or from a local zip
 * package. Each online component update runs the same pipeline: scan local files into relative
 * paths, probe the server, download list.plist into a random temp folder, queue entries whose
 * checksum differs or that are missing, download them with up to four attempts each, copy them
 * over the install folder, then delete the temp folder. All network work runs on short-lived STA
 * background threads while the calling thread pumps Application.DoEvents until they end, so each
 * call blocks its caller but keeps windows repainting. GlobalSettings.UPDATE_PATH is the shared
 * install root: the search methods set it and every update method builds its paths from it, so it
 * must be known before any update runs. Progress is written through set_status, and most failures
 * are swallowed and turned into a false result or a status line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Reflection;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Net;

namespace SWCenter_v3
{
    /// <summary>
    /// Holds no instance state: every member is static, and the only state kept across calls is
    /// _rnd plus the GlobalSettings values that these methods set and read.
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Shared generator for temp folder names and for the .tmp names used by update_sw_updater;
        /// it is only called on the thread running an update method, never inside the worker
        /// delegates.
        /// </summary>
        public static Random _rnd;
        public static bool _asked_for_target_dir;

        static Updater()
        {
            DateTime now = DateTime.Now;
            // The seed is the product of two millisecond readings, each 0 to 999, so it ranges
            // from 0 to 998001; readings of 500 and 501 give 250500. The two readings are taken
            // separately, so they can differ if the clock ticks between them.
            Updater._rnd = new Random(now.Millisecond * DateTime.Now.Millisecond);
            Updater._asked_for_target_dir = false;
        }

        /// <summary>
        /// Finds the install root by trying, in order, the process's current directory,
        /// GlobalSettings.UPDATE_PATH, the default install directory and finally a folder picker; a
        /// candidate counts as found if any one of Common, KVMConfig, KVMControl, KVMServer or
        /// Tools exists under it. It always returns four InstallInfo entries in the order config,
        /// control, server, updater, probed against whichever directory text holds at the end, even
        /// if no candidate matched.
        /// </summary>
        public static InstallInfo[] search_local_installs()
        {
            // Starting candidate; it is reassigned as each fallback is tried, and whatever it
            // holds when the chain stops is what the four probes below use.
            string text = Environment.CurrentDirectory;
            try
            {
                // If the current directory already contains any of the five component folders, all
                // fallbacks are skipped and UPDATE_PATH is not touched here; search_software sets
                // it later when a probe succeeds.
                if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                {
                    // A non-empty saved root is tried before the default directory; a null or
                    // empty one goes straight to the default directory in the else branch.
                    if (GlobalSettings.UPDATE_PATH != null && GlobalSettings.UPDATE_PATH.Length > 0)
                    {
                        text = GlobalSettings.UPDATE_PATH;
                        if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                        {
                            text = Updater.get_default_install_dir();
                            if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                            {
                                // Last resort: ask the user. The using block disposes the dialog
                                // whether or not a folder was chosen.
                                using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                                {
                                    // set_status gets false, so this message goes only to the main
                                    // frame's status and not to the _update_frame_0 page that the
                                    // update methods also write to.
                                    Updater.set_status("¤ KVMSuite installation directory not found! Please select a directory where KVMSuite is installed.", false);
                                    folderBrowserDialog.Description = "KVMSuite installation directory not found! Please select a directory where KVMSuite is installed";
                                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                                    {
                                        // A picked folder must pass a stricter test than
                                        // auto-detection: it needs both Common and KVMConfig,
                                        // while the checks above accept any one of five folders. A
                                        // folder holding only KVMServer and Tools, for example, is
                                        // rejected here.
                                        if (Directory.Exists(folderBrowserDialog.SelectedPath + "\\Common") && Directory.Exists(folderBrowserDialog.SelectedPath + "\\KVMConfig"))
                                        {
                                            // Saving the choice means later calls take the
                                            // UPDATE_PATH branch and find this folder before
                                            // reaching the picker again.
                                            GlobalSettings.UPDATE_PATH = folderBrowserDialog.SelectedPath;
                                            Updater.set_status("-> KVMSuite directory set to " + folderBrowserDialog.SelectedPath, false);
                                            text = folderBrowserDialog.SelectedPath;
                                        }
                                        else
                                        {
                                            // On rejection text keeps the previous candidate, so
                                            // the probes at the end still run against it and
                                            // report each absent component as not installed.
                                            Updater.set_status("-> KVMSuite installation not found!", false);
                                            Updater.set_status("-> KVMSuite installation directory not set!", false);
                                        }
                                    }
                                    else
                                    {
                                        // Cancelling the dialog has the same outcome as choosing
                                        // an unsuitable folder.
                                        Updater.set_status("-> KVMSuite installation not found!", false);
                                        Updater.set_status("-> KVMSuite installation directory not set!", false);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No saved root: get_default_install_dir computes the location from the
                        // Program Files environment variables.
                        text = Updater.get_default_install_dir();
                        if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                        {
                            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                            {
                                Updater.set_status("¤ KVMSuite installation directory not found! Please select a directory where KVMSuite is installed.", false);
                                folderBrowserDialog.Description = "KVMSuite installation directory not found! Please select a directory where KVMSuite is installed";
                                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                                {
                                    // Same stricter two-folder test as the picker in the other
                                    // branch.
                                    if (Directory.Exists(folderBrowserDialog.SelectedPath + "\\Common") && Directory.Exists(folderBrowserDialog.SelectedPath + "\\KVMConfig"))
                                    {
                                        GlobalSettings.UPDATE_PATH = folderBrowserDialog.SelectedPath;
                                        Updater.set_status("-> KVMSuite directory set to " + folderBrowserDialog.SelectedPath, false);
                                        text = folderBrowserDialog.SelectedPath;
                                    }
                                    else
                                    {
                                        Updater.set_status("-> KVMSuite installation not found!", false);
                                        Updater.set_status("-> KVMSuite installation directory not set!", false);
                                    }
                                }
                                else
                                {
                                    Updater.set_status("-> KVMSuite installation not found!", false);
                                    Updater.set_status("-> KVMSuite installation directory not set!", false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Built after the try block, so an exception from Directory.Exists or the dialog still
            // yields four results, probed against the last candidate assigned. Each probe
            // overwrites UPDATE_PATH with text when its folder exists and its executable's version
            // can be read, so UPDATE_PATH is left unchanged only if every probe fails.
            return new InstallInfo[] {
                Updater.search_config(text),
                Updater.search_control(text),
                Updater.search_server(text),
                Updater.search_updater(text)
            };
        }

        /// <summary>
        /// Probes dir\KVMConfig\KVMConfig.exe; the Config, Control and Server wrappers differ only
        /// in the folder name they pass.
        /// </summary>
        public static InstallInfo search_config(string dir)
        {
            return Updater.search_software(dir, "\\KVMConfig", false);
        }

        public static InstallInfo search_control(string dir)
        {
            return Updater.search_software(dir, "\\KVMControl", false);
        }

        public static InstallInfo search_server(string dir)
        {
            return Updater.search_software(dir, "\\KVMServer", false);
        }

        /// <summary>
        /// Tools is the odd one out: its executable is SWUpdater.exe rather than a name built from
        /// the folder, hence the true flag.
        /// </summary>
        public static InstallInfo search_updater(string dir)
        {
            return Updater.search_software(dir, "\\Tools", true);
        }

        /// <summary>
        /// Reports one component: if dir + id exists, reads the product version of its executable
        /// and formats it as major.minor plus a letter for build parts 1 to 7; otherwise, or on any
        /// exception such as an unreadable executable, returns an InstallInfo with only
        /// NOT_INSTALLED_F set. id must begin with a backslash because it is appended to dir
        /// directly.
        /// </summary>
        private static InstallInfo search_software(string dir, string id, bool updater = false)
        {
            try
            {
                if (Directory.Exists(dir + id))
                {
                    FileVersionInfo fileVersionInfo;
                    if (updater)
                    {
                        fileVersionInfo = FileVersionInfo.GetVersionInfo(dir + id + "\\SWUpdater.exe");
                    }
                    else
                    {
                        // Non-updater executables are named after their folder, so id appears
                        // twice: dir C:\X with id \KVMConfig gives C:\X\KVMConfig\KVMConfig.exe.
                        fileVersionInfo = FileVersionInfo.GetVersionInfo(dir + id + id + ".exe");
                    }
                    // Only the product version is used; the file version and ProductPrivatePart
                    // are ignored. Example: product version 3.2.1 gives "3.2" here and the build
                    // check below appends "a", making "3.2a"; a build part of 0 or anything above
                    // 7 appends nothing, so 3.2.9 is reported as "3.2".
                    string text = fileVersionInfo.ProductMajorPart.ToString() + "." + fileVersionInfo.ProductMinorPart.ToString();
                    if (fileVersionInfo.ProductBuildPart == 1)
                    {
                        text += "a";
                    }
                    else if (fileVersionInfo.ProductBuildPart == 2)
                    {
                        text += "b";
                    }
                    else if (fileVersionInfo.ProductBuildPart == 3)
                    {
                        text += "c";
                    }
                    else if (fileVersionInfo.ProductBuildPart == 4)
                    {
                        text += "d";
                    }
                    else if (fileVersionInfo.ProductBuildPart == 5)
                    {
                        text += "e";
                    }
                    else if (fileVersionInfo.ProductBuildPart == 6)
                    {
                        text += "f";
                    }
                    else if (fileVersionInfo.ProductBuildPart == 7)
                    {
                        text += "g";
                    }
                    // Side effect: a successful probe records dir as the install root, which every
                    // update method then uses as the base for its paths.
                    GlobalSettings.UPDATE_PATH = dir;
                    return new InstallInfo
                    {
                        VERSION = text
                    };
                }
            }
            catch (Exception)
            {
            }
            // Reached when the folder is missing or reading the version throws; VERSION stays
            // unset in this result.
            return new InstallInfo
            {
                NOT_INSTALLED_F = true
            };
        }

        /// <summary>
        /// Returns GlobalSettings.UPDATE_PATH when it is set; otherwise builds the default location
        /// under the Program Files folder used by 32-bit programs. An exception falls back to the
        /// current directory.
        /// </summary>
        public static string get_default_install_dir()
        {
            try
            {
                if (GlobalSettings.UPDATE_PATH == null || GlobalSettings.UPDATE_PATH.Length == 0)
                {
                    string text = null;
                    // Chooses the 32-bit Program Files folder on 64-bit Windows: IntPtr.Size is 8
                    // in a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a 32-bit process
                    // running under WOW64. Only a 32-bit process on 32-bit Windows reads plain
                    // ProgramFiles.
                    if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                    {
                        text = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    else
                    {
                        text = Environment.GetEnvironmentVariable("ProgramFiles");
                    }
                    // If the environment variable is missing, text is null and concatenation
                    // treats it as empty, so the result begins with the backslash.
                    return text + "\\Sysarel\\KVMSuite";
                }
                return GlobalSettings.UPDATE_PATH;
            }
            catch (Exception)
            {
            }
            return Environment.CurrentDirectory;
        }

        /// <summary>
        /// Fetches the server's version.info into the current directory, passes each recognised
        /// Name=version line to uc.update_version_info, then deletes the file. The work runs on a
        /// background STA thread while this method pumps Application.DoEvents until that thread
        /// ends, so the caller gets control back only after uc has received every version, or an
        /// Undef notice on failure.
        /// </summary>
        public static void download_software_info(UP_0_Main uc)
        {
            // uc.update_version_info is called from this worker thread, not from the thread that
            // called download_software_info.
            Thread thread = new Thread(delegate()
            {
                try
                {
                    WebClient webClient = new WebClient();
                    // The file is requested by appending ?version.info to UPDATE_URL and is saved
                    // as version.info in the current directory.
                    webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?version.info"), Environment.CurrentDirectory + "\\version.info");
                    while (webClient.IsBusy)
                    {
                        Application.DoEvents();
                    }
                    // A null ResponseHeaders is treated as no usable response; uc then gets a
                    // single Undef call with a null version.
                    if (webClient.ResponseHeaders != null)
                    {
                        using (FileStream fileStream = new FileStream(Environment.CurrentDirectory + "\\version.info", FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(fileStream))
                            {
                                // Lines with any other prefix are ignored, and a key that appears
                                // twice produces two calls for the same type, in file order.
                                while (!streamReader.EndOfStream)
                                {
                                    string text = streamReader.ReadLine();
                                    if (text.StartsWith("KVMConfig="))
                                    {
                                        // Example: "KVMConfig=3.2a" splits into "KVMConfig" and
                                        // "3.2a", and "3.2a" is passed on. If the value itself
                                        // contains '=', only the text before it reaches uc,
                                        // because only parts[1] is used.
                                        string[] parts = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.KVMConfig, parts[1]);
                                    }
                                    else if (text.StartsWith("KVMControl="))
                                    {
                                        string[] parts = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.KVMControl, parts[1]);
                                    }
                                    else if (text.StartsWith("KVMServer="))
                                    {
                                        string[] parts = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.KVMServer, parts[1]);
                                    }
                                    else if (text.StartsWith("SWUpdater="))
                                    {
                                        string[] parts = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.SWUpdater, parts[1]);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        uc.update_version_info(SoftwareType.Undef, null);
                    }
                }
                catch (Exception)
                {
                    // Any exception, whether from the network or from reading the file, reports
                    // Undef; lines handled before the exception were already delivered, so uc can
                    // see some versions followed by an Undef.
                    uc.update_version_info(SoftwareType.Undef, null);
                }
                try
                {
                    // Runs after both success and failure so no version.info is left behind; any
                    // error from the delete is ignored.
                    File.Delete(Environment.CurrentDirectory + "\\version.info");
                }
                catch (Exception)
                {
                }
            });
            // The background flag means this thread does not keep the process alive if the
            // application exits while the download is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Blocks the caller while keeping its message loop running, so other UI events such as
            // clicks and timers can run inside this loop before the method returns.
            while (thread.IsAlive)
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Writes msg to the main frame's status and, when extend_to_pg is true, also to its
        /// _update_frame_0 page; the update methods pass true and the installation search passes
        /// false. GlobalSettings.MAINFRAME, and _update_frame_0 when extend_to_pg is true, must
        /// already exist, or this call throws and the caller's handler decides the outcome.
        /// </summary>
        public static void set_status(string msg, bool extend_to_pg)
        {
            GlobalSettings.MAINFRAME.set_status(msg);
            if (extend_to_pg)
            {
                GlobalSettings.MAINFRAME._update_frame_0.set_status(msg);
            }
        }

        /// <summary>
        /// Empties FolderName depth first: deletes its files, then recurses into each subdirectory
        /// and deletes it, leaving FolderName itself in place. The first exception, such as a
        /// locked or read-only file, ends the whole walk silently, so the remaining entries stay
        /// where they are.
        /// </summary>
        private static void clear_folder(string FolderName)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(FolderName);
                FileInfo[] files = directoryInfo.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fileInfo = files[i];
                    fileInfo.Delete();
                }
                DirectoryInfo[] directories = directoryInfo.GetDirectories();
                for (int i = 0; i < directories.Length; i++)
                {
                    DirectoryInfo directoryInfo2 = directories[i];
                    Updater.clear_folder(directoryInfo2.FullName);
                    directoryInfo2.Delete();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes FolderName together with anything still inside it, ignoring errors. The update
        /// methods call clear_folder first, so this normally only removes the emptied folder, but
        /// it also removes leftovers that clear_folder stopped short of, as far as those can be
        /// deleted.
        /// </summary>
        private static void clear_root_folder(string FolderName)
        {
            try
            {
                Directory.Delete(FolderName, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True only when path resolves strictly below folder. Both are made absolute so '..'
        /// segments collapse before the comparison, and folder gets exactly one trailing separator
        /// so a sibling with a longer name does not match. With folder C:\T\tmp123, C:\T\tmp1234\a
        /// is rejected, C:\T\tmp123\..\x resolves to C:\T\x and is rejected, and folder itself is
        /// rejected. Case is ignored, as in Windows paths.
        /// </summary>
        private static bool is_inside_folder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a SoftwareType to its update routine: the four component types update online, the
        /// fifth handled value installs from a local package through update_sw_from_package, and
        /// any other value such as Undef does nothing. The routines' boolean results are discarded,
        /// so callers see the outcome only through status text. et is assigned each worker thread
        /// the routines start, so the caller's variable always holds the most recent worker.
        /// </summary>
        public static void update_software(SoftwareType st, ref Thread et)
        {
            if (st == SoftwareType.KVMConfig)
            {
                Updater.update_config(UpdateType.Online, ref et);
                return;
            }
            if (st == SoftwareType.KVMControl)
            {
                Updater.update_control(UpdateType.Online, ref et);
                return;
            }
            if (st == SoftwareType.KVMServer)
            {
                Updater.update_server(UpdateType.Online, ref et);
                return;
            }
            if (st == SoftwareType.SWUpdater)
            {
                Updater.update_sw_updater(UpdateType.Online, ref et);
                return;
            }
            if (st == SoftwareType.KVMSuite)
            {
                Updater.update_sw_from_package();
            }
        }

        /// <summary>
        /// Online update of the Config component plus the shared Common files it uses. Returns true
        /// when the run ends without failure, including when nothing differs or
        /// GlobalSettings.DO_NOT_DOWNLOAD stops the download stage; returns false after a
        /// connection, list or download failure, after an escaped exception, and for any UpdateType
        /// other than Online, which does nothing. The order matters: the local scan builds
        /// source_list for the list comparison, and every download must succeed before anything is
        /// copied.
        /// </summary>
        private static bool update_config(UpdateType ut, ref Thread et)
        {
            try
            {
                if (ut == UpdateType.Online)
                {
                    // The temp root comes from TEMP; only an empty value falls back to the
                    // executable's folder.
                    string temp_root = Environment.GetEnvironmentVariable("TEMP");
                    if (temp_root == string.Empty)
                    {
                        temp_root = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                    // Next(10000, 99999) excludes its upper bound, so the folder name runs from
                    // tmp10000 to tmp99998, for example TEMP\tmp48213.
                    string temp_path = "tmp" + Updater._rnd.Next(10000, 99999);
                    temp_path = temp_root + "\\" + temp_path;
                    Updater.set_status("¤ Starting software update...", true);
                    Updater.set_status("¤ Update type is ONLINE...", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Generating file list for update...", true);
                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                    // Holds install-relative paths such as Common\foo.dll, in the backslash form
                    // that RepoUpdateFile.File is split and joined with below, so List.Contains
                    // can match them exactly; the match is case-sensitive.
                    List<string> source_list = new List<string>();
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning Common...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\Common";
                        string[] files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string text3 = files[i];
                            // Common is shared by all components; files whose names start with the
                            // other two components' names belong to their updaters, so only the
                            // remaining files are compared here.
                            if (!Path.GetFileName(text3).StartsWith("KVMControl") && !Path.GetFileName(text3).StartsWith("KVMServer"))
                            {
                                source_list.Add("Common\\" + Path.GetFileName(text3));
                                Updater.set_status(string.Concat(new string[]
                                {
                                    "-> Common\\",
                                    Path.GetFileName(text3),
                                    " [",
                                    new FileInfo(text3).Length.ToString(),
                                    " bytes]"
                                }), true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // A failure in the Common scan, for example a missing folder, is swallowed and
                    // the scan continues with what was collected; files it did not reach are later
                    // treated as missing rather than changed.
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning KVMConfig...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\KVMConfig";
                        string[] files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string text3 = files[i];
                            // Skips local files ending in .txt, .log or .cfg and any whose
                            // extension begins with .c, such as .config or .cs. EndsWith is
                            // case-sensitive, so README.TXT is still scanned. Skipped files are
                            // not in source_list, so if the server lists one it is treated as
                            // missing and downloaded over the local copy.
                            if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                            {
                                source_list.Add("KVMConfig\\" + Path.GetFileName(text3));
                                Updater.set_status(string.Concat(new string[]
                                {
                                    "-> KVMConfig\\",
                                    Path.GetFileName(text3),
                                    " [",
                                    new FileInfo(text3).Length.ToString(),
                                    " bytes]"
                                }), true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Connecting to update server...", true);
                    // These locals are captured by the worker delegates below: the workers write
                    // dl_error, and this thread reads it only after the worker has finished.
                    // try_count is reset before each later retry loop.
                    int try_count = 0;
                    bool dl_error = false;
                    bool failed = false;
                    bool connected = false;
                    // Server probe with retries: try_count goes 0, 1, 2, 3 across failed attempts
                    // and the fourth failure breaks out, so there are at most four attempts with
                    // no pause between them.
                    while (true)
                    {
                        // Assigning through the ref parameter updates the caller's variable before
                        // the thread starts; each attempt replaces it with a new thread.
                        et = new Thread(delegate()
                        {
                            try
                            {
                                WebClient webClient = new WebClient();
                                // Any response body, even an empty one, counts as connected;
                                // DownloadData throws on HTTP error responses and unreachable
                                // hosts, which lands in the handlers that set dl_error.
                                byte[] data = webClient.DownloadData(new Uri(GlobalSettings.UPDATE_URL));
                                if (data == null)
                                {
                                    dl_error = true;
                                }
                                else
                                {
                                    dl_error = false;
                                }
                            }
                            catch (WebException)
                            {
                                dl_error = true;
                            }
                            catch (Exception)
                            {
                                dl_error = true;
                            }
                        });
                        et.SetApartmentState(ApartmentState.STA);
                        et.IsBackground = true;
                        et.Start();
                        // The caller stays inside this method but keeps processing window messages
                        // until the worker exits; no timeout is added beyond WebClient's own.
                        while (et.IsAlive)
                        {
                            Application.DoEvents();
                        }
                        if (!dl_error)
                        {
                            connected = true;
                            break;
                        }
                        if (try_count >= 3)
                        {
                            break;
                        }
                        try_count++;
                    }
                    if (!connected)
                    {
                        Updater.set_status("-> Failed to connect to update server!", true);
                        failed = true;
                    }
                    else
                    {
                        Updater.set_status("-> Connected to update server!", true);
                        Updater.set_status(string.Empty, true);
                        try_count = 0;
                        try
                        {
                            // The three folders are created together only when the temp folder is
                            // new. Downloads are later written into temp_path\Common and
                            // temp_path\KVMConfig, so the list entries this method accepts need
                            // those two folders.
                            if (!Directory.Exists(temp_path))
                            {
                                Directory.CreateDirectory(temp_path);
                                Directory.CreateDirectory(temp_path + "\\Common");
                                Directory.CreateDirectory(temp_path + "\\KVMConfig");
                            }
                            Updater.set_status("¤ Preparing update...", true);
                            Updater.set_status("¤ Creating temp directory...", true);
                            Updater.set_status("¤ Downloading file list...", true);
                            // Same four-attempt pattern as the server probe, using the reset
                            // try_count. list.plist lands in the temp root rather than a
                            // subfolder, so the copy step, which reads only subfolders, never
                            // installs it.
                            bool list_loaded = false;
                            while (true)
                            {
                                et = new Thread(delegate()
                                {
                                    try
                                    {
                                        WebClient webClient = new WebClient();
                                        // The list is chosen by the ?list.plist query on
                                        // UPDATE_URL; every component update fetches the same list
                                        // and keeps only its own entries.
                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), temp_path + "\\list.plist");
                                        while (webClient.IsBusy)
                                        {
                                            Application.DoEvents();
                                        }
                                        // A null ResponseHeaders after the call is treated as a
                                        // failed attempt, the same rule used for the per-file
                                        // downloads.
                                        if (webClient.ResponseHeaders != null)
                                        {
                                            dl_error = false;
                                        }
                                        else
                                        {
                                            dl_error = true;
                                        }
                                    }
                                    catch (WebException)
                                    {
                                        dl_error = true;
                                    }
                                    catch (Exception)
                                    {
                                        dl_error = true;
                                    }
                                });
                                et.SetApartmentState(ApartmentState.STA);
                                et.IsBackground = true;
                                et.Start();
                                while (et.IsAlive)
                                {
                                    Application.DoEvents();
                                }
                                if (!dl_error)
                                {
                                    list_loaded = true;
                                    break;
                                }
                                if (try_count >= 3)
                                {
                                    break;
                                }
                                try_count++;
                            }
                            if (!list_loaded)
                            {
                                Updater.set_status("-> Failed to download file list!", true);
                                failed = true;
                            }
                            else
                            {
                                Updater.set_status("-> Download completed.", true);
                                Updater.set_status("¤ Reading file list...", true);
                                try_count = 0;
                                List<string> list_lines = new List<string>();
                                // Tracked apart from list_loaded because the download can succeed
                                // and reading can still fail, for example when the file is locked;
                                // that path reports it with the download failure message.
                                bool list_read = true;
                                try
                                {
                                    using (FileStream fileStream = new FileStream(temp_path + "\\list.plist", FileMode.Open, FileAccess.Read))
                                    {
                                        using (StreamReader streamReader = new StreamReader(fileStream))
                                        {
                                            // Reads every line, blank ones included; each line
                                            // goes through RepoUpdateFile below, and its Valid
                                            // flag decides whether it is skipped.
                                            while (streamReader.Peek() != -1)
                                            {
                                                list_lines.Add(streamReader.ReadLine());
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    Updater.set_status("-> Failed to download file list!", true);
                                    list_read = false;
                                }
                                if (!list_read)
                                {
                                    failed = true;
                                }
                                else if (list_lines.Count == 0)
                                {
                                    // An empty list is treated as a failure rather than as
                                    // 'already up to date'.
                                    Updater.set_status("-> File list is empty!", true);
                                    failed = true;
                                }
                                else
                                {
                                    // source_count counts list entries that belong to this
                                    // component, whether unchanged, changed or new, while
                                    // files_to_update keeps only changed or new ones. Example: a
                                    // list with Common\a.dll matching locally,
                                    // KVMConfig\KVMConfig.exe differing and Common\new.dll absent
                                    // gives source_count 3 and two files to update.
                                    int source_count = 0;
                                    List<RepoUpdateFile> files_to_update = new List<RepoUpdateFile>();
                                    foreach (string current in list_lines)
                                    {
                                        if (current != null)
                                        {
                                            // Each line is parsed by RepoUpdateFile; only its
                                            // Valid flag and File path are read here, and the
                                            // checksum comparison happens inside
                                            // Utils.compare_file.
                                            RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                            if (!repoUpdateFile.Valid)
                                            {
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                            }
                                            else if (source_list.Contains(repoUpdateFile.File))
                                            {
                                                // The file exists locally: it is queued only when
                                                // Utils.compare_file reports a mismatch with the
                                                // list entry, which the status text calls an MD5
                                                // difference; a match is still counted in
                                                // source_count.
                                                if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                                {
                                                    files_to_update.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                                }
                                                source_count++;
                                            }
                                            else
                                            {
                                                // The entry is not in the local scan: only paths of
                                                // exactly two segments, folder\file, qualify, so a
                                                // deeper path such as KVMConfig\lang\de.dll or a
                                                // bare file name is ignored silently and not
                                                // counted.
                                                string[] parts = repoUpdateFile.File.Split(new char[]
                                                {
                                                    '\\'
                                                });
                                                if (parts.Length == 2)
                                                {
                                                    // Folder names are matched case-insensitively
                                                    // through ToLower, while the component-name test
                                                    // below uses Contains, which is case-sensitive and
                                                    // matches anywhere in the path.
                                                    string folder = parts[0].ToLower();
                                                    if (folder.Equals("common"))
                                                    {
                                                        // Rejects new Common entries whose path mentions
                                                        // another component anywhere, a broader test than
                                                        // the StartsWith check applied to local names during
                                                        // the scan.
                                                        if (!repoUpdateFile.File.Contains("KVMControl") && !repoUpdateFile.File.Contains("KVMServer"))
                                                        {
                                                            files_to_update.Add(repoUpdateFile);
                                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                            source_count++;
                                                        }
                                                    }
                                                    else if (folder.Equals("kvmconfig"))
                                                    {
                                                        // New files in the Config folder are always queued;
                                                        // entries for any other folder fall through both
                                                        // branches and are dropped.
                                                        files_to_update.Add(repoUpdateFile);
                                                        Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                        source_count++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    Updater.set_status("-> Done!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating update summary...", true);
                                    Updater.set_status("-> Source files: " + source_count.ToString(), true);
                                    Updater.set_status("-> Files to update: " + files_to_update.Count.ToString(), true);
                                    // When the list is up to date or DO_NOT_DOWNLOAD is set,
                                    // nothing is stopped, downloaded or copied, and the run ends
                                    // as a success after the summary, so DO_NOT_DOWNLOAD yields
                                    // only the comparison report.
                                    if (files_to_update.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                    {
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Stopping KVM software...", true);
                                        // The process is stopped before the downloads rather than
                                        // just before copying, so it is already down if a download
                                        // then fails; nothing in this method starts it again.
                                        Utils.kill_process("KVMConfig");
                                        Updater.set_status("-> Done!", true);
                                        Updater.set_status(string.Empty, true);
                                        // Waits two seconds after stopping the process; this
                                        // blocks the calling thread without pumping messages.
                                        Thread.Sleep(2000);
                                        Updater.set_status("¤ Downloading update files...", true);
                                        int downloaded_count = 0;
                                        // Each file gets its own four-attempt loop; a file that
                                        // fails every attempt is counted and the remaining
                                        // downloads still run.
                                        foreach (RepoUpdateFile dl in files_to_update)
                                        {
                                            Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                            bool downloaded = false;
                                            try_count = 0;
                                            while (true)
                                            {
                                                // Cleared before each attempt; each path through the
                                                // worker then sets it again.
                                                dl_error = false;
                                                et = new Thread(delegate()
                                                {
                                                    try
                                                    {
                                                        WebClient webClient = new WebClient();
                                                        // Refuses list entries whose path resolves outside
                                                        // the temp folder, such as ..\..\x.dll. That counts
                                                        // as a failed attempt, so it is retried, reported as
                                                        // a failed download, and makes the run skip the copy
                                                        // stage.
                                                        if (!Updater.is_inside_folder(temp_path, temp_path + "\\" + dl.File))
                                                        {
                                                            dl_error = true;
                                                            return;
                                                        }
                                                        // The relative path doubles as the query with
                                                        // backslashes turned into slashes:
                                                        // KVMConfig\KVMConfig.exe is requested as
                                                        // ?KVMConfig/KVMConfig.exe and written to
                                                        // temp_path\KVMConfig\KVMConfig.exe.
                                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), temp_path + "\\" + dl.File);
                                                        while (webClient.IsBusy)
                                                        {
                                                            Application.DoEvents();
                                                        }
                                                        if (webClient.ResponseHeaders != null)
                                                        {
                                                            dl_error = false;
                                                        }
                                                        else
                                                        {
                                                            dl_error = true;
                                                        }
                                                    }
                                                    catch (WebException)
                                                    {
                                                        dl_error = true;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        dl_error = true;
                                                    }
                                                });
                                                et.SetApartmentState(ApartmentState.STA);
                                                et.IsBackground = true;
                                                et.Start();
                                                while (et.IsAlive)
                                                {
                                                    Application.DoEvents();
                                                }
                                                if (!dl_error)
                                                {
                                                    downloaded = true;
                                                    break;
                                                }
                                                if (try_count >= 3)
                                                {
                                                    break;
                                                }
                                                try_count++;
                                            }
                                            if (downloaded)
                                            {
                                                downloaded_count++;
                                            }
                                            else
                                            {
                                                Updater.set_status("-> Failed to download update file!", true);
                                            }
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Generating download summary...", true);
                                        Updater.set_status("-> OK: " + downloaded_count.ToString() + " Failed: " + (files_to_update.Count - downloaded_count).ToString(), true);
                                        // All-or-nothing gate: one failed file sends the run to
                                        // update_end, so no file is copied into the install root.
                                        // Example: 5 queued and 4 downloaded prints OK: 4 Failed:
                                        // 1 and fails the update.
                                        if (files_to_update.Count == downloaded_count)
                                        {
                                            Updater.set_status("-> All files downloaded succesfully!", true);
                                        }
                                        else
                                        {
                                            Updater.set_status("-> Failed to download some update files!", true);
                                            failed = true;
                                            goto update_end;
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Updating files...", true);
                                        Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                                        // Copies only files lying directly inside each temp
                                        // subfolder; list.plist in the temp root is not copied. A
                                        // subfolder with no matching folder under the install root
                                        // is skipped without a message.
                                        string[] directories = Directory.GetDirectories(temp_path);
                                        for (int i = 0; i < directories.Length; i++)
                                        {
                                            string dir = directories[i];
                                            string[] files = Directory.GetFiles(dir);
                                            for (int j = 0; j < files.Length; j++)
                                            {
                                                string file = files[j];
                                                try
                                                {
                                                    FileInfo fileInfo = new FileInfo(file);
                                                    string fileName = Path.GetFileName(file);
                                                    string name = new DirectoryInfo(dir).Name;
                                                    if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                    {
                                                        // Overwrites the installed file, then resets its
                                                        // attributes to Normal, clearing read-only or hidden
                                                        // flags carried over from the downloaded copy.
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status("¤ " + Path.GetFileName(file) + " -> " + new DirectoryInfo(dir).Name, true);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // A copy error, such as a file still in use, is
                                                    // reported and skipped but does not mark the run as
                                                    // failed, so the method can return true with some
                                                    // files left at their old version.
                                                    Updater.set_status("-> " + Path.GetFileName(file) + " skipped!", true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Unexpected exceptions after connecting, such as failing to create
                            // the temp folder or list its contents, mark the run as failed and
                            // still fall through to the cleanup below.
                            failed = true;
                        }
                    }
                // Every path after the local scan reaches this label, the early goto included, so
                // the temp folder is removed whether the run succeeded or not.
                update_end:
                    Updater.clear_folder(temp_path);
                    Updater.clear_root_folder(temp_path);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    if (failed)
                    {
                        Updater.set_status("-- Update failed! --", true);
                        return false;
                    }
                    Updater.set_status("-- Update complete! --", true);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached for non-Online update types and when an exception escapes the steps above,
            // for example from set_status; no status line is written in either case.
            return false;
        }

        /// <summary>
        /// Online update of the Control component and its share of Common. The flow, retry counts,
        /// return values and cleanup are those of update_config; what differs is the scanned
        /// folder, the Common name filters, the temp subfolder and the process stopped before
        /// downloading.
        /// </summary>
        private static bool update_control(UpdateType ut, ref Thread et)
        {
            try
            {
                if (ut == UpdateType.Online)
                {
                    // The temp folder is created under TEMP, or under the executable's folder when
                    // TEMP is an empty string.
                    string temp_root = Environment.GetEnvironmentVariable("TEMP");
                    if (temp_root == string.Empty)
                    {
                        temp_root = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                    // Drawn from the shared _rnd, so consecutive runs in one process take
                    // successive values from a single sequence; a name that already exists is
                    // reused, because creation below is skipped when the folder exists.
                    string temp_path = "tmp" + Updater._rnd.Next(10000, 99999);
                    temp_path = temp_root + "\\" + temp_path;
                    Updater.set_status("¤ Starting software update...", true);
                    Updater.set_status("¤ Update type is ONLINE...", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Generating file list for update...", true);
                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                    List<string> source_list = new List<string>();
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning Common...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\Common";
                        string[] files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string text3 = files[i];
                            // Keeps Common files except those whose names begin with KVMConfig or
                            // KVMServer; a Control-prefixed file such as KVMControl.dll stays in
                            // the comparison.
                            if (!Path.GetFileName(text3).StartsWith("KVMConfig") && !Path.GetFileName(text3).StartsWith("KVMServer"))
                            {
                                source_list.Add("Common\\" + Path.GetFileName(text3));
                                Updater.set_status(string.Concat(new string[]
                                {
                                    "-> Common\\",
                                    Path.GetFileName(text3),
                                    " [",
                                    new FileInfo(text3).Length.ToString(),
                                    " bytes]"
                                }), true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning KVMControl...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\KVMControl";
                        string[] files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string text3 = files[i];
                            // The same extension filter as the other component scans: .txt, .log,
                            // .cfg and extensions starting with .c stay out of source_list.
                            if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                            {
                                source_list.Add("KVMControl\\" + Path.GetFileName(text3));
                                Updater.set_status(string.Concat(new string[]
                                {
                                    "-> KVMControl\\",
                                    Path.GetFileName(text3),
                                    " [",
                                    new FileInfo(text3).Length.ToString(),
                                    " bytes]"
                                }), true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Connecting to update server...", true);
                    // Counters shared with the worker delegates through capture; failed collects
                    // every failure reason and is read only at update_end.
                    int try_count = 0;
                    bool dl_error = false;
                    bool failed = false;
                    bool connected = false;
                    // Up to four probe attempts in a row; for instance two failures followed by a
                    // success leave connected true with try_count 2, which is reset after the
                    // connection message.
                    while (true)
                    {
                        et = new Thread(delegate()
                        {
                            try
                            {
                                WebClient webClient = new WebClient();
                                byte[] data = webClient.DownloadData(new Uri(GlobalSettings.UPDATE_URL));
                                if (data == null)
                                {
                                    dl_error = true;
                                }
                                else
                                {
                                    dl_error = false;
                                }
                            }
                            catch (WebException)
                            {
                                dl_error = true;
                            }
                            catch (Exception)
                            {
                                dl_error = true;
                            }
                        });
                        et.SetApartmentState(ApartmentState.STA);
                        et.IsBackground = true;
                        et.Start();
                        while (et.IsAlive)
                        {
                            Application.DoEvents();
                        }
                        if (!dl_error)
                        {
                            connected = true;
                            break;
                        }
                        if (try_count >= 3)
                        {
                            break;
                        }
                        try_count++;
                    }
                    if (!connected)
                    {
                        Updater.set_status("-> Failed to connect to update server!", true);
                        failed = true;
                    }
                    else
                    {
                        Updater.set_status("-> Connected to update server!", true);
                        Updater.set_status(string.Empty, true);
                        try_count = 0;
                        try
                        {
                            if (!Directory.Exists(temp_path))
                            {
                                Directory.CreateDirectory(temp_path);
                                Directory.CreateDirectory(temp_path + "\\Common");
                                // The second subfolder is KVMControl here, matching where this
                                // method's accepted list entries are downloaded.
                                Directory.CreateDirectory(temp_path + "\\KVMControl");
                            }
                            Updater.set_status("¤ Preparing update...", true);
                            Updater.set_status("¤ Creating temp directory...", true);
                            Updater.set_status("¤ Downloading file list...", true);
                            bool list_loaded = false;
                            while (true)
                            {
                                et = new Thread(delegate()
                                {
                                    try
                                    {
                                        WebClient webClient = new WebClient();
                                        // Overwrites any list.plist left in this temp folder by an
                                        // earlier attempt in the same loop.
                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), temp_path + "\\list.plist");
                                        while (webClient.IsBusy)
                                        {
                                            Application.DoEvents();
                                        }
                                        if (webClient.ResponseHeaders != null)
                                        {
                                            dl_error = false;
                                        }
                                        else
                                        {
                                            dl_error = true;
                                        }
                                    }
                                    catch (WebException)
                                    {
                                        dl_error = true;
                                    }
                                    catch (Exception)
                                    {
                                        dl_error = true;
                                    }
                                });
                                et.SetApartmentState(ApartmentState.STA);
                                et.IsBackground = true;
                                et.Start();
                                while (et.IsAlive)
                                {
                                    Application.DoEvents();
                                }
                                if (!dl_error)
                                {
                                    list_loaded = true;
                                    break;
                                }
                                if (try_count >= 3)
                                {
                                    break;
                                }
                                try_count++;
                            }
                            if (!list_loaded)
                            {
                                Updater.set_status("-> Failed to download file list!", true);
                                failed = true;
                            }
                            else
                            {
                                Updater.set_status("-> Download completed.", true);
                                Updater.set_status("¤ Reading file list...", true);
                                try_count = 0;
                                List<string> list_lines = new List<string>();
                                bool list_read = true;
                                try
                                {
                                    using (FileStream fileStream = new FileStream(temp_path + "\\list.plist", FileMode.Open, FileAccess.Read))
                                    {
                                        using (StreamReader streamReader = new StreamReader(fileStream))
                                        {
                                            // Peek returning -1 marks the end of the stream, so a
                                            // final line without a newline is still read.
                                            while (streamReader.Peek() != -1)
                                            {
                                                list_lines.Add(streamReader.ReadLine());
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    Updater.set_status("-> Failed to download file list!", true);
                                    list_read = false;
                                }
                                if (!list_read)
                                {
                                    failed = true;
                                }
                                else if (list_lines.Count == 0)
                                {
                                    // With no lines there is nothing to compare, and the run is
                                    // reported as failed instead of up to date.
                                    Updater.set_status("-> File list is empty!", true);
                                    failed = true;
                                }
                                else
                                {
                                    int source_count = 0;
                                    List<RepoUpdateFile> files_to_update = new List<RepoUpdateFile>();
                                    // Each entry lands in one of three outcomes: skipped as
                                    // invalid, compared with the local file, or accepted as new
                                    // only inside Common or KVMControl.
                                    foreach (string current in list_lines)
                                    {
                                        if (current != null)
                                        {
                                            RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                            if (!repoUpdateFile.Valid)
                                            {
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                            }
                                            else if (source_list.Contains(repoUpdateFile.File))
                                            {
                                                // The local path is built from UPDATE_PATH and the
                                                // entry's relative path, for example
                                                // UPDATE_PATH\KVMControl\KVMControl.exe.
                                                if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                                {
                                                    files_to_update.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                                }
                                                source_count++;
                                            }
                                            else
                                            {
                                                string[] parts = repoUpdateFile.File.Split(new char[]
                                                {
                                                    '\\'
                                                });
                                                if (parts.Length == 2)
                                                {
                                                    string folder = parts[0].ToLower();
                                                    if (folder.Equals("common"))
                                                    {
                                                        // For new Common entries the path must mention
                                                        // neither KVMConfig nor KVMServer; the test is
                                                        // case-sensitive.
                                                        if (!repoUpdateFile.File.Contains("KVMConfig") && !repoUpdateFile.File.Contains("KVMServer"))
                                                        {
                                                            files_to_update.Add(repoUpdateFile);
                                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                            source_count++;
                                                        }
                                                    }
                                                    else if (folder.Equals("kvmcontrol"))
                                                    {
                                                        // New files in the Control folder are queued as
                                                        // well; list entries for Config, Server or Tools are
                                                        // dropped by this method.
                                                        files_to_update.Add(repoUpdateFile);
                                                        Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                        source_count++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    Updater.set_status("-> Done!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating update summary...", true);
                                    Updater.set_status("-> Source files: " + source_count.ToString(), true);
                                    Updater.set_status("-> Files to update: " + files_to_update.Count.ToString(), true);
                                    if (files_to_update.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                    {
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Stopping KVM software...", true);
                                        // Only the Control process is stopped; the Config and
                                        // Server processes are left running during this update.
                                        Utils.kill_process("KVMControl");
                                        Updater.set_status("-> Done!", true);
                                        Updater.set_status(string.Empty, true);
                                        // Two-second pause without message pumping, after the stop
                                        // and before the first download.
                                        Thread.Sleep(2000);
                                        Updater.set_status("¤ Downloading update files...", true);
                                        int downloaded_count = 0;
                                        foreach (RepoUpdateFile dl in files_to_update)
                                        {
                                            Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                            bool downloaded = false;
                                            try_count = 0;
                                            while (true)
                                            {
                                                // Cleared before each attempt; the worker below sets
                                                // it on each path it takes.
                                                dl_error = false;
                                                et = new Thread(delegate()
                                                {
                                                    try
                                                    {
                                                        WebClient webClient = new WebClient();
                                                        // The containment check runs inside the worker
                                                        // before any request, so an entry escaping temp_path
                                                        // never reaches the network, yet it still uses all
                                                        // four attempts.
                                                        if (!Updater.is_inside_folder(temp_path, temp_path + "\\" + dl.File))
                                                        {
                                                            dl_error = true;
                                                            return;
                                                        }
                                                        // Writes into temp_path\Common or
                                                        // temp_path\KVMControl, both created when the temp
                                                        // folder was made.
                                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), temp_path + "\\" + dl.File);
                                                        while (webClient.IsBusy)
                                                        {
                                                            Application.DoEvents();
                                                        }
                                                        if (webClient.ResponseHeaders != null)
                                                        {
                                                            dl_error = false;
                                                        }
                                                        else
                                                        {
                                                            dl_error = true;
                                                        }
                                                    }
                                                    catch (WebException)
                                                    {
                                                        dl_error = true;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        dl_error = true;
                                                    }
                                                });
                                                et.SetApartmentState(ApartmentState.STA);
                                                et.IsBackground = true;
                                                et.Start();
                                                while (et.IsAlive)
                                                {
                                                    Application.DoEvents();
                                                }
                                                if (!dl_error)
                                                {
                                                    downloaded = true;
                                                    break;
                                                }
                                                if (try_count >= 3)
                                                {
                                                    break;
                                                }
                                                try_count++;
                                            }
                                            if (downloaded)
                                            {
                                                downloaded_count++;
                                            }
                                            else
                                            {
                                                Updater.set_status("-> Failed to download update file!", true);
                                            }
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Generating download summary...", true);
                                        Updater.set_status("-> OK: " + downloaded_count.ToString() + " Failed: " + (files_to_update.Count - downloaded_count).ToString(), true);
                                        // Copying proceeds only when every queued file arrived;
                                        // otherwise update_end runs with failed set and the
                                        // install folder is left untouched.
                                        if (files_to_update.Count == downloaded_count)
                                        {
                                            Updater.set_status("-> All files downloaded succesfully!", true);
                                        }
                                        else
                                        {
                                            Updater.set_status("-> Failed to download some update files!", true);
                                            failed = true;
                                            goto update_end;
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Updating files...", true);
                                        Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                                        // Walks the temp subfolders, Common and KVMControl,
                                        // copying each file to the folder of the same name under
                                        // UPDATE_PATH.
                                        string[] directories = Directory.GetDirectories(temp_path);
                                        for (int i = 0; i < directories.Length; i++)
                                        {
                                            string dir = directories[i];
                                            string[] files = Directory.GetFiles(dir);
                                            for (int j = 0; j < files.Length; j++)
                                            {
                                                string file = files[j];
                                                try
                                                {
                                                    FileInfo fileInfo = new FileInfo(file);
                                                    string fileName = Path.GetFileName(file);
                                                    string name = new DirectoryInfo(dir).Name;
                                                    // The install folder must already exist; this method
                                                    // does not create missing component folders.
                                                    if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                    {
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status("¤ " + Path.GetFileName(file) + " -> " + new DirectoryInfo(dir).Name, true);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // A per-file copy failure is only reported; the
                                                    // overall result is unaffected.
                                                    Updater.set_status("-> " + Path.GetFileName(file) + " skipped!", true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            failed = true;
                        }
                    }
                // Shared exit for success, failure and the early goto; the temp folder is cleared
                // and removed before the final status line.
                update_end:
                    Updater.clear_folder(temp_path);
                    Updater.clear_root_folder(temp_path);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    if (failed)
                    {
                        Updater.set_status("-- Update failed! --", true);
                        return false;
                    }
                    Updater.set_status("-- Update complete! --", true);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Also the result for any UpdateType other than Online.
            return false;
        }

        /// <summary>
        /// Online update of the Server component and its share of Common, built the same way as
        /// update_config and update_control; only the folder names, the Common filters and the
        /// process stopped before downloading differ.
        /// </summary>
        private static bool update_server(UpdateType ut, ref Thread et)
        {
            try
            {
                if (ut == UpdateType.Online)
                {
                    string temp_root = Environment.GetEnvironmentVariable("TEMP");
                    if (temp_root == string.Empty)
                    {
                        temp_root = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                    // Same naming as the other updates, tmp followed by a number from 10000 to
                    // 99998 under the temp root.
                    string temp_path = "tmp" + Updater._rnd.Next(10000, 99999);
                    temp_path = temp_root + "\\" + temp_path;
                    Updater.set_status("¤ Starting software update...", true);
                    Updater.set_status("¤ Update type is ONLINE...", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Generating file list for update...", true);
                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                    List<string> source_list = new List<string>();
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning Common...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\Common";
                        string[] files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string text3 = files[i];
                            // Common files whose names begin with KVMConfig or KVMControl are left
                            // to those updates; everything else in Common takes part in this
                            // comparison.
                            if (!Path.GetFileName(text3).StartsWith("KVMConfig") && !Path.GetFileName(text3).StartsWith("KVMControl"))
                            {
                                source_list.Add("Common\\" + Path.GetFileName(text3));
                                Updater.set_status(string.Concat(new string[]
                                {
                                    "-> Common\\",
                                    Path.GetFileName(text3),
                                    " [",
                                    new FileInfo(text3).Length.ToString(),
                                    " bytes]"
                                }), true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning KVMServer...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\KVMServer";
                        string[] files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            string text3 = files[i];
                            // The local Server scan excludes the same extensions as the other
                            // scans, so files such as settings.cfg are not compared and are
                            // overwritten if the server lists them.
                            if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                            {
                                source_list.Add("KVMServer\\" + Path.GetFileName(text3));
                                Updater.set_status(string.Concat(new string[]
                                {
                                    "-> KVMServer\\",
                                    Path.GetFileName(text3),
                                    " [",
                                    new FileInfo(text3).Length.ToString(),
                                    " bytes]"
                                }), true);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Connecting to update server...", true);
                    int try_count = 0;
                    bool dl_error = false;
                    bool failed = false;
                    bool connected = false;
                    // Connection probe: a plain request to UPDATE_URL with no query; at most four
                    // attempts.
                    while (true)
                    {
                        et = new Thread(delegate()
                        {
                            try
                            {
                                WebClient webClient = new WebClient();
                                byte[] data = webClient.DownloadData(new Uri(GlobalSettings.UPDATE_URL));
                                if (data == null)
                                {
                                    dl_error = true;
                                }
                                else
                                {
                                    dl_error = false;
                                }
                            }
                            catch (WebException)
                            {
                                dl_error = true;
                            }
                            catch (Exception)
                            {
                                dl_error = true;
                            }
                        });
                        et.SetApartmentState(ApartmentState.STA);
                        et.IsBackground = true;
                        et.Start();
                        while (et.IsAlive)
                        {
                            Application.DoEvents();
                        }
                        if (!dl_error)
                        {
                            connected = true;
                            break;
                        }
                        if (try_count >= 3)
                        {
                            break;
                        }
                        try_count++;
                    }
                    if (!connected)
                    {
                        Updater.set_status("-> Failed to connect to update server!", true);
                        failed = true;
                    }
                    else
                    {
                        Updater.set_status("-> Connected to update server!", true);
                        Updater.set_status(string.Empty, true);
                        try_count = 0;
                        try
                        {
                            if (!Directory.Exists(temp_path))
                            {
                                Directory.CreateDirectory(temp_path);
                                Directory.CreateDirectory(temp_path + "\\Common");
                                // KVMServer is the second subfolder, so downloads for Common and
                                // Server entries have a folder to land in.
                                Directory.CreateDirectory(temp_path + "\\KVMServer");
                            }
                            Updater.set_status("¤ Preparing update...", true);
                            Updater.set_status("¤ Creating temp directory...", true);
                            Updater.set_status("¤ Downloading file list...", true);
                            bool list_loaded = false;
                            while (true)
                            {
                                // The file list download repeats the probe's retry rule with
                                // try_count reset to 0.
                                et = new Thread(delegate()
                                {
                                    try
                                    {
                                        WebClient webClient = new WebClient();
                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), temp_path + "\\list.plist");
                                        while (webClient.IsBusy)
                                        {
                                            Application.DoEvents();
                                        }
                                        if (webClient.ResponseHeaders != null)
                                        {
                                            dl_error = false;
                                        }
                                        else
                                        {
                                            dl_error = true;
                                        }
                                    }
                                    catch (WebException)
                                    {
                                        dl_error = true;
                                    }
                                    catch (Exception)
                                    {
                                        dl_error = true;
                                    }
                                });
                                et.SetApartmentState(ApartmentState.STA);
                                et.IsBackground = true;
                                et.Start();
                                while (et.IsAlive)
                                {
                                    Application.DoEvents();
                                }
                                if (!dl_error)
                                {
                                    list_loaded = true;
                                    break;
                                }
                                if (try_count >= 3)
                                {
                                    break;
                                }
                                try_count++;
                            }
                            if (!list_loaded)
                            {
                                Updater.set_status("-> Failed to download file list!", true);
                                failed = true;
                            }
                            else
                            {
                                Updater.set_status("-> Download completed.", true);
                                Updater.set_status("¤ Reading file list...", true);
                                try_count = 0;
                                List<string> list_lines = new List<string>();
                                bool list_read = true;
                                try
                                {
                                    using (FileStream fileStream = new FileStream(temp_path + "\\list.plist", FileMode.Open, FileAccess.Read))
                                    {
                                        using (StreamReader streamReader = new StreamReader(fileStream))
                                        {
                                            while (streamReader.Peek() != -1)
                                            {
                                                list_lines.Add(streamReader.ReadLine());
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    Updater.set_status("-> Failed to download file list!", true);
                                    list_read = false;
                                }
                                if (!list_read)
                                {
                                    failed = true;
                                }
                                else if (list_lines.Count == 0)
                                {
                                    Updater.set_status("-> File list is empty!", true);
                                    failed = true;
                                }
                                else
                                {
                                    int source_count = 0;
                                    List<RepoUpdateFile> files_to_update = new List<RepoUpdateFile>();
                                    foreach (string current in list_lines)
                                    {
                                        if (current != null)
                                        {
                                            // Invalid lines are reported by their File value and
                                            // otherwise ignored; they count neither as source nor
                                            // as update files.
                                            RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                            if (!repoUpdateFile.Valid)
                                            {
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                            }
                                            else if (source_list.Contains(repoUpdateFile.File))
                                            {
                                                // Changed files are queued here; unchanged ones only
                                                // raise source_count.
                                                if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                                {
                                                    files_to_update.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                                }
                                                source_count++;
                                            }
                                            else
                                            {
                                                string[] parts = repoUpdateFile.File.Split(new char[]
                                                {
                                                    '\\'
                                                });
                                                if (parts.Length == 2)
                                                {
                                                    string folder = parts[0].ToLower();
                                                    if (folder.Equals("common"))
                                                    {
                                                        // New Common entries naming KVMConfig or KVMControl
                                                        // anywhere in the path are left out.
                                                        if (!repoUpdateFile.File.Contains("KVMConfig") && !repoUpdateFile.File.Contains("KVMControl"))
                                                        {
                                                            files_to_update.Add(repoUpdateFile);
                                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                            source_count++;
                                                        }
                                                    }
                                                    else if (folder.Equals("kvmserver"))
                                                    {
                                                        // Missing files in the Server folder are queued as
                                                        // new.
                                                        files_to_update.Add(repoUpdateFile);
                                                        Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                        source_count++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    Updater.set_status("-> Done!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating update summary...", true);
                                    Updater.set_status("-> Source files: " + source_count.ToString(), true);
                                    Updater.set_status("-> Files to update: " + files_to_update.Count.ToString(), true);
                                    // Nothing to download, or downloads disabled by
                                    // DO_NOT_DOWNLOAD: the Server process keeps running and the
                                    // run still counts as successful.
                                    if (files_to_update.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                    {
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Stopping KVM software...", true);
                                        // Only the Server process is stopped, before any file is
                                        // downloaded.
                                        Utils.kill_process("KVMServer");
                                        Updater.set_status("-> Done!", true);
                                        Updater.set_status(string.Empty, true);
                                        Thread.Sleep(2000);
                                        Updater.set_status("¤ Downloading update files...", true);
                                        int downloaded_count = 0;
                                        foreach (RepoUpdateFile dl in files_to_update)
                                        {
                                            Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                            bool downloaded = false;
                                            try_count = 0;
                                            while (true)
                                            {
                                                dl_error = false;
                                                et = new Thread(delegate()
                                                {
                                                    try
                                                    {
                                                        WebClient webClient = new WebClient();
                                                        // Entries resolving outside the temp folder are
                                                        // refused here and count as failed downloads.
                                                        if (!Updater.is_inside_folder(temp_path, temp_path + "\\" + dl.File))
                                                        {
                                                            dl_error = true;
                                                            return;
                                                        }
                                                        // Example: the entry Common\net.dll is requested
                                                        // with the query ?Common/net.dll and saved as
                                                        // temp_path\Common\net.dll.
                                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), temp_path + "\\" + dl.File);
                                                        while (webClient.IsBusy)
                                                        {
                                                            Application.DoEvents();
                                                        }
                                                        if (webClient.ResponseHeaders != null)
                                                        {
                                                            dl_error = false;
                                                        }
                                                        else
                                                        {
                                                            dl_error = true;
                                                        }
                                                    }
                                                    catch (WebException)
                                                    {
                                                        dl_error = true;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        dl_error = true;
                                                    }
                                                });
                                                et.SetApartmentState(ApartmentState.STA);
                                                et.IsBackground = true;
                                                et.Start();
                                                while (et.IsAlive)
                                                {
                                                    Application.DoEvents();
                                                }
                                                if (!dl_error)
                                                {
                                                    downloaded = true;
                                                    break;
                                                }
                                                if (try_count >= 3)
                                                {
                                                    break;
                                                }
                                                try_count++;
                                            }
                                            if (downloaded)
                                            {
                                                downloaded_count++;
                                            }
                                            else
                                            {
                                                Updater.set_status("-> Failed to download update file!", true);
                                            }
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Generating download summary...", true);
                                        Updater.set_status("-> OK: " + downloaded_count.ToString() + " Failed: " + (files_to_update.Count - downloaded_count).ToString(), true);
                                        // Example: 3 queued and 3 downloaded passes to the copy
                                        // stage; any shortfall jumps to update_end as a failure.
                                        if (files_to_update.Count == downloaded_count)
                                        {
                                            Updater.set_status("-> All files downloaded succesfully!", true);
                                        }
                                        else
                                        {
                                            Updater.set_status("-> Failed to download some update files!", true);
                                            failed = true;
                                            goto update_end;
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Updating files...", true);
                                        Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                                        // Only files directly inside Common and KVMServer in the
                                        // temp folder are installed; list.plist in the temp root
                                        // is not.
                                        string[] directories = Directory.GetDirectories(temp_path);
                                        for (int i = 0; i < directories.Length; i++)
                                        {
                                            string dir = directories[i];
                                            string[] files = Directory.GetFiles(dir);
                                            for (int j = 0; j < files.Length; j++)
                                            {
                                                string file = files[j];
                                                try
                                                {
                                                    FileInfo fileInfo = new FileInfo(file);
                                                    string fileName = Path.GetFileName(file);
                                                    string name = new DirectoryInfo(dir).Name;
                                                    if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                    {
                                                        // Overwrites the installed file, then sets Normal
                                                        // attributes on the new copy.
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status("¤ " + Path.GetFileName(file) + " -> " + new DirectoryInfo(dir).Name, true);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    Updater.set_status("-> " + Path.GetFileName(file) + " skipped!", true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            failed = true;
                        }
                    }
                // Cleanup runs for every outcome after the local scan; only the final message and
                // return value depend on failed.
                update_end:
                    Updater.clear_folder(temp_path);
                    Updater.clear_root_folder(temp_path);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    if (failed)
                    {
                        Updater.set_status("-- Update failed! --", true);
                        return false;
                    }
                    Updater.set_status("-- Update complete! --", true);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Returned for UpdateTypes other than Online and for exceptions escaping the steps
            // above.
            return false;
        }

        /// <summary>
        /// Online update of the Tools folder. Unlike the component updates it does not check ut,
        /// stops no process, and when the install already has a Tools folder it copies every
        /// downloaded file except SWShell.exe under a random .tmp name instead of its own;
        /// SWShell.exe is then started from Tools. Returns true on success or when nothing needs
        /// updating, false on failure or an escaped exception.
        /// </summary>
        public static bool update_sw_updater(UpdateType ut, ref Thread et)
        {
            try
            {
                Updater.set_status("¤ Starting software update...", true);
                Updater.set_status("¤ Update type is ONLINE...", true);
                Updater.set_status(string.Empty, true);
                Updater.set_status("¤ Generating file list for update...", true);
                Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                string temp_root = Environment.GetEnvironmentVariable("TEMP");
                if (temp_root == string.Empty)
                {
                    temp_root = Path.GetDirectoryName(Application.ExecutablePath);
                }
                // Temp folder name drawn as in the other updates, tmp10000 to tmp99998.
                string temp_path = "tmp" + Updater._rnd.Next(10000, 99999);
                temp_path = temp_root + "\\" + temp_path;
                List<string> source_list = new List<string>();
                try
                {
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Scanning SWUpdater...", true);
                    string path = GlobalSettings.UPDATE_PATH + "\\Tools";
                    string[] files = Directory.GetFiles(path);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string text3 = files[i];
                        // Only Tools is scanned; Common is not part of this update. The extension
                        // filter matches the component scans.
                        if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                        {
                            source_list.Add("Tools\\" + Path.GetFileName(text3));
                            Updater.set_status(string.Concat(new string[]
                            {
                                "-> Tools\\",
                                Path.GetFileName(text3),
                                " [",
                                new FileInfo(text3).Length.ToString(),
                                " bytes]"
                            }), true);
                        }
                    }
                }
                catch (Exception)
                {
                }
                Updater.set_status(string.Empty, true);
                Updater.set_status("¤ Connecting to update server...", true);
                int try_count = 0;
                bool dl_error = false;
                bool failed = false;
                bool connected = false;
                // At most four connection attempts, as in the component updates.
                while (true)
                {
                    et = new Thread(delegate()
                    {
                        try
                        {
                            WebClient webClient = new WebClient();
                            byte[] data = webClient.DownloadData(new Uri(GlobalSettings.UPDATE_URL));
                            if (data == null)
                            {
                                dl_error = true;
                            }
                            else
                            {
                                dl_error = false;
                            }
                        }
                        catch (WebException)
                        {
                            dl_error = true;
                        }
                        catch (Exception)
                        {
                            dl_error = true;
                        }
                    });
                    et.SetApartmentState(ApartmentState.STA);
                    et.IsBackground = true;
                    et.Start();
                    while (et.IsAlive)
                    {
                        Application.DoEvents();
                    }
                    if (!dl_error)
                    {
                        connected = true;
                        break;
                    }
                    if (try_count >= 3)
                    {
                        break;
                    }
                    try_count++;
                }
                if (!connected)
                {
                    Updater.set_status("-> Failed to connect to update server!", true);
                    failed = true;
                }
                else
                {
                    Updater.set_status("-> Connected to update server!", true);
                    Updater.set_status(string.Empty, true);
                    try_count = 0;
                    try
                    {
                        if (!Directory.Exists(temp_path))
                        {
                            Directory.CreateDirectory(temp_path);
                            // Only the Tools subfolder is needed, since this method accepts no
                            // Common entries.
                            Directory.CreateDirectory(temp_path + "\\Tools");
                        }
                        Updater.set_status("¤ Preparing update...", true);
                        Updater.set_status("¤ Creating temp directory...", true);
                        Updater.set_status("¤ Downloading file list...", true);
                        bool list_loaded = false;
                        while (true)
                        {
                            et = new Thread(delegate()
                            {
                                try
                                {
                                    WebClient webClient = new WebClient();
                                    webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), temp_path + "\\list.plist");
                                    while (webClient.IsBusy)
                                    {
                                        Application.DoEvents();
                                    }
                                    if (webClient.ResponseHeaders != null)
                                    {
                                        dl_error = false;
                                    }
                                    else
                                    {
                                        dl_error = true;
                                    }
                                }
                                catch (WebException)
                                {
                                    dl_error = true;
                                }
                                catch (Exception)
                                {
                                    dl_error = true;
                                }
                            });
                            et.SetApartmentState(ApartmentState.STA);
                            et.IsBackground = true;
                            et.Start();
                            while (et.IsAlive)
                            {
                                Application.DoEvents();
                            }
                            if (!dl_error)
                            {
                                list_loaded = true;
                                break;
                            }
                            if (try_count >= 3)
                            {
                                break;
                            }
                            try_count++;
                        }
                        if (!list_loaded)
                        {
                            Updater.set_status("-> Failed to download file list!", true);
                            failed = true;
                        }
                        else
                        {
                            Updater.set_status("-> Download completed.", true);
                            Updater.set_status("¤ Reading file list...", true);
                            try_count = 0;
                            List<string> list_lines = new List<string>();
                            bool list_read = true;
                            try
                            {
                                using (FileStream fileStream = new FileStream(temp_path + "\\list.plist", FileMode.Open, FileAccess.Read))
                                {
                                    using (StreamReader streamReader = new StreamReader(fileStream))
                                    {
                                        while (streamReader.Peek() != -1)
                                        {
                                            list_lines.Add(streamReader.ReadLine());
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Updater.set_status("-> Failed to download file list!", true);
                                list_read = false;
                            }
                            if (!list_read)
                            {
                                failed = true;
                            }
                            else if (list_lines.Count == 0)
                            {
                                Updater.set_status("-> File list is empty!", true);
                                failed = true;
                            }
                            else
                            {
                                int source_count = 0;
                                List<RepoUpdateFile> files_to_update = new List<RepoUpdateFile>();
                                foreach (string current in list_lines)
                                {
                                    if (current != null)
                                    {
                                        RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                        // Invalid entries are reported and skipped without
                                        // affecting source_count.
                                        if (!repoUpdateFile.Valid)
                                        {
                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                        }
                                        else if (source_list.Contains(repoUpdateFile.File))
                                        {
                                            if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                            {
                                                files_to_update.Add(repoUpdateFile);
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                            }
                                            source_count++;
                                        }
                                        else
                                        {
                                            string[] parts = repoUpdateFile.File.Split(new char[]
                                            {
                                                '\\'
                                            });
                                            if (parts.Length == 2)
                                            {
                                                string folder = parts[0].ToLower();
                                                // Only new entries in the tools folder, compared
                                                // case-insensitively, are queued.
                                                if (folder.Equals("tools"))
                                                {
                                                    files_to_update.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                    source_count++;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Whenever anything in Tools needs updating, an entry for
                                // SWShell.exe is appended, so it is downloaded along with the rest
                                // even if it was already queued or matches locally. It is built
                                // from the path string, with Shell set and File assigned again
                                // explicitly, and is counted in source_count.
                                if (files_to_update.Count > 0)
                                {
                                    files_to_update.Add(new RepoUpdateFile("Tools\\SWShell.exe")
                                    {
                                        Shell = true,
                                        File = "Tools\\SWShell.exe"
                                    });
                                    source_count++;
                                }
                                Updater.set_status("-> Done!", true);
                                Updater.set_status(string.Empty, true);
                                Updater.set_status("¤ Generating update summary...", true);
                                Updater.set_status("-> Source files: " + source_count.ToString(), true);
                                Updater.set_status("-> Files to update: " + files_to_update.Count.ToString(), true);
                                if (files_to_update.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                {
                                    // No process is stopped before these downloads; only the
                                    // two-second pause remains.
                                    Thread.Sleep(2000);
                                    Updater.set_status("¤ Downloading update files...", true);
                                    int downloaded_count = 0;
                                    foreach (RepoUpdateFile dl in files_to_update)
                                    {
                                        Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                        bool downloaded = false;
                                        try_count = 0;
                                        while (true)
                                        {
                                            dl_error = false;
                                            et = new Thread(delegate()
                                            {
                                                try
                                                {
                                                    WebClient webClient = new WebClient();
                                                    // The appended SWShell.exe entry passes this check
                                                    // like the others, since it resolves to
                                                    // temp_path\Tools\SWShell.exe.
                                                    if (!Updater.is_inside_folder(temp_path, temp_path + "\\" + dl.File))
                                                    {
                                                        dl_error = true;
                                                        return;
                                                    }
                                                    webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), temp_path + "\\" + dl.File);
                                                    while (webClient.IsBusy)
                                                    {
                                                        Application.DoEvents();
                                                    }
                                                    if (webClient.ResponseHeaders != null)
                                                    {
                                                        dl_error = false;
                                                    }
                                                    else
                                                    {
                                                        dl_error = true;
                                                    }
                                                }
                                                catch (WebException)
                                                {
                                                    dl_error = true;
                                                }
                                                catch (Exception)
                                                {
                                                    dl_error = true;
                                                }
                                            });
                                            et.SetApartmentState(ApartmentState.STA);
                                            et.IsBackground = true;
                                            et.Start();
                                            while (et.IsAlive)
                                            {
                                                Application.DoEvents();
                                            }
                                            if (!dl_error)
                                            {
                                                downloaded = true;
                                                break;
                                            }
                                            if (try_count >= 3)
                                            {
                                                break;
                                            }
                                            try_count++;
                                        }
                                        if (downloaded)
                                        {
                                            downloaded_count++;
                                        }
                                        else
                                        {
                                            Updater.set_status("-> Failed to download update file!", true);
                                        }
                                    }
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating download summary...", true);
                                    Updater.set_status("-> OK: " + downloaded_count.ToString() + " Failed: " + (files_to_update.Count - downloaded_count).ToString(), true);
                                    // One failed file, SWShell.exe included, aborts before
                                    // anything is copied and before SWShell.exe is started.
                                    if (files_to_update.Count == downloaded_count)
                                    {
                                        Updater.set_status("-> All files downloaded succesfully!", true);
                                    }
                                    else
                                    {
                                        Updater.set_status("-> Failed to download some update files!", true);
                                        failed = true;
                                        goto update_end;
                                    }
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Updating files...", true);
                                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                                    string[] directories = Directory.GetDirectories(temp_path);
                                    for (int i = 0; i < directories.Length; i++)
                                    {
                                        string dir = directories[i];
                                        string[] files = Directory.GetFiles(dir);
                                        for (int j = 0; j < files.Length; j++)
                                        {
                                            string file = files[j];
                                            try
                                            {
                                                FileInfo fileInfo = new FileInfo(file);
                                                string fileName = Path.GetFileName(file);
                                                string name = new DirectoryInfo(dir).Name;
                                                if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                {
                                                    // Every file except SWShell.exe is written under a
                                                    // random name from 1000.tmp to 99999.tmp in the
                                                    // install's Tools folder, leaving the existing file
                                                    // with the real name untouched; the status line
                                                    // shows the .tmp name. The test runs on the full
                                                    // temp path.
                                                    if (!file.Contains("SWShell.exe"))
                                                    {
                                                        string tmp_name = Updater._rnd.Next(1000, 100000).ToString() + ".tmp";
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + tmp_name, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + tmp_name, FileAttributes.Normal);
                                                        Updater.set_status(string.Concat(new string[]
                                                        {
                                                            "¤ ",
                                                            Path.GetFileName(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + tmp_name),
                                                            " -> ",
                                                            new DirectoryInfo(dir).Name
                                                        }), true);
                                                    }
                                                    else
                                                    {
                                                        // SWShell.exe is copied under its real name,
                                                        // overwriting the installed one, so the program
                                                        // launched below is the new copy.
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status(string.Concat(new string[]
                                                        {
                                                            "¤ ",
                                                            Path.GetFileName(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName),
                                                            " -> ",
                                                            new DirectoryInfo(dir).Name
                                                        }), true);
                                                    }
                                                }
                                                else if (name.ToLower() == "tools")
                                                {
                                                    // When the install has no Tools folder yet, it is
                                                    // created and files are copied under their real
                                                    // names, without the .tmp renaming.
                                                    Directory.CreateDirectory(GlobalSettings.UPDATE_PATH + "\\Tools");
                                                    fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                    File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                    Updater.set_status("¤ " + Path.GetFileName(file) + " -> " + new DirectoryInfo(dir).Name, true);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                Updater.set_status("-> " + Path.GetFileName(file) + " skipped!", true);
                                            }
                                        }
                                    }
                                    // On the success path the temp folder is cleared here before
                                    // SWShell.exe starts and again after update_end; the second
                                    // attempt finds nothing to remove and its errors are ignored.
                                    Updater.clear_folder(temp_path);
                                    Updater.clear_root_folder(temp_path);
                                    Updater.set_status("-> Temp directory removed!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("-- Update complete! --", true);
                                    // Started with Tools as its working directory, and this method
                                    // does not wait for it to exit; it is started even if some
                                    // copies above were skipped.
                                    new Process
                                    {
                                        StartInfo = 
                                        {
                                            FileName = "SWShell.exe",
                                            WorkingDirectory = GlobalSettings.UPDATE_PATH + "\\Tools"
                                        }
                                    }.Start();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                }
            // Both outcomes clean up the temp folder here; only failure writes status. When
            // nothing needed updating, the method returns true without a completion message.
            update_end:
                if (failed)
                {
                    Updater.clear_folder(temp_path);
                    Updater.clear_root_folder(temp_path);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("-- Update failed! --", true);
                    return false;
                }
                Updater.clear_folder(temp_path);
                Updater.clear_root_folder(temp_path);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Offline update from a local zip package. It walks the array from Utils.get_update_files,
        /// but only the first non-null entry is processed, because every path after it returns or
        /// breaks. The package is unpacked into a fresh temp folder, all three component processes
        /// are stopped, and top-level files of each unpacked folder are copied into the matching
        /// install folder. Returns true after a completed copy pass, and false when there are no
        /// files, the package is not a zip, unpacking fails, or an exception escapes.
        /// </summary>
        public static bool update_sw_from_package()
        {
            // Set once a temp folder name exists so the failure path after the loop can remove it;
            // when the loop stops earlier it stays empty, and only the message already written
            // explains the outcome.
            string used_temp_path = string.Empty;
            try
            {
                Updater.set_status("¤ Starting software update...", true);
                Updater.set_status("¤ Update type is FILE...", true);
                UpdateFile[] update_files = Utils.get_update_files();
                // A null array is reported and the method returns false; null elements inside a
                // non-null array are skipped.
                if (update_files == null)
                {
                    Updater.set_status("-- No valid update files! --", true);
                }
                else
                {
                    for (int i = 0; i < update_files.Length; i++)
                    {
                        UpdateFile updateFile = update_files[i];
                        if (updateFile != null)
                        {
                            Updater.set_status(string.Empty, true);
                            Updater.set_status("¤ Selecting update package [" + updateFile.File + "]", true);
                            // Accepts the .zip and .ZIP endings only, so a mixed case such as .Zip
                            // is rejected, and the rejection ends the loop without trying later
                            // packages.
                            if (!updateFile.File.EndsWith(".ZIP") && !updateFile.File.EndsWith(".zip"))
                            {
                                Updater.set_status("-- Only .zip update packages are supported! --", true);
                                break;
                            }
                            Updater.set_status("¤ Unpacking update package...", true);
                            string temp_root = Environment.GetEnvironmentVariable("TEMP");
                            if (temp_root == string.Empty)
                            {
                                temp_root = Path.GetDirectoryName(Application.ExecutablePath);
                            }
                            string temp_path = "tmp" + Updater._rnd.Next(10000, 99999);
                            temp_path = temp_root + "\\" + temp_path;
                            used_temp_path = temp_path;
                            ZipFile zipFile = null;
                            bool unpacked = true;
                            try
                            {
                                Updater.set_status("¤ Creating temp directory...", true);
                                // All five install folders are pre-created in temp, so the copy
                                // stage sees every component folder even when the archive has no
                                // directory entries; empty ones copy nothing.
                                if (!Directory.Exists(temp_path))
                                {
                                    Directory.CreateDirectory(temp_path);
                                }
                                if (!Directory.Exists(temp_path + "\\Common"))
                                {
                                    Directory.CreateDirectory(temp_path + "\\Common");
                                }
                                if (!Directory.Exists(temp_path + "\\KVMConfig"))
                                {
                                    Directory.CreateDirectory(temp_path + "\\KVMConfig");
                                }
                                if (!Directory.Exists(temp_path + "\\KVMControl"))
                                {
                                    Directory.CreateDirectory(temp_path + "\\KVMControl");
                                }
                                if (!Directory.Exists(temp_path + "\\KVMServer"))
                                {
                                    Directory.CreateDirectory(temp_path + "\\KVMServer");
                                }
                                if (!Directory.Exists(temp_path + "\\Tools"))
                                {
                                    Directory.CreateDirectory(temp_path + "\\Tools");
                                }
                                // updateFile.Path is the package on disk; a missing or unreadable
                                // file throws here and becomes an unpack failure through the
                                // handler below.
                                zipFile = new ZipFile(updateFile.Path);
                                if (zipFile != null)
                                {
                                    // Entries are extracted one by one; a failing entry sets
                                    // unpacked to false but the loop continues, so the whole
                                    // archive is still processed before the package is abandoned.
                                    foreach (ZipEntry current in zipFile)
                                    {
                                        try
                                        {
                                            if (current.IsDirectory)
                                            {
                                                // Zip names use forward slashes, for example
                                                // Common/; GetFullPath inside is_inside_folder
                                                // normalizes them, and a name whose '..' segments
                                                // leave temp_path is skipped with a status line
                                                // without failing the run.
                                                string text4 = current.Name;
                                                if (!Updater.is_inside_folder(temp_path, temp_path + "\\" + text4))
                                                {
                                                    Updater.set_status("-> " + text4.Replace("/", "\\") + " skipped!", true);
                                                    continue;
                                                }
                                                Directory.CreateDirectory(temp_path + "\\" + text4);
                                                Updater.set_status("-> " + text4.Replace("/", "\\"), true);
                                            }
                                            else if (current.IsFile)
                                            {
                                                string name = current.Name;
                                                // Path.Combine keeps the forward slashes; a rooted
                                                // entry name makes Combine return that name
                                                // unchanged, and is_inside_folder then rejects it
                                                // because it no longer lies under temp_path.
                                                string path = Path.Combine(temp_path, name);
                                                if (!Updater.is_inside_folder(temp_path, path))
                                                {
                                                    Updater.set_status("-> " + name.Replace("/", "\\") + " skipped!", true);
                                                    continue;
                                                }
                                                // Creates any parent folders the archive did not
                                                // list as directory entries.
                                                Directory.CreateDirectory(Path.GetDirectoryName(path));
                                                // A 4096-byte buffer for StreamUtils.Copy;
                                                // File.Create overwrites a file already extracted
                                                // under the same name.
                                                byte[] buffer = new byte[4096];
                                                using (Stream inputStream = zipFile.GetInputStream(current))
                                                {
                                                    using (Stream stream = File.Create(path))
                                                    {
                                                        StreamUtils.Copy(inputStream, stream, buffer);
                                                    }
                                                }
                                                Updater.set_status("-> " + name.Replace("/", "\\"), true);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            unpacked = false;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                unpacked = false;
                            }
                            finally
                            {
                                if (zipFile != null)
                                {
                                    // With IsStreamOwner set, Close also closes the underlying
                                    // file stream, releasing the package file whether or not
                                    // unpacking succeeded.
                                    zipFile.IsStreamOwner = true;
                                    zipFile.Close();
                                }
                            }
                            // A failed entry abandons the package before any process is stopped or
                            // file copied; the break leads to cleanup and the failure message
                            // after the loop.
                            if (!unpacked)
                            {
                                break;
                            }
                            Updater.set_status(string.Empty, true);
                            Updater.set_status("¤ Stopping KVM software...", true);
                            // All three component processes are stopped because a package can
                            // carry files for each of them; the two-second pause that follows
                            // blocks without pumping messages.
                            Utils.kill_process("KVMServer");
                            Utils.kill_process("KVMControl");
                            Utils.kill_process("KVMConfig");
                            Updater.set_status("-> Done!", true);
                            Updater.set_status(string.Empty, true);
                            Thread.Sleep(2000);
                            Updater.set_status("¤ Updating files...", true);
                            Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                            // Only files lying directly inside each top-level temp folder are
                            // copied; deeper folders from the archive and files at its root are
                            // not installed, and folders missing from the install root are skipped
                            // silently.
                            string[] directories = Directory.GetDirectories(temp_path);
                            for (int j = 0; j < directories.Length; j++)
                            {
                                string dir = directories[j];
                                string[] files = Directory.GetFiles(dir);
                                for (int k = 0; k < files.Length; k++)
                                {
                                    string file = files[k];
                                    try
                                    {
                                        FileInfo fileInfo = new FileInfo(file);
                                        string fileName = Path.GetFileName(file);
                                        string name2 = new DirectoryInfo(dir).Name;
                                        if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name2))
                                        {
                                            // SWUpdater.exe needs special handling because it can
                                            // be the executable running this code; any other file
                                            // is simply overwritten.
                                            if (!fileName.Contains("SWUpdater.exe"))
                                            {
                                                fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, true);
                                            }
                                            else
                                            {
                                                string location = Assembly.GetExecutingAssembly().Location;
                                                // Exact, case-sensitive comparison with the running
                                                // assembly's location; a path that differs only in
                                                // case or form goes to the plain overwrite below.
                                                if (location == GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName)
                                                {
                                                    string tmp_path = GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName + ".tmp";
                                                    if (File.Exists(tmp_path))
                                                    {
                                                        File.Delete(tmp_path);
                                                    }
                                                    // The running executable's file cannot be
                                                    // overwritten but can be renamed, so it is moved to
                                                    // SWUpdater.exe.tmp, after any earlier .tmp is
                                                    // deleted, and the new file takes the original name.
                                                    // continue skips the shared attribute and status
                                                    // lines, which this branch has already done.
                                                    File.Move(location, tmp_path);
                                                    fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, true);
                                                    File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, FileAttributes.Normal);
                                                    Updater.set_status("¤ " + Path.GetFileName(file) + " -> " + new DirectoryInfo(dir).Name, true);
                                                    continue;
                                                }
                                                // Not the running copy, so it is overwritten like
                                                // any other file.
                                                fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, true);
                                            }
                                            File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, FileAttributes.Normal);
                                            Updater.set_status("¤ " + Path.GetFileName(file) + " -> " + new DirectoryInfo(dir).Name, true);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Updater.set_status("-> " + Path.GetFileName(file) + " skipped!", true);
                                    }
                                }
                            }
                            // Success returns right after cleanup, so later packages in the array
                            // are never processed.
                            Updater.clear_folder(temp_path);
                            Updater.clear_root_folder(temp_path);
                            Updater.set_status("-- Temp directory removed! --", true);
                            Updater.set_status(string.Empty, true);
                            Updater.set_status("-- Update complete! --", true);
                            return true;
                        }
                    }
                }
                // Reached after a null array, an array of nulls, a non-zip package, or an
                // unpacking failure; only the last leaves a temp folder name, so only it gets
                // cleanup and the failure message.
                if (used_temp_path != string.Empty)
                {
                    Updater.clear_folder(used_temp_path);
                    Updater.clear_root_folder(used_temp_path);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("-- Update failed! --", true);
                }
                return false;
            }
            catch (Exception)
            {
            }
            // An exception escaping the steps above returns false without removing the temp folder
            // or writing a failure message.
            return false;
        }
    }
}
