/*
 * Runs a two-phase installer download for one of two product variants on a background thread and
 * reports each step through set_status. download_software starts the config worker or the suite
 * worker. Each worker scans the local download folder into a list of relative paths, checks that
 * the server answers, and fetches a product list. It downloads the listed files that are missing
 * or whose checksum differs, then does the same for the base-list files it accepts under Support.
 * Each network call runs on its own short-lived STA thread while the worker pumps DoEvents, and
 * the result comes back through a shared dl_error flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SWCenter_v3
{
    /// <summary>
    /// Holds no fields. Each worker keeps its scan results, counters and flags in locals, and reads
    /// its folder and server addresses from GlobalSettings at the point where it uses them.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// Starts the worker that matches st and stores the new thread in et, so the caller
        /// receives a handle to it. Any other SoftwareType starts nothing and leaves et as it was.
        /// The call returns as soon as the thread has started. The outcome is reported only through
        /// status messages and a call to inform_on_proc_end at the end of the worker.
        /// </summary>
        public static void download_software(SoftwareType st, ref System.Threading.Thread et)
        {
            if (st == SoftwareType.KVMConfig)
                download_config(ref et);
            else if (st == SoftwareType.KVMSuite)
                download_suite(ref et);
        }

        static void download_config(ref System.Threading.Thread et)
        {
            et = new System.Threading.Thread(downloader_thread_config);
            // A background thread does not keep the process alive, so closing the application ends
            // a download that is still running instead of waiting for it.
            et.IsBackground = true;
            et.Start();
        }
        static void download_suite(ref System.Threading.Thread et)
        {
            // Same setup as download_config, with the suite worker as the thread body.
            et = new System.Threading.Thread(downloader_thread_suite);
            et.IsBackground = true;
            et.Start();
        }

        /// <summary>
        /// Writes msg to the main frame's status and, when extend_to_pg is true, to the download
        /// frame as well. Both workers pass true on every call, so the download frame receives the
        /// whole log, including the empty strings used as blank separator lines.
        /// </summary>
        public static void set_status(string msg, bool extend_to_pg)
        {
            GlobalSettings.MAINFRAME.set_status(msg);
            if (extend_to_pg == true)
                GlobalSettings.MAINFRAME._download_frame_0.set_status(msg);
        }

        /// <summary>
        /// Config worker, run on the thread from download_config. Phase one handles paths relative
        /// to dl_path, using list_config.plist and the config/ URL prefix. Phase two handles paths
        /// relative to dl_path\Support, using list.plist and no prefix. Every failure reaches
        /// downloader_end_error by goto, and nothing is rethrown to the thread that started it.
        /// </summary>
        static void downloader_thread_config()
        {
            //Start
            string dl_path = GlobalSettings.DOWNLOAD_PATH;
            // An exception thrown by set_status, RepoUpdateFile or Utils.compare_file outside one
            // of the inner try blocks lands in the catch at the end of this block and takes the
            // error path like any other failure.
            try
            {
                set_status("¤ Starting software download...", true);
                set_status(string.Empty, true);
                set_status("¤ Generating file list for download...", true);
                set_status("-> Root: " + dl_path, true);

                // Relative paths of the files found by the scan, such as setup.exe for a file in
                // dl_path or Support\Tools\t.exe for one in a subfolder. It is filled only during
                // the scan, so files downloaded later in the run never appear in it. Every later
                // test on it therefore means the file was present before this run started.
                List<string> source_list = new List<string>();
                // Creating the root here lets a first run go on with an empty scan, instead of
                // failing when GetFiles is called on a folder that does not exist.
                if (!System.IO.Directory.Exists(dl_path))
                    try
                    {
                        set_status("¤ Creating target directory...", true);
                        System.IO.Directory.CreateDirectory(dl_path);
                        set_status("-> Directory created!", true);
                    }
                    catch (Exception e)
                    {
                        set_status("-> Could not create target directory/not accessible!", true);
                        goto downloader_end_error;
                    }

                try
                {
                    // With Support present, the scan covers dl_path, Support itself and its
                    // Common, KVMConfig and Tools subfolders. VCPDriver and its subfolders are not
                    // scanned. Phase-one entries under them therefore never match source_list and
                    // are queued on every run, whatever their local state.
                    if (System.IO.Directory.Exists(dl_path + "\\Support"))
                    {
                        set_status("-> Support directory found!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Searching for installer base files...", true);
                        // Root files are stored by bare name, the form that phase-one list entries
                        // take for files that sit directly in dl_path.
                        string[] sources = System.IO.Directory.GetFiles(dl_path);
                        foreach (string source in sources)
                        {
                            source_list.Add(System.IO.Path.GetFileName(source));
                            // The size is read only for the log. If a file disappears between
                            // GetFiles and this line, FileInfo.Length throws, and the catch below
                            // sends the whole job to the error path.
                            set_status("-> " + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                        }

                        set_status(string.Empty, true);
                        set_status("¤ Searching for KVM Suite files...", true);
                        // GetFiles is not recursive, so this pass adds only files directly in
                        // Support. Each named subfolder gets its own pass below.
                        sources = System.IO.Directory.GetFiles(dl_path + "\\Support");
                        foreach (string source in sources)
                        {
                            source_list.Add("Support\\" + System.IO.Path.GetFileName(source));
                            set_status("-> Support\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                        }
                        // Each subfolder is scanned only if it exists, because GetFiles on a
                        // missing folder throws and would abort the whole scan through the catch
                        // below.
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\Common"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\Common");
                            foreach (string source in sources)
                            {
                                // The tests are case-sensitive: this skips names ending in ".txt"
                                // and names whose extension starts with ".c" (".c*"). Skipped
                                // files are absent from source_list and so are treated as missing
                                // if the server lists them.
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\Common\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\Common\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\KVMConfig"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\KVMConfig");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\KVMConfig\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\KVMConfig\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\Tools"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\Tools");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\Tools\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\Tools\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without Support, only dl_path itself is scanned. Every entry under
                        // Support, in either list, is then treated as absent locally.
                        set_status("-> No Support directory found!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Searching for installer base files...", true);
                        string[] sources = System.IO.Directory.GetFiles(dl_path);
                        foreach (string source in sources)
                        {
                            source_list.Add(System.IO.Path.GetFileName(source));
                            set_status("-> " + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A scan failure goes straight to the error path without a message of its own,
                    // so only the closing error banner marks it.
                    goto downloader_end_error;
                }
                set_status("-> File scan complete.", true);

                set_status(string.Empty, true);
                set_status("¤ Connecting to update server...", true);
                // try_count and dl_error are shared by every retry loop that follows, except that
                // the base list has its own counter, list_try_count. try_count is reset only at
                // the points where it is explicitly set to 0. dl_error is written
                // from the worker threads and read here after each thread has finished.
                int try_count = 0;
                bool dl_error = false;
                // Probes DOWNLOAD_URL with a plain request whose body is discarded, because only
                // success or failure counts. With try_count starting at 0, the probe runs at most
                // four times: three failures raise it to 1, 2 and 3, and a fourth failure ends the
                // job.
                while (true)
                {
                    // The lambda captures dl_error as a variable rather than a copy of its value.
                    // What it writes is therefore what the worker reads once the thread has ended.
                    System.Threading.Thread tt1 = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            System.Net.WebClient client = new System.Net.WebClient();
                            Byte[] data = client.DownloadData(new Uri(GlobalSettings.DOWNLOAD_URL));
                            // DownloadData either returns an array or throws, so in practice the
                            // catch branches are what set the failure flag.
                            if (data == null)
                                dl_error = true;
                            else
                                dl_error = false;
                        }
                        catch (System.Net.WebException e)
                        {
                            dl_error = true;
                        }
                        catch (Exception e)
                        {
                            dl_error = true;
                        }
                    });
                    // SetApartmentState has to be called before Start. Every network thread in
                    // this class follows the same order of apartment state, background flag, then
                    // Start.
                    tt1.SetApartmentState(System.Threading.ApartmentState.STA);
                    tt1.IsBackground = true;
                    tt1.Start();
                    // The worker stays in this loop until tt1 ends, so only one request is in
                    // flight at a time and dl_error is read only after it has been written.
                    // DoEvents pumps messages queued for the worker thread itself, not for the UI
                    // thread.
                    while (tt1.IsAlive)
                        System.Windows.Forms.Application.DoEvents();

                    if (dl_error == false)
                        break;
                    else
                    {
                        if (try_count < 3)
                            try_count += 1;
                        else
                        {
                            set_status("-> Failed to connect to update server!", true);
                            goto downloader_end_error;
                        }
                    }
                }
                set_status("-> Connected to update server!", true);

                set_status(string.Empty, true);
                // Clears the count used by the probe. The folder creation below has no retry, so
                // the next user of try_count is the list_config.plist fetch.
                try_count = 0;
                try
                {
                    // Creates, one by one, every folder that either phase can write into,
                    // VCPDriver and its amd64, i386 and Static subfolders included. DownloadFile
                    // writes through a file it creates, so a missing target folder would make
                    // every download into it fail.
                    if (!System.IO.Directory.Exists(dl_path + "\\Support"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\Common"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\Common");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\KVMConfig"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\KVMConfig");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\Tools"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\Tools");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\amd64"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\amd64");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\i386"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\i386");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\Static"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\Static");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\Static\\amd64"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\Static\\amd64");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\Static\\i386"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\Static\\i386");
                }
                catch (Exception e)
                {
                    set_status("-> Could not create support directory/not accessible!", true);
                    goto downloader_end_error;
                }

                // This outer loop exits only through the break at the end of phase one, after the
                // base list has been fetched. If that last fetch fails, control returns to the top
                // and phase one repeats in full: list_config.plist is fetched again and files are
                // recompared. Only list_try_count grows across those repeats.
                set_status("¤ Downloading file list...", true);
                // Declared outside the loop because phase two reuses them after the break. Each
                // pass of the loop assigns them before reading them.
                List<string> update_files;
                List<RepoUpdateFile> files_to_download;
                int files_done, succesful_downloads;
                int list_try_count = 0;
                while (true)
                {
                    System.Threading.Thread tt1 = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            System.Net.WebClient client = new System.Net.WebClient();
                            // The product list is saved as dl_path\list.plist. The base list later
                            // overwrites this same file, and clear_folder deletes it when the job
                            // ends.
                            client.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list_config.plist"), dl_path + "\\list.plist");
                            while (client.IsBusy)
                                System.Windows.Forms.Application.DoEvents();
                            // After DownloadFile returns, a non-null ResponseHeaders counts as
                            // success. Any exception from the request or the file write counts as
                            // failure.
                            if (client.ResponseHeaders == null)
                                dl_error = true;
                            else
                                dl_error = false;
                        }
                        catch (System.Net.WebException e)
                        {
                            dl_error = true;
                        }
                        catch (Exception e)
                        {
                            dl_error = true;
                        }
                    });
                    tt1.SetApartmentState(System.Threading.ApartmentState.STA);
                    tt1.IsBackground = true;
                    tt1.Start();
                    while (tt1.IsAlive)
                        System.Windows.Forms.Application.DoEvents();

                    if (dl_error == true)
                    {
                        if (try_count < 3)
                        {
                            try_count += 1;
                            continue;
                        }
                        else
                        {
                            set_status("-> Failed to download file list!", true);
                            goto downloader_end_error;
                        }
                    }
                    else
                    {
                        set_status("-> Download completed.", true);

                        set_status("¤ Reading file list...", true);
                        // The budget is reset once the list is in hand, and again for each file
                        // that phase one downloads.
                        try_count = 0;
                        // Rebuilt on each pass, so a phase-one repeat reads the product list it
                        // has just fetched instead of adding to the old lines.
                        update_files = new List<string>();
                        try
                        {
                            // Reads one entry per line. Peek returns -1 at end of stream, so an
                            // empty file yields no entries and a final newline adds no extra one.
                            // A blank line in the middle reaches RepoUpdateFile as an empty
                            // string.
                            using (System.IO.FileStream fs = new System.IO.FileStream(dl_path + "\\list.plist", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                                {
                                    while (sr.Peek() != -1)
                                    {
                                        update_files.Add(sr.ReadLine());
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            set_status("-> Failed to download file list!", true);
                            goto downloader_end_error;
                        }
                        // An empty list, including a zero-byte download, is treated as an error
                        // rather than as nothing to update.
                        if (update_files.Count == 0)
                        {
                            set_status("-> File list is empty!", true);
                            goto downloader_end_error;
                        }
                        files_done = 0;
                        files_to_download = new List<RepoUpdateFile>();
                        // Phase-one rule: a valid entry is queued when the scan did not find it,
                        // or when compare_file returns false for the local copy under dl_path.
                        // files_done counts every valid entry, queued or not. For entries
                        // setup.exe (present and matching), Support\Tools\t.exe (not scanned) and
                        // one with Valid false, the summary shows two source files and one file to
                        // download.
                        foreach (string single_line in update_files)
                        {
                            if (single_line != null)
                            {
                                RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                                if (ruf.Valid == false)
                                    set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                                else
                                {
                                    if (source_list.Contains(ruf.File))
                                    {
                                        if (!Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\" + ruf.File, ruf))
                                        {
                                            files_to_download.Add(ruf);
                                            set_status("-> [" + ruf.File + "] File has different MD5 checksum! Updating...", true);
                                        }
                                    }
                                    else
                                        files_to_download.Add(ruf);

                                    files_done += 1;
                                }
                            }
                        }
                        set_status("-> Done!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Generating download summary...", true);
                        set_status("-> Source files: " + files_done.ToString(), true);
                        set_status("-> Files to download: " + files_to_download.Count.ToString(), true);
                        // Holds the worker for one second between the summary lines and the first
                        // download.
                        System.Threading.Thread.Sleep(1000);

                        set_status(string.Empty, true);
                        // With nothing queued, the loop below does no work and the summary reads
                        // OK: 0 Failed: 0, which counts as full success.
                        if (files_to_download.Count != 0)
                            set_status("¤ Downloading files...", true);
                        succesful_downloads = 0;
                        // Each queued file runs its own retry loop on new threads. A file that
                        // fails every attempt is left uncounted and the loop moves on, so all
                        // queued files are tried before the job decides whether the phase
                        // succeeded.
                        foreach (RepoUpdateFile updateFile in files_to_download)
                        {
                            set_status("¤ Downloading [" + updateFile.File + "]...", true);
                            try_count = 0;
                            // Per-file retry loop, with its own budget. dl_error is cleared
                            // before each attempt so a stale flag from an earlier file or attempt
                            // does not decide this one.
                            while (true)
                            {
                                dl_error = false;
                                System.Threading.Thread tt2 = new System.Threading.Thread(() =>
                                {
                                    try
                                    {
                                        // The containment test sits inside the attempt. An entry
                                        // that resolves outside dl_path therefore fails all four
                                        // attempts without a request being sent, and is counted as
                                        // failed.
                                        if (!is_inside_folder(dl_path, updateFile.File))
                                        {
                                            dl_error = true;
                                            return;
                                        }
                                        System.Net.WebClient client = new System.Net.WebClient();
                                        // Backslashes become forward slashes in the query.
                                        // Support\Tools\t.exe is requested as
                                        // DOWNLOAD_URL?config/Support/Tools/t.exe and written to
                                        // dl_path\Support\Tools\t.exe, replacing any local copy.
                                        client.DownloadFile(new Uri(GlobalSettings.DOWNLOAD_URL + "?config/" + updateFile.File.Replace("\\", "/")), dl_path + "\\" + updateFile.File);
                                        while (client.IsBusy)
                                            System.Windows.Forms.Application.DoEvents();
                                        if (client.ResponseHeaders == null)
                                            dl_error = true;
                                        else
                                            dl_error = false;
                                    }
                                    catch (System.Net.WebException e)
                                    {
                                        dl_error = true;
                                    }
                                    catch (Exception e)
                                    {
                                        dl_error = true;
                                    }
                                });
                                tt2.SetApartmentState(System.Threading.ApartmentState.STA);
                                tt2.IsBackground = true;
                                tt2.Start();
                                while (tt2.IsAlive)
                                    System.Windows.Forms.Application.DoEvents();

                                if (dl_error == false)
                                    break;
                                else
                                {
                                    // try_count is reset per file, so each file gets 4 attempts.
                                    if (try_count < 3)
                                        try_count += 1;
                                    else
                                    {
                                        set_status("-> Failed to download file!", true);
                                        // Skips the increment below, so a failed file shows only
                                        // in the difference computed in the summary.
                                        goto next_download1;
                                    }
                                }
                            }
                            succesful_downloads += 1;
                        // C# requires a label to mark a statement. 0.ToString() gives
                        // next_download1 one at the end of the loop body.
                        next_download1:
                            0.ToString();
                        }
                        set_status("¤ Generating download summary...", true);
                        // Failed is derived from the two counts. With 5 queued and 4 succeeded,
                        // the line reads OK: 4 Failed: 1, the counts differ, and the job ends
                        // before any checksum is rechecked.
                        set_status("-> OK: " + (succesful_downloads).ToString() + " Failed: " + (files_to_download.Count - succesful_downloads).ToString(), true);
                        if (files_to_download.Count == succesful_downloads)
                            set_status("-> All files downloaded succesfully!", true);
                        else
                        {
                            set_status("-> Failed to download installer files!", true);
                            goto downloader_end_error;
                        }

                        set_status(string.Empty, true);
                        set_status("¤ Checking CRC...", true);
                        // Parses the same lines again and rechecks only entries that had a local
                        // copy at scan time, whether they were refreshed this run or left alone.
                        // Entries that were absent at scan time are not compared. The first
                        // mismatch ends the job.
                        foreach (string single_line in update_files)
                        {
                            if (single_line != null)
                            {
                                RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                                if (ruf.Valid == false)
                                    set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                                else
                                {
                                    if ((source_list.Contains(ruf.File)) && !(Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\" + ruf.File, ruf)))
                                    {
                                        set_status("-> [" + ruf.File + "] File has different MD5 checksum!", true);
                                        goto downloader_end_error;
                                    }
                                }
                            }
                        }
                        set_status("-> CRC verified!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Downloading base file list [Config]...", true);
                        // tt1 reuses the variable declared at the top of this loop iteration. The
                        // base list is fetched once here. Its failure either loops back for a full
                        // phase-one repeat or ends the job when list_try_count is spent.
                        tt1 = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                System.Net.WebClient client = new System.Net.WebClient();
                                // The base list is written to the same dl_path\list.plist. The
                                // product list is already held in update_files, and phase two
                                // rereads the file only after this fetch succeeds.
                                client.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), dl_path + "\\list.plist");
                                while (client.IsBusy)
                                    System.Windows.Forms.Application.DoEvents();
                                if (client.ResponseHeaders == null)
                                    dl_error = true;
                                else
                                    dl_error = false;
                            }
                            catch (System.Net.WebException e)
                            {
                                dl_error = true;
                            }
                            catch (Exception e)
                            {
                                dl_error = true;
                            }
                        });
                        tt1.SetApartmentState(System.Threading.ApartmentState.STA);
                        tt1.IsBackground = true;
                        tt1.Start();
                        while (tt1.IsAlive)
                            System.Windows.Forms.Application.DoEvents();

                        // Success is the only exit from the outer loop. It leaves
                        // dl_path\list.plist holding the base list for phase two.
                        if (dl_error == false)
                            break;
                        else
                        {
                            // On failure the loop goes back to the top. Files fetched on this pass
                            // are on disk but still absent from source_list, so the repeat queues
                            // and downloads them again.
                            if (list_try_count < 3)
                                list_try_count += 1;
                            else
                            {
                                set_status("-> Failed to download file list!", true);
                                goto downloader_end_error;
                            }
                        }
                    }
                }

                set_status("-> Download completed.", true);

                set_status(string.Empty, true);
                set_status("¤ Reading file list...", true);
                try_count = 0;
                // Base-list entries are relative to dl_path\Support. For example, Tools\t.exe
                // stands for dl_path\Support\Tools\t.exe.
                update_files = new List<string>();
                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(dl_path + "\\list.plist", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                        {
                            while (sr.Peek() != -1)
                            {
                                update_files.Add(sr.ReadLine());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    set_status("-> Failed to download file list!", true);
                    goto downloader_end_error;
                }
                if (update_files.Count == 0)
                {
                    set_status("-> File list is empty!", true);
                    goto downloader_end_error;
                }
            // Restart point for the checksum pass below. files_to_download and files_done are
            // rebuilt each time, while update_files and source_list are reused unchanged.
            go_down1:
                files_to_download = new List<RepoUpdateFile>();
                files_done = 0;
                foreach (string single_line in update_files)
                {
                    if (single_line != null)
                    {
                        RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                        if (ruf.Valid == false)
                            set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                        else
                        {
                            // Base-list entries are relative to Support, so source_list is checked
                            // with the "Support\\" prefix added. Both branches accept only the
                            // listed prefixes: Common files starting with KVMConfig_, kld.,
                            // notes., ocu. or sr., plus everything under KVMConfig or Tools. Any
                            // other valid entry is ignored but still counted in files_done, unless
                            // the CRC check below deleted its local copy.
                            if (source_list.Contains("Support\\" + ruf.File))
                            {
                                // A local copy with an accepted prefix is downloaded again only
                                // when its checksum differs. One that the CRC check deleted is
                                // downloaded again whatever its prefix.
                                if ((!System.IO.File.Exists(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File) ||
                                     ruf.File.StartsWith("Common\\KVMConfig_") ||
                                     ruf.File.StartsWith("Common\\kld.") ||
                                     ruf.File.StartsWith("Common\\notes.") ||
                                     ruf.File.StartsWith("Common\\ocu.") ||
                                     ruf.File.StartsWith("Common\\sr.") ||
                                     ruf.File.StartsWith("KVMConfig\\") ||
                                     ruf.File.StartsWith("Tools\\")))
                                    if (!Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File, ruf))
                                    {
                                        files_to_download.Add(ruf);
                                        set_status("-> [" + ruf.File + "] File has different MD5 checksum! Updating...", true);
                                    }
                            }
                            else if (ruf.File.StartsWith("Common\\KVMConfig_") ||
                                     ruf.File.StartsWith("Common\\kld.") ||
                                     ruf.File.StartsWith("Common\\notes.") ||
                                     ruf.File.StartsWith("Common\\ocu.") ||
                                     ruf.File.StartsWith("Common\\sr.") ||
                                     ruf.File.StartsWith("KVMConfig\\") ||
                                     ruf.File.StartsWith("Tools\\"))
                            {
                                // Only entries that the scan did not see reach this test, which
                                // checks against dl_path\Support. Tools\..\..\x passes the prefix
                                // test but resolves to dl_path\x, outside Support, so it is
                                // skipped with the invalid-data message.
                                if (is_inside_folder(dl_path + "\\Support", ruf.File))
                                    files_to_download.Add(ruf);
                                else
                                    set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                            }

                            files_done += 1;
                        }
                    }
                }
                set_status("-> Done!", true);

                set_status(string.Empty, true);
                set_status("¤ Generating download summary...", true);
                set_status("-> Source files: " + files_done.ToString(), true);
                set_status("-> Files to download: " + files_to_download.Count.ToString(), true);
                System.Threading.Thread.Sleep(1000);

                set_status(string.Empty, true);
                if (files_to_download.Count != 0)
                    set_status("¤ Downloading files...", true);
                succesful_downloads = 0;
                foreach (RepoUpdateFile updateFile in files_to_download)
                {
                    set_status("¤ Downloading [" + updateFile.File + "]...", true);
                    try_count = 0;
                    while (true)
                    {
                        dl_error = false;
                        System.Threading.Thread tt2 = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                System.Net.WebClient client = new System.Net.WebClient();
                                // Phase two uses no product prefix and writes under Support.
                                // Tools\t.exe is requested as DOWNLOAD_URL?Tools/t.exe and saved
                                // as dl_path\Support\Tools\t.exe. An entry reaches this queue
                                // either equal to a scanned path after Support\ or after passing
                                // is_inside_folder, and no containment test is made here.
                                client.DownloadFile(new Uri(GlobalSettings.DOWNLOAD_URL + "?" + updateFile.File.Replace("\\", "/")), dl_path + "\\Support\\" + updateFile.File);
                                while (client.IsBusy)
                                    System.Windows.Forms.Application.DoEvents();
                                if (client.ResponseHeaders == null)
                                    dl_error = true;
                                else
                                    dl_error = false;
                            }
                            catch (System.Net.WebException e)
                            {
                                dl_error = true;
                            }
                            catch (Exception e)
                            {
                                dl_error = true;
                            }
                        });
                        tt2.SetApartmentState(System.Threading.ApartmentState.STA);
                        tt2.IsBackground = true;
                        tt2.Start();
                        while (tt2.IsAlive)
                            System.Windows.Forms.Application.DoEvents();

                        if (dl_error == false)
                            break;
                        else
                        {
                            // Each file has its own budget, as in phase one.
                            if (try_count < 3)
                                try_count += 1;
                            else
                            {
                                set_status("-> Failed to download file!", true);
                                // Skips the increment, as next_download1 does in phase one.
                                goto next_download2;
                            }
                        }
                    }
                    succesful_downloads += 1;
                next_download2:
                    0.ToString();
                }
                set_status("¤ Generating download summary...", true);
                set_status("-> OK: " + (succesful_downloads).ToString() + " Failed: " + (files_to_download.Count - succesful_downloads).ToString(), true);
                // Any failed file ends the job here, before the checksum pass. go_down1 is
                // therefore reached only after every queued file has downloaded.
                if (files_to_download.Count == succesful_downloads)
                    set_status("-> All files downloaded succesfully!", true);
                else
                {
                    set_status("-> Failed to download installer files!", true);
                    goto downloader_end_error;
                }

                set_status(string.Empty, true);
                set_status("¤ Checking CRC...", true);
                // Only entries that had a scanned local copy are checked. The first mismatch
                // deletes that file and jumps to go_down1, so entries later in the list are
                // checked on the next pass rather than this one.
                foreach (string single_line in update_files)
                {
                    if (single_line != null)
                    {
                        RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                        if (ruf.Valid == false)
                            set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                        else
                        {
                            // A mismatch here deletes the local copy and restarts at go_down1,
                            // where its source_list entry is still present and the missing file
                            // is queued again.
                            if ((source_list.Contains("Support\\" + ruf.File)) && !(Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File, ruf)))
                            {
                                set_status("-> [" + ruf.File + "] File has different MD5 checksum!", true);
                                // If the delete throws, the catch sends the job to the error path
                                // instead of restarting classification.
                                try
                                {
                                    System.IO.File.Delete(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File);
                                    goto go_down1;
                                }
                                catch (Exception e)
                                {
                                    goto downloader_end_error;
                                }
                            }
                        }
                    }
                }

                set_status("-> CRC verified!", true);

                // Removes dl_path\list.plist before the success banner. The error path does the
                // same, so after either outcome the list file is gone, unless its delete fails and
                // clear_folder swallows the error.
                clear_folder(dl_path);
                set_status("", true);
                set_status("-- Download complete! --", true);
                // The download frame is told the run has ended before the folder is opened, so
                // that notice does not wait on Process.Start.
                GlobalSettings.MAINFRAME._download_frame_0.inform_on_proc_end();
                try
                {
                    // Opens the folder through the shell (Utils.open_folder). If that fails, the job
                    // takes the error path and reports an error even though the downloads succeeded.
                    System.Diagnostics.Process.Start(Utils.open_folder(dl_path));
                }
                catch (Exception e)
                {
                    goto downloader_end_error;
                }
            }
            catch (Exception e)
            {
                goto downloader_end_error;
            }
            // Keeps the success path from falling through into the error block below.
            return;
        // Common ending for all failures, whether a status check failed or an exception was
        // caught. It removes list.plist, shows the error banner and notifies the download frame,
        // in the same order as the success ending.
        downloader_end_error:
            clear_folder(dl_path);
            set_status("", true);
            set_status("-- Download error! --", true);
            GlobalSettings.MAINFRAME._download_frame_0.inform_on_proc_end();
            return;
        }

        /// <summary>
        /// Suite worker, run on the thread from download_suite. It follows the config worker step
        /// by step, but also scans and creates KVMControl, KVMServer and OPC_Redist. It fetches
        /// list_suite.plist with the suite/ URL prefix in phase one, and accepts a longer prefix
        /// list in phase two.
        /// </summary>
        static void downloader_thread_suite()
        {
            //Start
            string dl_path = GlobalSettings.DOWNLOAD_PATH;
            try
            {
                set_status("¤ Starting software download...", true);
                set_status(string.Empty, true);
                set_status("¤ Generating file list for download...", true);
                set_status("-> Root: " + dl_path, true);

                List<string> source_list = new List<string>();
                if (!System.IO.Directory.Exists(dl_path))
                    try
                    {
                        set_status("¤ Creating target directory...", true);
                        System.IO.Directory.CreateDirectory(dl_path);
                        set_status("-> Directory created!", true);
                    }
                    catch (Exception e)
                    {
                        set_status("-> Could not create target directory/not accessible!", true);
                        goto downloader_end_error;
                    }

                try
                {
                    if (System.IO.Directory.Exists(dl_path + "\\Support"))
                    {
                        set_status("-> Support directory found!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Searching for installer base files...", true);
                        string[] sources = System.IO.Directory.GetFiles(dl_path);
                        foreach (string source in sources)
                        {
                            source_list.Add(System.IO.Path.GetFileName(source));
                            set_status("-> " + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                        }

                        set_status(string.Empty, true);
                        set_status("¤ Searching for KVM Suite files...", true);
                        sources = System.IO.Directory.GetFiles(dl_path + "\\Support");
                        foreach (string source in sources)
                        {
                            source_list.Add("Support\\" + System.IO.Path.GetFileName(source));
                            set_status("-> Support\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                        }
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\Common"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\Common");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\Common\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\Common\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\KVMConfig"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\KVMConfig");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\KVMConfig\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\KVMConfig\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\Tools"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\Tools");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\Tools\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\Tools\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        // KVMControl and KVMServer files use the same .txt and .c*
                        // exclusion as the other subfolders.
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\KVMControl"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\KVMControl");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\KVMControl\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\KVMControl\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\KVMServer"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\KVMServer");
                            foreach (string source in sources)
                            {
                                if ((!source.EndsWith(".txt")) && (!System.IO.Path.GetExtension(source).StartsWith(".c")))
                                {
                                    source_list.Add("Support\\KVMServer\\" + System.IO.Path.GetFileName(source));
                                    set_status("-> Support\\KVMServer\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                                }
                            }
                        }
                        // OPC_Redist files are added without the .txt and .c* filter. Every file
                        // there is therefore in source_list and can take part in both the checksum
                        // comparison and the recheck.
                        if (System.IO.Directory.Exists(dl_path + "\\Support\\OPC_Redist"))
                        {
                            sources = System.IO.Directory.GetFiles(dl_path + "\\Support\\OPC_Redist");
                            foreach (string source in sources)
                            {
                                source_list.Add("Support\\OPC_Redist\\" + System.IO.Path.GetFileName(source));
                                set_status("-> Support\\OPC_Redist\\" + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                            }
                        }
                    }
                    else
                    {
                        set_status("-> No Support directory found!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Searching for installer base files...", true);
                        string[] sources = System.IO.Directory.GetFiles(dl_path);
                        foreach (string source in sources)
                        {
                            source_list.Add(System.IO.Path.GetFileName(source));
                            set_status("-> " + System.IO.Path.GetFileName(source) + " [" + new System.IO.FileInfo(source).Length.ToString() + " bytes]", true);
                        }
                    }
                }
                catch (Exception e)
                {
                    goto downloader_end_error;
                }
                set_status("-> File scan complete.", true);

                set_status(string.Empty, true);
                set_status("¤ Connecting to update server...", true);
                int try_count = 0;
                bool dl_error = false;
                while (true)
                {
                    System.Threading.Thread tt1 = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            System.Net.WebClient client = new System.Net.WebClient();
                            Byte[] data = client.DownloadData(new Uri(GlobalSettings.DOWNLOAD_URL));
                            if (data == null)
                                dl_error = true;
                            else
                                dl_error = false;
                        }
                        catch (System.Net.WebException e)
                        {
                            dl_error = true;
                        }
                        catch (Exception e)
                        {
                            dl_error = true;
                        }
                    });
                    tt1.SetApartmentState(System.Threading.ApartmentState.STA);
                    tt1.IsBackground = true;
                    tt1.Start();
                    while (tt1.IsAlive)
                        System.Windows.Forms.Application.DoEvents();

                    if (dl_error == false)
                        break;
                    else
                    {
                        if (try_count < 3)
                            try_count += 1;
                        else
                        {
                            set_status("-> Failed to connect to update server!", true);
                            goto downloader_end_error;
                        }
                    }
                }
                set_status("-> Connected to update server!", true);

                set_status(string.Empty, true);
                try_count = 0;
                try
                {
                    if (!System.IO.Directory.Exists(dl_path + "\\Support"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\Common"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\Common");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\KVMConfig"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\KVMConfig");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\Tools"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\Tools");
                    // Adds KVMControl, KVMServer and OPC_Redist to the folders the config worker
                    // creates, so downloads into them have a target.
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\KVMControl"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\KVMControl");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\KVMServer"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\KVMServer");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\OPC_Redist"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\OPC_Redist");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\amd64"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\amd64");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\i386"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\i386");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\Static"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\Static");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\Static\\amd64"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\Static\\amd64");
                    if (!System.IO.Directory.Exists(dl_path + "\\Support\\VCPDriver\\Static\\i386"))
                        System.IO.Directory.CreateDirectory(dl_path + "\\Support\\VCPDriver\\Static\\i386");
                }
                catch (Exception e)
                {
                    set_status("-> Could not create support directory/not accessible!", true);
                    goto downloader_end_error;
                }

                set_status("¤ Downloading file list...", true);
                List<string> update_files;
                List<RepoUpdateFile> files_to_download;
                int files_done, succesful_downloads;
                // Bounds phase-one repeats caused by base-list failures. Three failures raise it
                // to 1, 2 and 3, and a fourth ends the job, so phase one runs at most four times.
                int list_try_count = 0;
                while (true)
                {
                    System.Threading.Thread tt1 = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            System.Net.WebClient client = new System.Net.WebClient();
                            // Only the list name differs from the config worker: ?list_suite.plist
                            // instead of ?list_config.plist. It is saved to the same
                            // dl_path\list.plist.
                            client.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list_suite.plist"), dl_path + "\\list.plist");
                            while (client.IsBusy)
                                System.Windows.Forms.Application.DoEvents();
                            if (client.ResponseHeaders == null)
                                dl_error = true;
                            else
                                dl_error = false;
                        }
                        catch (System.Net.WebException e)
                        {
                            dl_error = true;
                        }
                        catch (Exception e)
                        {
                            dl_error = true;
                        }
                    });
                    tt1.SetApartmentState(System.Threading.ApartmentState.STA);
                    tt1.IsBackground = true;
                    tt1.Start();
                    while (tt1.IsAlive)
                        System.Windows.Forms.Application.DoEvents();

                    if (dl_error == true)
                    {
                        if (try_count < 3)
                        {
                            try_count += 1;
                            continue;
                        }
                        else
                        {
                            set_status("-> Failed to download file list!", true);
                            goto downloader_end_error;
                        }
                    }
                    else
                    {
                        set_status("-> Download completed.", true);

                        set_status("¤ Reading file list...", true);
                        try_count = 0;
                        update_files = new List<string>();
                        try
                        {
                            using (System.IO.FileStream fs = new System.IO.FileStream(dl_path + "\\list.plist", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                                {
                                    while (sr.Peek() != -1)
                                    {
                                        update_files.Add(sr.ReadLine());
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            set_status("-> Failed to download file list!", true);
                            goto downloader_end_error;
                        }
                        if (update_files.Count == 0)
                        {
                            set_status("-> File list is empty!", true);
                            goto downloader_end_error;
                        }
                        files_done = 0;
                        files_to_download = new List<RepoUpdateFile>();
                        foreach (string single_line in update_files)
                        {
                            if (single_line != null)
                            {
                                RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                                if (ruf.Valid == false)
                                    set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                                else
                                {
                                    // Phase-one entries are relative to dl_path.
                                    // Support\OPC_Redist\r.txt matches the scanned path of that
                                    // name, because OPC_Redist is scanned without the filter. It
                                    // is therefore compared rather than queued unconditionally.
                                    if (source_list.Contains(ruf.File))
                                    {
                                        if (!Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\" + ruf.File, ruf))
                                        {
                                            files_to_download.Add(ruf);
                                            set_status("-> [" + ruf.File + "] File has different MD5 checksum! Updating...", true);
                                        }
                                    }
                                    else
                                        files_to_download.Add(ruf);

                                    files_done += 1;
                                }
                            }
                        }
                        set_status("-> Done!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Generating download summary...", true);
                        set_status("-> Source files: " + files_done.ToString(), true);
                        set_status("-> Files to download: " + files_to_download.Count.ToString(), true);
                        System.Threading.Thread.Sleep(1000);

                        set_status(string.Empty, true);
                        if (files_to_download.Count != 0)
                            set_status("¤ Downloading files...", true);
                        succesful_downloads = 0;
                        foreach (RepoUpdateFile updateFile in files_to_download)
                        {
                            set_status("¤ Downloading [" + updateFile.File + "]...", true);
                            try_count = 0;
                            while (true)
                            {
                                dl_error = false;
                                System.Threading.Thread tt2 = new System.Threading.Thread(() =>
                                {
                                    try
                                    {
                                        // Rejects entries that resolve outside dl_path. The test
                                        // repeats on each attempt, so such an entry uses up all
                                        // four attempts and counts as failed.
                                        if (!is_inside_folder(dl_path, updateFile.File))
                                        {
                                            dl_error = true;
                                            return;
                                        }
                                        System.Net.WebClient client = new System.Net.WebClient();
                                        // suite/ replaces config/ as the server prefix.
                                        // Support\KVMServer\s.exe is requested as
                                        // DOWNLOAD_URL?suite/Support/KVMServer/s.exe.
                                        client.DownloadFile(new Uri(GlobalSettings.DOWNLOAD_URL + "?suite/" + updateFile.File.Replace("\\", "/")), dl_path + "\\" + updateFile.File);
                                        while (client.IsBusy)
                                            System.Windows.Forms.Application.DoEvents();
                                        if (client.ResponseHeaders == null)
                                            dl_error = true;
                                        else
                                            dl_error = false;
                                    }
                                    catch (System.Net.WebException e)
                                    {
                                        dl_error = true;
                                    }
                                    catch (Exception e)
                                    {
                                        dl_error = true;
                                    }
                                });
                                tt2.SetApartmentState(System.Threading.ApartmentState.STA);
                                tt2.IsBackground = true;
                                tt2.Start();
                                while (tt2.IsAlive)
                                    System.Windows.Forms.Application.DoEvents();

                                if (dl_error == false)
                                    break;
                                else
                                {
                                    if (try_count < 3)
                                        try_count += 1;
                                    else
                                    {
                                        set_status("-> Failed to download file!", true);
                                        goto next_download1;
                                    }
                                }
                            }
                            succesful_downloads += 1;
                        // Label with a filler statement, as in the config worker. goto
                        // next_download1 lands here and skips the increment.
                        next_download1:
                            0.ToString();
                        }
                        set_status("¤ Generating download summary...", true);
                        set_status("-> OK: " + (succesful_downloads).ToString() + " Failed: " + (files_to_download.Count - succesful_downloads).ToString(), true);
                        if (files_to_download.Count == succesful_downloads)
                            set_status("-> All files downloaded succesfully!", true);
                        else
                        {
                            set_status("-> Failed to download installer files!", true);
                            goto downloader_end_error;
                        }

                        set_status(string.Empty, true);
                        set_status("¤ Checking CRC...", true);
                        foreach (string single_line in update_files)
                        {
                            if (single_line != null)
                            {
                                RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                                if (ruf.Valid == false)
                                    set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                                else
                                {
                                    if ((source_list.Contains(ruf.File)) && !(Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\" + ruf.File, ruf)))
                                    {
                                        set_status("-> [" + ruf.File + "] File has different MD5 checksum!", true);
                                        goto downloader_end_error;
                                    }
                                }
                            }
                        }
                        set_status("-> CRC verified!", true);

                        set_status(string.Empty, true);
                        set_status("¤ Downloading base file list [Config, Control, Server]...", true);
                        // Reuses tt1 for the base list, which both workers fetch with the same
                        // ?list.plist query. On failure the outer loop repeats phase one, starting
                        // from the list_suite.plist download.
                        tt1 = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                System.Net.WebClient client = new System.Net.WebClient();
                                client.DownloadFile(new Uri(GlobalSettings.UPDATE_URL + "?list.plist"), dl_path + "\\list.plist");
                                while (client.IsBusy)
                                    System.Windows.Forms.Application.DoEvents();
                                if (client.ResponseHeaders == null)
                                    dl_error = true;
                                else
                                    dl_error = false;
                            }
                            catch (System.Net.WebException e)
                            {
                                dl_error = true;
                            }
                            catch (Exception e)
                            {
                                dl_error = true;
                            }
                        });
                        tt1.SetApartmentState(System.Threading.ApartmentState.STA);
                        tt1.IsBackground = true;
                        tt1.Start();
                        while (tt1.IsAlive)
                            System.Windows.Forms.Application.DoEvents();

                        if (dl_error == false)
                            break;
                        else
                        {
                            if (list_try_count < 3)
                                list_try_count += 1;
                            else
                            {
                                set_status("-> Failed to download file list!", true);
                                goto downloader_end_error;
                            }
                        }
                    }
                }

                set_status("-> Download completed.", true);

                set_status(string.Empty, true);
                set_status("¤ Reading file list...", true);
                try_count = 0;
                update_files = new List<string>();
                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(dl_path + "\\list.plist", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                        {
                            while (sr.Peek() != -1)
                            {
                                update_files.Add(sr.ReadLine());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    set_status("-> Failed to download file list!", true);
                    goto downloader_end_error;
                }
                if (update_files.Count == 0)
                {
                    set_status("-> File list is empty!", true);
                    goto downloader_end_error;
                }
            // Labels in C# are scoped to their method. go_down1, next_download1, next_download2
            // and downloader_end_error here are separate from the labels of the same names in the
            // config worker.
            go_down1:
                files_to_download = new List<RepoUpdateFile>();
                files_done = 0;
                foreach (string single_line in update_files)
                {
                    if (single_line != null)
                    {
                        RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                        if (ruf.Valid == false)
                            set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                        else
                        {
                            if (source_list.Contains("Support\\" + ruf.File))
                            {
                                // Extends the config worker's prefix list with Common\KVMControl_,
                                // Common\KVMServer_, KVMControl\, KVMServer\ and OPC_Redist\. A
                                // scanned OPC_Redist\r.msi is therefore compared and fetched again
                                // on mismatch. A scanned Common\other.dll has no accepted prefix
                                // and is neither compared nor queued.
                                if ((!System.IO.File.Exists(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File) ||
                                     ruf.File.StartsWith("Common\\KVMConfig_") ||
                                     ruf.File.StartsWith("Common\\kld.") ||
                                     ruf.File.StartsWith("Common\\notes.") ||
                                     ruf.File.StartsWith("Common\\KVMControl_") ||
                                     ruf.File.StartsWith("Common\\KVMServer_") ||
                                     ruf.File.StartsWith("Common\\ocu.") ||
                                     ruf.File.StartsWith("Common\\sr.") ||
                                     ruf.File.StartsWith("KVMConfig\\") ||
                                     ruf.File.StartsWith("Tools\\") ||
                                     ruf.File.StartsWith("KVMControl\\") ||
                                     ruf.File.StartsWith("KVMServer\\") ||
                                     ruf.File.StartsWith("OPC_Redist\\")))
                                    if (!Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File, ruf))
                                    {
                                        files_to_download.Add(ruf);
                                        set_status("-> [" + ruf.File + "] File has different MD5 checksum! Updating...", true);
                                    }
                            }
                            else if (ruf.File.StartsWith("Common\\KVMConfig_") ||
                                     ruf.File.StartsWith("Common\\kld.") ||
                                     ruf.File.StartsWith("Common\\notes.") ||
                                     ruf.File.StartsWith("Common\\KVMControl_") ||
                                     ruf.File.StartsWith("Common\\KVMServer_") ||
                                     ruf.File.StartsWith("Common\\ocu.") ||
                                     ruf.File.StartsWith("Common\\sr.") ||
                                     ruf.File.StartsWith("KVMConfig\\") ||
                                     ruf.File.StartsWith("Tools\\") ||
                                     ruf.File.StartsWith("KVMControl\\") ||
                                     ruf.File.StartsWith("KVMServer\\") ||
                                     ruf.File.StartsWith("OPC_Redist\\"))
                            {
                                // Unscanned entries with an accepted prefix are queued only if
                                // they stay inside dl_path\Support once resolved. Any other entry
                                // is skipped with the invalid-data message.
                                if (is_inside_folder(dl_path + "\\Support", ruf.File))
                                    files_to_download.Add(ruf);
                                else
                                    set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                            }

                            files_done += 1;
                        }
                    }
                }
                set_status("-> Done!", true);

                set_status(string.Empty, true);
                set_status("¤ Generating download summary...", true);
                set_status("-> Source files: " + files_done.ToString(), true);
                set_status("-> Files to download: " + files_to_download.Count.ToString(), true);
                System.Threading.Thread.Sleep(1000);

                set_status(string.Empty, true);
                if (files_to_download.Count != 0)
                    set_status("¤ Downloading files...", true);
                succesful_downloads = 0;
                foreach (RepoUpdateFile updateFile in files_to_download)
                {
                    set_status("¤ Downloading [" + updateFile.File + "]...", true);
                    try_count = 0;
                    while (true)
                    {
                        dl_error = false;
                        System.Threading.Thread tt2 = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                System.Net.WebClient client = new System.Net.WebClient();
                                // No product prefix in phase two. KVMControl\c.exe is fetched from
                                // DOWNLOAD_URL?KVMControl/c.exe into
                                // dl_path\Support\KVMControl\c.exe.
                                client.DownloadFile(new Uri(GlobalSettings.DOWNLOAD_URL + "?" + updateFile.File.Replace("\\", "/")), dl_path + "\\Support\\" + updateFile.File);
                                while (client.IsBusy)
                                    System.Windows.Forms.Application.DoEvents();
                                if (client.ResponseHeaders == null)
                                    dl_error = true;
                                else
                                    dl_error = false;
                            }
                            catch (System.Net.WebException e)
                            {
                                dl_error = true;
                            }
                            catch (Exception e)
                            {
                                dl_error = true;
                            }
                        });
                        tt2.SetApartmentState(System.Threading.ApartmentState.STA);
                        tt2.IsBackground = true;
                        tt2.Start();
                        while (tt2.IsAlive)
                            System.Windows.Forms.Application.DoEvents();

                        if (dl_error == false)
                            break;
                        else
                        {
                            if (try_count < 3)
                                try_count += 1;
                            else
                            {
                                set_status("-> Failed to download file!", true);
                                goto next_download2;
                            }
                        }
                    }
                    succesful_downloads += 1;
                next_download2:
                    0.ToString();
                }
                set_status("¤ Generating download summary...", true);
                set_status("-> OK: " + (succesful_downloads).ToString() + " Failed: " + (files_to_download.Count - succesful_downloads).ToString(), true);
                // As in the config worker, one failed file ends the job before the checksum pass.
                if (files_to_download.Count == succesful_downloads)
                    set_status("-> All files downloaded succesfully!", true);
                else
                {
                    set_status("-> Failed to download installer files!", true);
                    goto downloader_end_error;
                }

                set_status(string.Empty, true);
                set_status("¤ Checking CRC...", true);
                foreach (string single_line in update_files)
                {
                    if (single_line != null)
                    {
                        RepoUpdateFile ruf = new RepoUpdateFile(single_line);
                        if (ruf.Valid == false)
                            set_status("-> [" + ruf.File + "] File has invalid data and will be skipped!", true);
                        else
                        {
                            // Same recheck as the config worker. A mismatch deletes the file and
                            // jumps back to go_down1, and a delete that throws ends the job.
                            if ((source_list.Contains("Support\\" + ruf.File)) && !(Utils.compare_file(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File, ruf)))
                            {
                                set_status("-> [" + ruf.File + "] File has different MD5 checksum!", true);
                                try
                                {
                                    System.IO.File.Delete(GlobalSettings.DOWNLOAD_PATH + "\\Support\\" + ruf.File);
                                    goto go_down1;
                                }
                                catch (Exception e)
                                {
                                    goto downloader_end_error;
                                }
                            }
                        }
                    }
                }

                set_status("-> CRC verified!", true);

                // Same ending as the config worker: list.plist is removed, the success banner is
                // shown, the frame is notified, and then dl_path is opened through the shell.
                clear_folder(dl_path);
                set_status("", true);
                set_status("-- Download complete! --", true);
                GlobalSettings.MAINFRAME._download_frame_0.inform_on_proc_end();
                try
                {
                    System.Diagnostics.Process.Start(Utils.open_folder(dl_path));
                }
                catch (Exception e)
                {
                    goto downloader_end_error;
                }
            }
            catch (Exception e)
            {
                goto downloader_end_error;
            }
            return;
        // Error ending for the suite worker, matching the config worker's step for step.
        downloader_end_error:
            clear_folder(dl_path);
            set_status("", true);
            set_status("-- Download error! --", true);
            GlobalSettings.MAINFRAME._download_frame_0.inform_on_proc_end();
            return;
        }

        /// <summary>
        /// Deletes list.plist from the top level of FolderName and nothing else. The name test is a
        /// case-sensitive ==, and break stops after the single match a folder can hold. Any error,
        /// including a missing folder, is swallowed. Both endings of each worker can therefore call
        /// it whether or not the list was ever written.
        /// </summary>
        static void clear_folder(string FolderName)
        {
            try
            {
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(FolderName);

                foreach (System.IO.FileInfo fi in dir.GetFiles())
                {
                    if(fi.Name == ("list.plist"))
                    {
                        fi.Delete();
                        break;
                    }
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Returns true only if relative_path, once resolved against folder, lies strictly below
        /// it. The separator appended to root stops a sibling such as C:\dl2 from matching C:\dl.
        /// With folder C:\dl, "a\\b.exe" gives C:\dl\a\b.exe, which is true. "..\\x" gives C:\x,
        /// which is false, and so is an empty path, because it resolves to C:\dl without the
        /// trailing separator.
        /// </summary>
        private static bool is_inside_folder(string folder, string relative_path)
        {
            try
            {
                // TrimEnd followed by one separator gives a root that ends in exactly one
                // separator, whether folder was passed as C:\dl or C:\dl\.
                string root = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                // GetFullPath collapses . and .. segments, so containment is judged on the
                // resolved path rather than on the raw text of relative_path.
                string full = System.IO.Path.GetFullPath(folder + "\\" + relative_path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A path that GetFullPath cannot resolve, such as one with characters not allowed
                // in a path, counts as outside.
                return false;
            }
        }
    }
}
