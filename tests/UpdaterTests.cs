/*
 * Runs each Update-page job through Updater.update_software inside a fresh TestEnv, then checks
 * three things: the files under the install folder, that %TEMP% is left empty, and the lines
 * written to the page's log box. The server's list and files are built with TestEnv.put and
 * write_list, so each list line carries the right MD5. Each test opens the main window before
 * calling Updater, because the log and version labels live on the window's update page. Assertions
 * follow the call directly, so they depend on update_software having finished its work when it
 * returns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SWCenter_v3.Tests
{
    /// <summary>
    /// The jobs of the Update page, each run through Updater as the page runs it.
    /// </summary>
    public class UpdaterTests
    {
        static string log_of(MainFrame frame)
        {
            // The page's own log box, which is distinct from the main window's textBox1 checked at
            // the end of the first test.
            return TestEnv.find(frame._update_frame_0, "textBox1").Text;
        }

        [Theory]
        [InlineData(SoftwareType.KVMConfig)]
        [InlineData(SoftwareType.KVMControl)]
        [InlineData(SoftwareType.KVMServer)]
        public void online_update_copies_changed_and_missing_files(SoftwareType st)
        {
            using (TestEnv env = new TestEnv())
            {
                // The type's name serves as both the folder name and the exe's base name.
                string name = st.ToString();
                // The installed copy differs from the server's, so its MD5 mismatches and the file
                // has to be replaced.
                TestEnv.put(env.Install, "Common\\kld.dll", "old kld");
                TestEnv.put(env.Install, name + "\\" + name + ".exe", "same exe");
                // The last line has no "|md5" part, so the log should report it as invalid and the
                // update should carry on.
                env.write_list("list.plist",
                    TestEnv.put(env.Server, "Common\\kld.dll", "new kld"),
                    TestEnv.put(env.Server, name + "\\" + name + ".exe", "same exe"),
                    TestEnv.put(env.Server, name + "\\plugin.dll", "new plugin"),
                    "not a valid line");
                // An unchanged file must not be fetched: the server no longer has it.
                File.Delete(Path.Combine(env.Server, name, name + ".exe"));
                MainFrame frame = env.open_main_frame();

                Thread thread = null;
                Updater.update_software(st, ref thread);

                // The plugin is missing from the install folder and kld.dll has changed, so these
                // are the two files that should be copied.
                Assert.Equal("new kld", TestEnv.read(env.Install, "Common/kld.dll"));
                Assert.Equal("new plugin", TestEnv.read(env.Install, name + "/plugin.dll"));
                Assert.Equal("same exe", TestEnv.read(env.Install, name + "/" + name + ".exe"));
                // TestEnv points TEMP at this folder, so any staging the updater does there must
                // be removed by the end.
                Assert.Empty(Directory.GetFileSystemEntries(env.Temp));
                string log = log_of(frame);
                Assert.Contains("-> [not a valid line] File has invalid data and will be skipped!", log);
                // Two means only kld.dll and plugin.dll are counted; the unchanged exe and the
                // invalid line are not.
                Assert.Contains("-> OK: 2 Failed: 0", log);
                // The completion line must be the last thing written to the log.
                Assert.EndsWith("-- Update complete! --" + Environment.NewLine, log);
                Assert.Contains("-- Update complete! --", TestEnv.find(frame, "textBox1").Text);
            }
        }

        [Fact]
        public void online_update_fails_when_the_server_is_down_or_a_file_cannot_be_fetched()
        {
            // The URLs still point at the probed port, but nothing listens on it.
            using (TestEnv env = new TestEnv(server_up: false))
            {
                TestEnv.put(env.Install, "KVMServer\\KVMServer.exe", "exe");
                MainFrame frame = env.open_main_frame();

                Thread thread = null;
                Updater.update_software(SoftwareType.KVMServer, ref thread);

                string log = log_of(frame);
                Assert.Contains("-> Failed to connect to update server!", log);
                Assert.EndsWith("-- Update failed! --" + Environment.NewLine, log);
                // The temp folder is cleared even when the update fails.
                Assert.Empty(Directory.GetFileSystemEntries(env.Temp));
            }
            using (TestEnv env = new TestEnv())
            {
                TestEnv.put(env.Install, "Common\\kld.dll", "old kld");
                TestEnv.put(env.Install, "KVMServer\\KVMServer.exe", "old exe");
                env.write_list("list.plist",
                    TestEnv.put(env.Server, "Common\\kld.dll", "new kld"),
                    TestEnv.put(env.Server, "KVMServer\\KVMServer.exe", "new exe"));
                // Both files differ from the installed ones, so both are needed, and removing the
                // exe makes exactly one fetch fail.
                File.Delete(Path.Combine(env.Server, "KVMServer", "KVMServer.exe"));
                MainFrame frame = env.open_main_frame();

                Thread thread = null;
                Updater.update_software(SoftwareType.KVMServer, ref thread);

                // One file fails: nothing is installed and the update fails.
                Assert.Equal("old kld", TestEnv.read(env.Install, "Common/kld.dll"));
                Assert.Equal("old exe", TestEnv.read(env.Install, "KVMServer/KVMServer.exe"));
                string log = log_of(frame);
                // kld.dll downloads but is still not installed, since a single failure cancels the
                // whole copy.
                Assert.Contains("-> OK: 1 Failed: 1", log);
                Assert.EndsWith("-- Update failed! --" + Environment.NewLine, log);
                Assert.Empty(Directory.GetFileSystemEntries(env.Temp));
            }
        }

        [Fact]
        public void updater_update_copies_tools_as_tmp_and_the_shell_as_itself()
        {
            using (TestEnv env = new TestEnv())
            {
                TestEnv.put(env.Install, "Tools\\SWUpdater.exe", "old updater");
                env.write_list("list.plist",
                    TestEnv.put(env.Server, "Tools\\SWUpdater.exe", "new updater"),
                    TestEnv.put(env.Server, "Common\\kld.dll", "not a tool"));
                TestEnv.put(env.Server, "Tools\\SWShell.exe", "shell");
                MainFrame frame = env.open_main_frame();

                Thread thread = null;
                Updater.update_software(SoftwareType.SWUpdater, ref thread);

                string tools = Path.Combine(env.Install, "Tools");
                Assert.Equal("shell", File.ReadAllText(Path.Combine(tools, "SWShell.exe")));
                // The running updater's file is left as it was, and the new one lands beside it as
                // the only .tmp file.
                Assert.Equal("old updater", File.ReadAllText(Path.Combine(tools, "SWUpdater.exe")));
                string[] tmp = Directory.GetFiles(tools, "*.tmp");
                Assert.Single(tmp);
                Assert.Equal("new updater", File.ReadAllText(tmp[0]));
                Assert.False(File.Exists(Path.Combine(env.Install, "Common", "kld.dll")));
                Assert.Empty(Directory.GetFileSystemEntries(env.Temp));
                Assert.Contains("-- Update complete! --", log_of(frame));
            }
        }

        [Fact]
        public void package_update_copies_the_zip_files_picked_in_the_dialog_and_fails_on_a_corrupt_one()
        {
            using (TestEnv env = new TestEnv())
            {
                TestEnv.put(env.Install, "KVMConfig\\KVMConfig.exe", "old exe");
                // Temp/.. is the env's root folder, which keeps the packages out of the temp
                // folder whose emptiness is checked.
                string zip = Path.Combine(env.Temp, "..", "update.zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    foreach (string[] entry in new[] { new[] { "Common/kld.dll", "new kld" }, new[] { "KVMConfig/KVMConfig.exe", "new exe" }, new[] { "KVMServer/KVMServer.exe", "not installed" } })
                        using (StreamWriter w = new StreamWriter(archive.CreateEntry(entry[0]).Open()))
                            w.Write(entry[1]);
                }
                // Plain text with a .zip name, to make the package read fail.
                string corrupt = Path.Combine(env.Temp, "..", "corrupt.zip");
                File.WriteAllText(corrupt, "not a zip");
                MainFrame frame = env.open_main_frame();
                // The user types the package's path into the real OpenFileDialog's focused file
                // name box and presses Open.
                Action<string> pick = file => TestEnv.when_dialog_shown(f =>
                {
                    // The dialog's file name box is taken to be its focused combo box.
                    foreach (Control c in f.Controls)
                        if (c is ComboBox && c.Focused)
                            c.Text = Path.GetFullPath(file);
                    foreach (Control c in f.Controls)
                        if (c is Button && c.Text == "Open")
                            ((Button)c).PerformClick();
                });

                Thread thread = null;
                // The timer is armed before the call, because the modal dialog blocks
                // update_software, while its message loop still runs the timer's Tick.
                pick(corrupt);
                Updater.update_software(SoftwareType.KVMSuite, ref thread);
                // Once the corrupt package fails, the installed exe must be unchanged.
                Assert.Equal("old exe", TestEnv.read(env.Install, "KVMConfig/KVMConfig.exe"));
                Assert.EndsWith("-- Update failed! --" + Environment.NewLine, log_of(frame));

                // The same thread variable is passed back for the second run.
                pick(zip);
                Updater.update_software(SoftwareType.KVMSuite, ref thread);

                Assert.Equal("new kld", TestEnv.read(env.Install, "Common/kld.dll"));
                Assert.Equal("new exe", TestEnv.read(env.Install, "KVMConfig/KVMConfig.exe"));
                Assert.False(Directory.Exists(Path.Combine(env.Install, "KVMServer")));
                Assert.Empty(Directory.GetFileSystemEntries(env.Temp));
                Assert.EndsWith("-- Update complete! --" + Environment.NewLine, log_of(frame));
            }
        }

        [Fact]
        public void the_page_shows_installed_versions()
        {
            using (TestEnv env = new TestEnv())
            {
                // SharpZipLib 1.4.2 carries product version 1.4.2, which reads as "1.4b".
                string known = typeof(ICSharpCode.SharpZipLib.Zip.ZipFile).Assembly.Location;
                // Copying that assembly under the exe's name gives the page a file with a known
                // product version to read.
                Directory.CreateDirectory(Path.Combine(env.Install, "KVMConfig"));
                File.Copy(known, Path.Combine(env.Install, "KVMConfig", "KVMConfig.exe"));
                Directory.CreateDirectory(Path.Combine(env.Install, "Tools"));
                File.Copy(known, Path.Combine(env.Install, "Tools", "SWUpdater.exe"));

                MainFrame frame = env.open_main_frame();

                Assert.Equal("1.4b", TestEnv.find(frame._update_frame_0, "installed_KVMConfig").Text);
                // With no exe in a software folder, the label shows "Not installed".
                Assert.Equal("Not installed", TestEnv.find(frame._update_frame_0, "installed_KVMControl").Text);
                Assert.Equal("Not installed", TestEnv.find(frame._update_frame_0, "installed_KVMServer").Text);
                Assert.Equal("1.4b", TestEnv.find(frame._update_frame_0, "installed_SWUpdater").Text);
            }
        }

        [Fact]
        public void the_page_shows_server_versions_or_unknown()
        {
            using (TestEnv env = new TestEnv())
            {
                // One Name=version pair per line, with CRLF endings; the page shows each version
                // exactly as written.
                File.WriteAllText(Path.Combine(env.Server, "version.info"), "KVMConfig=1.5a\r\nKVMControl=1.6\r\nKVMServer=2.0c\r\nSWUpdater=1.1\r\n");
                // The labels are already filled in once the window is open, with no pumping
                // needed.
                UP_0_Main page = env.open_main_frame()._update_frame_0;
                Assert.Equal("1.5a", TestEnv.find(page, "server_KVMConfig").Text);
                Assert.Equal("1.6", TestEnv.find(page, "server_KVMControl").Text);
                Assert.Equal("2.0c", TestEnv.find(page, "server_KVMServer").Text);
                Assert.Equal("1.1", TestEnv.find(page, "server_SWUpdater").Text);
            }
            // When the server cannot be reached, every server label falls back to "Unknown".
            using (TestEnv env = new TestEnv(server_up: false))
            {
                UP_0_Main page = env.open_main_frame()._update_frame_0;
                Assert.Equal("Unknown", TestEnv.find(page, "server_KVMConfig").Text);
                Assert.Equal("Unknown", TestEnv.find(page, "server_SWUpdater").Text);
            }
        }
    }
}
