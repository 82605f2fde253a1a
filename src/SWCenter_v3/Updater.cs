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
    public class Updater
    {
        public static Random _rnd;
        public static bool _asked_for_target_dir;

        static Updater()
        {
            DateTime now = DateTime.Now;
            Updater._rnd = new Random(now.Millisecond * DateTime.Now.Millisecond);
            Updater._asked_for_target_dir = false;
        }

        public static InstallInfo[] search_local_installs()
        {
            string text = Environment.CurrentDirectory;
            try
            {
                if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                {
                    if (GlobalSettings.UPDATE_PATH != null && GlobalSettings.UPDATE_PATH.Length > 0)
                    {
                        text = GlobalSettings.UPDATE_PATH;
                        if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                        {
                            text = Updater.get_default_install_dir();
                            if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                            {
                                using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                                {
                                    Updater.set_status("¤ KVMSuite installation directory not found! Please select a directory where KVMSuite is installed.", false);
                                    folderBrowserDialog.Description = "KVMSuite installation directory not found! Please select a directory where KVMSuite is installed";
                                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                                    {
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
                    else
                    {
                        text = Updater.get_default_install_dir();
                        if (!Directory.Exists(text + "\\Common") && !Directory.Exists(text + "\\KVMConfig") && !Directory.Exists(text + "\\KVMControl") && !Directory.Exists(text + "\\KVMServer") && !Directory.Exists(text + "\\Tools"))
                        {
                            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                            {
                                Updater.set_status("¤ KVMSuite installation directory not found! Please select a directory where KVMSuite is installed.", false);
                                folderBrowserDialog.Description = "KVMSuite installation directory not found! Please select a directory where KVMSuite is installed";
                                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                                {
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
            return new InstallInfo[] {
                Updater.search_config(text),
                Updater.search_control(text),
                Updater.search_server(text),
                Updater.search_updater(text)
            };
        }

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

        public static InstallInfo search_updater(string dir)
        {
            return Updater.search_software(dir, "\\Tools", true);
        }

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
                        fileVersionInfo = FileVersionInfo.GetVersionInfo(dir + id + id + ".exe");
                    }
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
            return new InstallInfo
            {
                NOT_INSTALLED_F = true
            };
        }

        public static string get_default_install_dir()
        {
            try
            {
                if (GlobalSettings.UPDATE_PATH == null || GlobalSettings.UPDATE_PATH.Length == 0)
                {
                    string text = null;
                    if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                    {
                        text = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    }
                    else
                    {
                        text = Environment.GetEnvironmentVariable("ProgramFiles");
                    }
                    return text + "\\Sysarel\\KVMSuite";
                }
                return GlobalSettings.UPDATE_PATH;
            }
            catch (Exception)
            {
            }
            return Environment.CurrentDirectory;
        }

        public static void download_software_info(UP_0_Main uc)
        {
            Thread thread = new Thread(delegate()
            {
                try
                {
                    WebClient webClient = new WebClient();
                    webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?version.info"), Environment.CurrentDirectory + "\\version.info");
                    while (webClient.IsBusy)
                    {
                        Application.DoEvents();
                    }
                    if (webClient.ResponseHeaders != null)
                    {
                        using (FileStream fileStream = new FileStream(Environment.CurrentDirectory + "\\version.info", FileMode.Open, FileAccess.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(fileStream))
                            {
                                while (!streamReader.EndOfStream)
                                {
                                    string text = streamReader.ReadLine();
                                    if (text.StartsWith("KVMConfig="))
                                    {
                                        string[] array = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.KVMConfig, array[1]);
                                    }
                                    else if (text.StartsWith("KVMControl="))
                                    {
                                        string[] array2 = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.KVMControl, array2[1]);
                                    }
                                    else if (text.StartsWith("KVMServer="))
                                    {
                                        string[] array3 = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.KVMServer, array3[1]);
                                    }
                                    else if (text.StartsWith("SWUpdater="))
                                    {
                                        string[] array4 = text.Split(new char[]
                                        {
                                            '='
                                        });
                                        uc.update_version_info(SoftwareType.SWUpdater, array4[1]);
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
                    uc.update_version_info(SoftwareType.Undef, null);
                }
                try
                {
                    File.Delete(Environment.CurrentDirectory + "\\version.info");
                }
                catch (Exception)
                {
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            while (thread.IsAlive)
            {
                Application.DoEvents();
            }
        }

        public static void set_status(string msg, bool extend_to_pg)
        {
            GlobalSettings.MAINFRAME.set_status(msg);
            if (extend_to_pg)
            {
                GlobalSettings.MAINFRAME._upload_frame_0.set_status(msg);
            }
        }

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

        private static bool is_inside_folder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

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

        private static bool update_config(UpdateType ut, ref Thread et)
        {
            try
            {
                if (ut == UpdateType.Online)
                {
                    string text = Environment.GetEnvironmentVariable("TEMP");
                    if (text == string.Empty)
                    {
                        text = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                    string text2 = "tmp" + Updater._rnd.Next(10000, 99999);
                    text2 = text + "\\" + text2;
                    Updater.set_status("¤ Starting software update...", true);
                    Updater.set_status("¤ Update type is ONLINE...", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Generating file list for update...", true);
                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                    List<string> list = new List<string>();
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning Common...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\Common";
                        string[] files = Directory.GetFiles(path);
                        string[] array = files;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i];
                            if (!Path.GetFileName(text3).StartsWith("KVMControl") && !Path.GetFileName(text3).StartsWith("KVMServer"))
                            {
                                list.Add("Common\\" + Path.GetFileName(text3));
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
                        Updater.set_status("¤ Scanning KVMConfig...", true);
                        string path2 = GlobalSettings.UPDATE_PATH + "\\KVMConfig";
                        string[] files2 = Directory.GetFiles(path2);
                        string[] array = files2;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i];
                            if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                            {
                                list.Add("KVMConfig\\" + Path.GetFileName(text3));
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
                    int num = 0;
                    bool dl_error = false;
                    bool failed = false;
                    bool connected = false;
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
                        if (num >= 3)
                        {
                            break;
                        }
                        num++;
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
                        num = 0;
                        try
                        {
                            if (!Directory.Exists(text2))
                            {
                                Directory.CreateDirectory(text2);
                                Directory.CreateDirectory(text2 + "\\Common");
                                Directory.CreateDirectory(text2 + "\\KVMConfig");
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
                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), text2 + "\\list.plist");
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
                                if (num >= 3)
                                {
                                    break;
                                }
                                num++;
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
                                num = 0;
                                List<string> list3 = new List<string>();
                                bool list_read = true;
                                try
                                {
                                    using (FileStream fileStream = new FileStream(text2 + "\\list.plist", FileMode.Open, FileAccess.Read))
                                    {
                                        using (StreamReader streamReader = new StreamReader(fileStream))
                                        {
                                            while (streamReader.Peek() != -1)
                                            {
                                                list3.Add(streamReader.ReadLine());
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
                                else if (list3.Count == 0)
                                {
                                    Updater.set_status("-> File list is empty!", true);
                                    failed = true;
                                }
                                else
                                {
                                    int num2 = 0;
                                    List<RepoUpdateFile> list2 = new List<RepoUpdateFile>();
                                    foreach (string current in list3)
                                    {
                                        if (current != null)
                                        {
                                            RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                            if (!repoUpdateFile.Valid)
                                            {
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                            }
                                            else if (list.Contains(repoUpdateFile.File))
                                            {
                                                if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                                {
                                                    list2.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                                }
                                                num2++;
                                            }
                                            else
                                            {
                                                string[] array = repoUpdateFile.File.Split(new char[]
                                                {
                                                    '\\'
                                                });
                                                if (array.Length == 2)
                                                {
                                                    string text3 = array[0].ToLower();
                                                    if (text3.Equals("common"))
                                                    {
                                                        if (!repoUpdateFile.File.Contains("KVMControl") && !repoUpdateFile.File.Contains("KVMServer"))
                                                        {
                                                            list2.Add(repoUpdateFile);
                                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                            num2++;
                                                        }
                                                    }
                                                    else if (text3.Equals("kvmconfig"))
                                                    {
                                                        list2.Add(repoUpdateFile);
                                                        Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                        num2++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    Updater.set_status("-> Done!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating update summary...", true);
                                    Updater.set_status("-> Source files: " + num2.ToString(), true);
                                    Updater.set_status("-> Files to update: " + list2.Count.ToString(), true);
                                    if (list2.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                    {
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Stopping KVM software...", true);
                                        Utils.kill_process("KVMConfig");
                                        Updater.set_status("-> Done!", true);
                                        Updater.set_status(string.Empty, true);
                                        Thread.Sleep(2000);
                                        Updater.set_status("¤ Downloading update files...", true);
                                        int num3 = 0;
                                        foreach (RepoUpdateFile dl in list2)
                                        {
                                            Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                            bool downloaded = false;
                                            num = 0;
                                            while (true)
                                            {
                                                dl_error = false;
                                                et = new Thread(delegate()
                                                {
                                                    try
                                                    {
                                                        WebClient webClient = new WebClient();
                                                        if (!Updater.is_inside_folder(text2, text2 + "\\" + dl.File))
                                                        {
                                                            dl_error = true;
                                                            return;
                                                        }
                                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), text2 + "\\" + dl.File);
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
                                                if (num >= 3)
                                                {
                                                    break;
                                                }
                                                num++;
                                            }
                                            if (downloaded)
                                            {
                                                num3++;
                                            }
                                            else
                                            {
                                                Updater.set_status("-> Failed to download update file!", true);
                                            }
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Generating download summary...", true);
                                        Updater.set_status("-> OK: " + num3.ToString() + " Failed: " + (list2.Count - num3).ToString(), true);
                                        if (list2.Count == num3)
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
                                        string[] directories = Directory.GetDirectories(text2);
                                        string[] array2 = directories;
                                        for (int i = 0; i < array2.Length; i++)
                                        {
                                            string text4 = array2[i];
                                            string[] files3 = Directory.GetFiles(text4);
                                            string[] array3 = files3;
                                            for (int j = 0; j < array3.Length; j++)
                                            {
                                                string text5 = array3[j];
                                                try
                                                {
                                                    FileInfo fileInfo = new FileInfo(text5);
                                                    string fileName = Path.GetFileName(text5);
                                                    string name = new DirectoryInfo(text4).Name;
                                                    if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                    {
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status("¤ " + Path.GetFileName(text5) + " -> " + new DirectoryInfo(text4).Name, true);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    Updater.set_status("-> " + Path.GetFileName(text5) + " skipped!", true);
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
                update_end:
                    Updater.clear_folder(text2);
                    Updater.clear_root_folder(text2);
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
            return false;
        }

        private static bool update_control(UpdateType ut, ref Thread et)
        {
            try
            {
                if (ut == UpdateType.Online)
                {
                    string text = Environment.GetEnvironmentVariable("TEMP");
                    if (text == string.Empty)
                    {
                        text = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                    string text2 = "tmp" + Updater._rnd.Next(10000, 99999);
                    text2 = text + "\\" + text2;
                    Updater.set_status("¤ Starting software update...", true);
                    Updater.set_status("¤ Update type is ONLINE...", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Generating file list for update...", true);
                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                    List<string> list = new List<string>();
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning Common...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\Common";
                        string[] files = Directory.GetFiles(path);
                        string[] array = files;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i];
                            if (!Path.GetFileName(text3).StartsWith("KVMConfig") && !Path.GetFileName(text3).StartsWith("KVMServer"))
                            {
                                list.Add("Common\\" + Path.GetFileName(text3));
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
                        string path2 = GlobalSettings.UPDATE_PATH + "\\KVMControl";
                        string[] files2 = Directory.GetFiles(path2);
                        string[] array = files2;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i];
                            if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                            {
                                list.Add("KVMControl\\" + Path.GetFileName(text3));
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
                    int num = 0;
                    bool dl_error = false;
                    bool failed = false;
                    bool connected = false;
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
                        if (num >= 3)
                        {
                            break;
                        }
                        num++;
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
                        num = 0;
                        try
                        {
                            if (!Directory.Exists(text2))
                            {
                                Directory.CreateDirectory(text2);
                                Directory.CreateDirectory(text2 + "\\Common");
                                Directory.CreateDirectory(text2 + "\\KVMControl");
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
                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), text2 + "\\list.plist");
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
                                if (num >= 3)
                                {
                                    break;
                                }
                                num++;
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
                                num = 0;
                                List<string> list3 = new List<string>();
                                bool list_read = true;
                                try
                                {
                                    using (FileStream fileStream = new FileStream(text2 + "\\list.plist", FileMode.Open, FileAccess.Read))
                                    {
                                        using (StreamReader streamReader = new StreamReader(fileStream))
                                        {
                                            while (streamReader.Peek() != -1)
                                            {
                                                list3.Add(streamReader.ReadLine());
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
                                else if (list3.Count == 0)
                                {
                                    Updater.set_status("-> File list is empty!", true);
                                    failed = true;
                                }
                                else
                                {
                                    int num2 = 0;
                                    List<RepoUpdateFile> list2 = new List<RepoUpdateFile>();
                                    foreach (string current in list3)
                                    {
                                        if (current != null)
                                        {
                                            RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                            if (!repoUpdateFile.Valid)
                                            {
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                            }
                                            else if (list.Contains(repoUpdateFile.File))
                                            {
                                                if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                                {
                                                    list2.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                                }
                                                num2++;
                                            }
                                            else
                                            {
                                                string[] array = repoUpdateFile.File.Split(new char[]
                                                {
                                                    '\\'
                                                });
                                                if (array.Length == 2)
                                                {
                                                    string text3 = array[0].ToLower();
                                                    if (text3.Equals("common"))
                                                    {
                                                        if (!repoUpdateFile.File.Contains("KVMConfig") && !repoUpdateFile.File.Contains("KVMServer"))
                                                        {
                                                            list2.Add(repoUpdateFile);
                                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                            num2++;
                                                        }
                                                    }
                                                    else if (text3.Equals("kvmcontrol"))
                                                    {
                                                        list2.Add(repoUpdateFile);
                                                        Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                        num2++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    Updater.set_status("-> Done!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating update summary...", true);
                                    Updater.set_status("-> Source files: " + num2.ToString(), true);
                                    Updater.set_status("-> Files to update: " + list2.Count.ToString(), true);
                                    if (list2.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                    {
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Stopping KVM software...", true);
                                        Utils.kill_process("KVMControl");
                                        Updater.set_status("-> Done!", true);
                                        Updater.set_status(string.Empty, true);
                                        Thread.Sleep(2000);
                                        Updater.set_status("¤ Downloading update files...", true);
                                        int num3 = 0;
                                        foreach (RepoUpdateFile dl in list2)
                                        {
                                            Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                            bool downloaded = false;
                                            num = 0;
                                            while (true)
                                            {
                                                dl_error = false;
                                                et = new Thread(delegate()
                                                {
                                                    try
                                                    {
                                                        WebClient webClient = new WebClient();
                                                        if (!Updater.is_inside_folder(text2, text2 + "\\" + dl.File))
                                                        {
                                                            dl_error = true;
                                                            return;
                                                        }
                                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), text2 + "\\" + dl.File);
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
                                                if (num >= 3)
                                                {
                                                    break;
                                                }
                                                num++;
                                            }
                                            if (downloaded)
                                            {
                                                num3++;
                                            }
                                            else
                                            {
                                                Updater.set_status("-> Failed to download update file!", true);
                                            }
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Generating download summary...", true);
                                        Updater.set_status("-> OK: " + num3.ToString() + " Failed: " + (list2.Count - num3).ToString(), true);
                                        if (list2.Count == num3)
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
                                        string[] directories = Directory.GetDirectories(text2);
                                        string[] array2 = directories;
                                        for (int i = 0; i < array2.Length; i++)
                                        {
                                            string text4 = array2[i];
                                            string[] files3 = Directory.GetFiles(text4);
                                            string[] array3 = files3;
                                            for (int j = 0; j < array3.Length; j++)
                                            {
                                                string text5 = array3[j];
                                                try
                                                {
                                                    FileInfo fileInfo = new FileInfo(text5);
                                                    string fileName = Path.GetFileName(text5);
                                                    string name = new DirectoryInfo(text4).Name;
                                                    if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                    {
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status("¤ " + Path.GetFileName(text5) + " -> " + new DirectoryInfo(text4).Name, true);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    Updater.set_status("-> " + Path.GetFileName(text5) + " skipped!", true);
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
                update_end:
                    Updater.clear_folder(text2);
                    Updater.clear_root_folder(text2);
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
            return false;
        }

        private static bool update_server(UpdateType ut, ref Thread et)
        {
            try
            {
                if (ut == UpdateType.Online)
                {
                    string text = Environment.GetEnvironmentVariable("TEMP");
                    if (text == string.Empty)
                    {
                        text = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                    string text2 = "tmp" + Updater._rnd.Next(10000, 99999);
                    text2 = text + "\\" + text2;
                    Updater.set_status("¤ Starting software update...", true);
                    Updater.set_status("¤ Update type is ONLINE...", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Generating file list for update...", true);
                    Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                    List<string> list = new List<string>();
                    try
                    {
                        Updater.set_status(string.Empty, true);
                        Updater.set_status("¤ Scanning Common...", true);
                        string path = GlobalSettings.UPDATE_PATH + "\\Common";
                        string[] files = Directory.GetFiles(path);
                        string[] array = files;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i];
                            if (!Path.GetFileName(text3).StartsWith("KVMConfig") && !Path.GetFileName(text3).StartsWith("KVMControl"))
                            {
                                list.Add("Common\\" + Path.GetFileName(text3));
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
                        string path2 = GlobalSettings.UPDATE_PATH + "\\KVMServer";
                        string[] files2 = Directory.GetFiles(path2);
                        string[] array = files2;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string text3 = array[i];
                            if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                            {
                                list.Add("KVMServer\\" + Path.GetFileName(text3));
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
                    int num = 0;
                    bool dl_error = false;
                    bool failed = false;
                    bool connected = false;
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
                        if (num >= 3)
                        {
                            break;
                        }
                        num++;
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
                        num = 0;
                        try
                        {
                            if (!Directory.Exists(text2))
                            {
                                Directory.CreateDirectory(text2);
                                Directory.CreateDirectory(text2 + "\\Common");
                                Directory.CreateDirectory(text2 + "\\KVMServer");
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
                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), text2 + "\\list.plist");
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
                                if (num >= 3)
                                {
                                    break;
                                }
                                num++;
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
                                num = 0;
                                List<string> list3 = new List<string>();
                                bool list_read = true;
                                try
                                {
                                    using (FileStream fileStream = new FileStream(text2 + "\\list.plist", FileMode.Open, FileAccess.Read))
                                    {
                                        using (StreamReader streamReader = new StreamReader(fileStream))
                                        {
                                            while (streamReader.Peek() != -1)
                                            {
                                                list3.Add(streamReader.ReadLine());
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
                                else if (list3.Count == 0)
                                {
                                    Updater.set_status("-> File list is empty!", true);
                                    failed = true;
                                }
                                else
                                {
                                    int num2 = 0;
                                    List<RepoUpdateFile> list2 = new List<RepoUpdateFile>();
                                    foreach (string current in list3)
                                    {
                                        if (current != null)
                                        {
                                            RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                            if (!repoUpdateFile.Valid)
                                            {
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                            }
                                            else if (list.Contains(repoUpdateFile.File))
                                            {
                                                if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                                {
                                                    list2.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                                }
                                                num2++;
                                            }
                                            else
                                            {
                                                string[] array = repoUpdateFile.File.Split(new char[]
                                                {
                                                    '\\'
                                                });
                                                if (array.Length == 2)
                                                {
                                                    string text3 = array[0].ToLower();
                                                    if (text3.Equals("common"))
                                                    {
                                                        if (!repoUpdateFile.File.Contains("KVMConfig") && !repoUpdateFile.File.Contains("KVMControl"))
                                                        {
                                                            list2.Add(repoUpdateFile);
                                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                            num2++;
                                                        }
                                                    }
                                                    else if (text3.Equals("kvmserver"))
                                                    {
                                                        list2.Add(repoUpdateFile);
                                                        Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                        num2++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    Updater.set_status("-> Done!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating update summary...", true);
                                    Updater.set_status("-> Source files: " + num2.ToString(), true);
                                    Updater.set_status("-> Files to update: " + list2.Count.ToString(), true);
                                    if (list2.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                    {
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Stopping KVM software...", true);
                                        Utils.kill_process("KVMServer");
                                        Updater.set_status("-> Done!", true);
                                        Updater.set_status(string.Empty, true);
                                        Thread.Sleep(2000);
                                        Updater.set_status("¤ Downloading update files...", true);
                                        int num3 = 0;
                                        foreach (RepoUpdateFile dl in list2)
                                        {
                                            Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                            bool downloaded = false;
                                            num = 0;
                                            while (true)
                                            {
                                                dl_error = false;
                                                et = new Thread(delegate()
                                                {
                                                    try
                                                    {
                                                        WebClient webClient = new WebClient();
                                                        if (!Updater.is_inside_folder(text2, text2 + "\\" + dl.File))
                                                        {
                                                            dl_error = true;
                                                            return;
                                                        }
                                                        webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), text2 + "\\" + dl.File);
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
                                                if (num >= 3)
                                                {
                                                    break;
                                                }
                                                num++;
                                            }
                                            if (downloaded)
                                            {
                                                num3++;
                                            }
                                            else
                                            {
                                                Updater.set_status("-> Failed to download update file!", true);
                                            }
                                        }
                                        Updater.set_status(string.Empty, true);
                                        Updater.set_status("¤ Generating download summary...", true);
                                        Updater.set_status("-> OK: " + num3.ToString() + " Failed: " + (list2.Count - num3).ToString(), true);
                                        if (list2.Count == num3)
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
                                        string[] directories = Directory.GetDirectories(text2);
                                        string[] array2 = directories;
                                        for (int i = 0; i < array2.Length; i++)
                                        {
                                            string text4 = array2[i];
                                            string[] files3 = Directory.GetFiles(text4);
                                            string[] array3 = files3;
                                            for (int j = 0; j < array3.Length; j++)
                                            {
                                                string text5 = array3[j];
                                                try
                                                {
                                                    FileInfo fileInfo = new FileInfo(text5);
                                                    string fileName = Path.GetFileName(text5);
                                                    string name = new DirectoryInfo(text4).Name;
                                                    if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                    {
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status("¤ " + Path.GetFileName(text5) + " -> " + new DirectoryInfo(text4).Name, true);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    Updater.set_status("-> " + Path.GetFileName(text5) + " skipped!", true);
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
                update_end:
                    Updater.clear_folder(text2);
                    Updater.clear_root_folder(text2);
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
            return false;
        }

        public static bool update_sw_updater(UpdateType ut, ref Thread et)
        {
            try
            {
                Updater.set_status("¤ Starting software update...", true);
                Updater.set_status("¤ Update type is ONLINE...", true);
                Updater.set_status(string.Empty, true);
                Updater.set_status("¤ Generating file list for update...", true);
                Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                string text = Environment.GetEnvironmentVariable("TEMP");
                if (text == string.Empty)
                {
                    text = Path.GetDirectoryName(Application.ExecutablePath);
                }
                string text2 = "tmp" + Updater._rnd.Next(10000, 99999);
                text2 = text + "\\" + text2;
                List<string> list = new List<string>();
                try
                {
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("¤ Scanning SWUpdater...", true);
                    string path = GlobalSettings.UPDATE_PATH + "\\Tools";
                    string[] files = Directory.GetFiles(path);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string text3 = files[i];
                        if (!text3.EndsWith(".txt") && !Path.GetExtension(text3).StartsWith(".c") && !text3.EndsWith(".log") && !text3.EndsWith(".cfg"))
                        {
                            list.Add("Tools\\" + Path.GetFileName(text3));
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
                int num = 0;
                bool dl_error = false;
                bool failed = false;
                bool connected = false;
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
                    if (num >= 3)
                    {
                        break;
                    }
                    num++;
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
                    num = 0;
                    try
                    {
                        if (!Directory.Exists(text2))
                        {
                            Directory.CreateDirectory(text2);
                            Directory.CreateDirectory(text2 + "\\Tools");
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
                                    webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), text2 + "\\list.plist");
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
                            if (num >= 3)
                            {
                                break;
                            }
                            num++;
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
                            num = 0;
                            List<string> list3 = new List<string>();
                            bool list_read = true;
                            try
                            {
                                using (FileStream fileStream = new FileStream(text2 + "\\list.plist", FileMode.Open, FileAccess.Read))
                                {
                                    using (StreamReader streamReader = new StreamReader(fileStream))
                                    {
                                        while (streamReader.Peek() != -1)
                                        {
                                            list3.Add(streamReader.ReadLine());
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
                            else if (list3.Count == 0)
                            {
                                Updater.set_status("-> File list is empty!", true);
                                failed = true;
                            }
                            else
                            {
                                int num2 = 0;
                                List<RepoUpdateFile> list2 = new List<RepoUpdateFile>();
                                foreach (string current in list3)
                                {
                                    if (current != null)
                                    {
                                        RepoUpdateFile repoUpdateFile = new RepoUpdateFile(current);
                                        if (!repoUpdateFile.Valid)
                                        {
                                            Updater.set_status("-> [" + repoUpdateFile.File + "] File has invalid data and will be skipped!", true);
                                        }
                                        else if (list.Contains(repoUpdateFile.File))
                                        {
                                            if (!Utils.compare_file(GlobalSettings.UPDATE_PATH + "\\" + repoUpdateFile.File, repoUpdateFile))
                                            {
                                                list2.Add(repoUpdateFile);
                                                Updater.set_status("-> [" + repoUpdateFile.File + "] File has different MD5 checksum! Updating...", true);
                                            }
                                            num2++;
                                        }
                                        else
                                        {
                                            string[] array = repoUpdateFile.File.Split(new char[]
                                            {
                                                '\\'
                                            });
                                            if (array.Length == 2)
                                            {
                                                string text3 = array[0].ToLower();
                                                if (text3.Equals("tools"))
                                                {
                                                    list2.Add(repoUpdateFile);
                                                    Updater.set_status("-> [" + repoUpdateFile.File + "] File not found! Updating...", true);
                                                    num2++;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (list2.Count > 0)
                                {
                                    list2.Add(new RepoUpdateFile("Tools\\SWShell.exe")
                                    {
                                        Shell = true,
                                        File = "Tools\\SWShell.exe"
                                    });
                                    num2++;
                                }
                                Updater.set_status("-> Done!", true);
                                Updater.set_status(string.Empty, true);
                                Updater.set_status("¤ Generating update summary...", true);
                                Updater.set_status("-> Source files: " + num2.ToString(), true);
                                Updater.set_status("-> Files to update: " + list2.Count.ToString(), true);
                                if (list2.Count != 0 && !GlobalSettings.DO_NOT_DOWNLOAD)
                                {
                                    Thread.Sleep(2000);
                                    Updater.set_status("¤ Downloading update files...", true);
                                    int num3 = 0;
                                    foreach (RepoUpdateFile dl in list2)
                                    {
                                        Updater.set_status("¤ Downloading [" + dl.File + "]...", true);
                                        bool downloaded = false;
                                        num = 0;
                                        while (true)
                                        {
                                            dl_error = false;
                                            et = new Thread(delegate()
                                            {
                                                try
                                                {
                                                    WebClient webClient = new WebClient();
                                                    if (!Updater.is_inside_folder(text2, text2 + "\\" + dl.File))
                                                    {
                                                        dl_error = true;
                                                        return;
                                                    }
                                                    webClient.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?" + dl.File.Replace("\\", "/")), text2 + "\\" + dl.File);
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
                                            if (num >= 3)
                                            {
                                                break;
                                            }
                                            num++;
                                        }
                                        if (downloaded)
                                        {
                                            num3++;
                                        }
                                        else
                                        {
                                            Updater.set_status("-> Failed to download update file!", true);
                                        }
                                    }
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("¤ Generating download summary...", true);
                                    Updater.set_status("-> OK: " + num3.ToString() + " Failed: " + (list2.Count - num3).ToString(), true);
                                    if (list2.Count == num3)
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
                                    string[] directories = Directory.GetDirectories(text2);
                                    string[] array2 = directories;
                                    for (int i = 0; i < array2.Length; i++)
                                    {
                                        string text4 = array2[i];
                                        string[] files3 = Directory.GetFiles(text4);
                                        string[] array3 = files3;
                                        for (int j = 0; j < array3.Length; j++)
                                        {
                                            string text5 = array3[j];
                                            try
                                            {
                                                FileInfo fileInfo = new FileInfo(text5);
                                                string fileName = Path.GetFileName(text5);
                                                string name = new DirectoryInfo(text4).Name;
                                                if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name))
                                                {
                                                    if (!text5.Contains("SWShell.exe"))
                                                    {
                                                        int i2 = Updater._rnd.Next(1000, 100000);
                                                        string text6 = i2.ToString() + ".tmp";
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + text6, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + text6, FileAttributes.Normal);
                                                        Updater.set_status(string.Concat(new string[]
                                                        {
                                                            "¤ ",
                                                            Path.GetFileName(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + text6),
                                                            " -> ",
                                                            new DirectoryInfo(text4).Name
                                                        }), true);
                                                    }
                                                    else
                                                    {
                                                        fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                        File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                        Updater.set_status(string.Concat(new string[]
                                                        {
                                                            "¤ ",
                                                            Path.GetFileName(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName),
                                                            " -> ",
                                                            new DirectoryInfo(text4).Name
                                                        }), true);
                                                    }
                                                }
                                                else if (name.ToLower() == "tools")
                                                {
                                                    Directory.CreateDirectory(GlobalSettings.UPDATE_PATH + "\\Tools");
                                                    fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, true);
                                                    File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name + "\\" + fileName, FileAttributes.Normal);
                                                    Updater.set_status("¤ " + Path.GetFileName(text5) + " -> " + new DirectoryInfo(text4).Name, true);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                Updater.set_status("-> " + Path.GetFileName(text5) + " skipped!", true);
                                            }
                                        }
                                    }
                                    Updater.clear_folder(text2);
                                    Updater.clear_root_folder(text2);
                                    Updater.set_status("-> Temp directory removed!", true);
                                    Updater.set_status(string.Empty, true);
                                    Updater.set_status("-- Update complete! --", true);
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
            update_end:
                if (failed)
                {
                    Updater.clear_folder(text2);
                    Updater.clear_root_folder(text2);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("-- Update failed! --", true);
                    return false;
                }
                Updater.clear_folder(text2);
                Updater.clear_root_folder(text2);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool update_sw_from_package()
        {
            string text = string.Empty;
            try
            {
                Updater.set_status("¤ Starting software update...", true);
                Updater.set_status("¤ Update type is FILE...", true);
                UpdateFile[] update_files = Utils.get_update_files();
                if (update_files == null)
                {
                    Updater.set_status("-- No valid update files! --", true);
                }
                else
                {
                    UpdateFile[] array = update_files;
                    for (int i = 0; i < array.Length; i++)
                    {
                        UpdateFile updateFile = array[i];
                        if (updateFile != null)
                        {
                            Updater.set_status(string.Empty, true);
                            Updater.set_status("¤ Selecting update package [" + updateFile.File + "]", true);
                            if (!updateFile.File.EndsWith(".ZIP") && !updateFile.File.EndsWith(".zip"))
                            {
                                Updater.set_status("-- Only .zip update packages are supported! --", true);
                                break;
                            }
                            Updater.set_status("¤ Unpacking update package...", true);
                            string text2 = Environment.GetEnvironmentVariable("TEMP");
                            if (text2 == string.Empty)
                            {
                                text2 = Path.GetDirectoryName(Application.ExecutablePath);
                            }
                            string text3 = "tmp" + Updater._rnd.Next(10000, 99999);
                            text3 = text2 + "\\" + text3;
                            text = text3;
                            ZipFile zipFile = null;
                            bool unpacked = true;
                            try
                            {
                                Updater.set_status("¤ Creating temp directory...", true);
                                if (!Directory.Exists(text3))
                                {
                                    Directory.CreateDirectory(text3);
                                }
                                if (!Directory.Exists(text3 + "\\Common"))
                                {
                                    Directory.CreateDirectory(text3 + "\\Common");
                                }
                                if (!Directory.Exists(text3 + "\\KVMConfig"))
                                {
                                    Directory.CreateDirectory(text3 + "\\KVMConfig");
                                }
                                if (!Directory.Exists(text3 + "\\KVMControl"))
                                {
                                    Directory.CreateDirectory(text3 + "\\KVMControl");
                                }
                                if (!Directory.Exists(text3 + "\\KVMServer"))
                                {
                                    Directory.CreateDirectory(text3 + "\\KVMServer");
                                }
                                if (!Directory.Exists(text3 + "\\Tools"))
                                {
                                    Directory.CreateDirectory(text3 + "\\Tools");
                                }
                                zipFile = new ZipFile(updateFile.Path);
                                if (zipFile != null)
                                {
                                    foreach (ZipEntry current in zipFile)
                                    {
                                        try
                                        {
                                            if (current.IsDirectory)
                                            {
                                                string text4 = current.Name;
                                                if (!Updater.is_inside_folder(text3, text3 + "\\" + text4))
                                                {
                                                    Updater.set_status("-> " + text4.Replace("/", "\\") + " skipped!", true);
                                                    continue;
                                                }
                                                Directory.CreateDirectory(text3 + "\\" + text4);
                                                Updater.set_status("-> " + text4.Replace("/", "\\"), true);
                                            }
                                            else if (current.IsFile)
                                            {
                                                string name = current.Name;
                                                string path = Path.Combine(text3, name);
                                                if (!Updater.is_inside_folder(text3, path))
                                                {
                                                    Updater.set_status("-> " + name.Replace("/", "\\") + " skipped!", true);
                                                    continue;
                                                }
                                                Directory.CreateDirectory(Path.GetDirectoryName(path));
                                                byte[] array2 = new byte[4096];
                                                using (Stream inputStream = zipFile.GetInputStream(current))
                                                {
                                                    using (Stream stream = File.Create(path))
                                                    {
                                                        StreamUtils.Copy(inputStream, stream, array2);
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
                                    zipFile.IsStreamOwner = true;
                                    zipFile.Close();
                                }
                            }
                            if (!unpacked)
                            {
                                break;
                            }
                            Updater.set_status(string.Empty, true);
                            Updater.set_status("¤ Stopping KVM software...", true);
                            Utils.kill_process("KVMServer");
                            Utils.kill_process("KVMControl");
                            Utils.kill_process("KVMConfig");
                            Updater.set_status("-> Done!", true);
                            Updater.set_status(string.Empty, true);
                            Thread.Sleep(2000);
                            Updater.set_status("¤ Updating files...", true);
                            Updater.set_status("-> Root: " + GlobalSettings.UPDATE_PATH, true);
                            string[] directories = Directory.GetDirectories(text3);
                            string[] array3 = directories;
                            for (int j = 0; j < array3.Length; j++)
                            {
                                string text5 = array3[j];
                                string[] files = Directory.GetFiles(text5);
                                string[] array4 = files;
                                for (int k = 0; k < array4.Length; k++)
                                {
                                    string text6 = array4[k];
                                    try
                                    {
                                        FileInfo fileInfo = new FileInfo(text6);
                                        string fileName = Path.GetFileName(text6);
                                        string name2 = new DirectoryInfo(text5).Name;
                                        if (Directory.Exists(GlobalSettings.UPDATE_PATH + "\\" + name2))
                                        {
                                            if (!fileName.Contains("SWUpdater.exe"))
                                            {
                                                fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, true);
                                            }
                                            else
                                            {
                                                string location = Assembly.GetExecutingAssembly().Location;
                                                if (!(location != GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName))
                                                {
                                                    string text7 = GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName + ".tmp";
                                                    if (File.Exists(text7))
                                                    {
                                                        File.Delete(text7);
                                                    }
                                                    File.Move(location, text7);
                                                    fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, true);
                                                    File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, FileAttributes.Normal);
                                                    Updater.set_status("¤ " + Path.GetFileName(text6) + " -> " + new DirectoryInfo(text5).Name, true);
                                                    continue;
                                                }
                                                fileInfo.CopyTo(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, true);
                                            }
                                            File.SetAttributes(GlobalSettings.UPDATE_PATH + "\\" + name2 + "\\" + fileName, FileAttributes.Normal);
                                            Updater.set_status("¤ " + Path.GetFileName(text6) + " -> " + new DirectoryInfo(text5).Name, true);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Updater.set_status("-> " + Path.GetFileName(text6) + " skipped!", true);
                                    }
                                }
                            }
                            Updater.clear_folder(text3);
                            Updater.clear_root_folder(text3);
                            Updater.set_status("-- Temp directory removed! --", true);
                            Updater.set_status(string.Empty, true);
                            Updater.set_status("-- Update complete! --", true);
                            return true;
                        }
                    }
                }
                if (text != string.Empty)
                {
                    Updater.clear_folder(text);
                    Updater.clear_root_folder(text);
                    Updater.set_status("-> Temp directory removed!", true);
                    Updater.set_status(string.Empty, true);
                    Updater.set_status("-- Update failed! --", true);
                }
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
