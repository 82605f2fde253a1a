/*
 * Tests Download page jobs against a TestEnv that gives a server folder (env.Server) and a
 * download folder (env.Download). It also gives env.Opened, a file whose text is checked against
 * the download folder. Each test places files with put, lists them with write_list and opens the
 * main window. It then starts a job through the page's button or through
 * Downloader.download_software directly. It pumps messages until the job ends, then checks the
 * files on disk and the log text.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SWCenter_v3.Controls;
using Xunit;

namespace SWCenter_v3.Tests
{
    /// <summary>
    /// The jobs of the Download page, run through Downloader.download_software.
    /// </summary>
    public class DownloaderTests
    {
        /// <summary>
        /// Finds the page's log by its control name.
        /// </summary>
        static string log_of(DL_0_Main page)
        {
            return TestEnv.find(page, "textBox1").Text;
        }

        /// <summary>
        /// The tail that both the page's log and the main window's log must end with after a good
        /// job.
        /// </summary>
        const string COMPLETE = "-> CRC verified!\n\n-- Download complete! --\n";

        [Fact]
        public void config_download_from_the_page_fetches_both_lists_and_shows_its_steps()
        {
            using (TestEnv env = new TestEnv())
            {
                // The config list is read from the server's "config" subfolder, and its files land
                // at the download folder's root.
                env.write_list("list_config.plist",
                    TestEnv.put(Path.Combine(env.Server, "config"), "KVMConfig_Setup.exe", "setup"),
                    TestEnv.put(Path.Combine(env.Server, "config"), "Support\\Tools\\vcp.exe", "vcp"));
                // A changed file already there, outside the config prefixes, is fetched again.
                TestEnv.put(env.Download, "Support\\Common\\KVMControl_kvm.dll", "old control");
                // The base list's files land under "Support"; the KVMServer entry must be skipped
                // for a config job (checked below).
                env.write_list("list.plist",
                    TestEnv.put(env.Server, "Common\\kld.dll", "kld"),
                    TestEnv.put(env.Server, "KVMConfig\\KVMConfig.exe", "config"),
                    TestEnv.put(env.Server, "KVMServer\\KVMServer.exe", "not for config"),
                    TestEnv.put(env.Server, "Common\\KVMControl_kvm.dll", "new control"));
                MainFrame frame = env.open_main_frame();
                DL_0_Main page = frame._download_frame_0;
                ((TabControl)TestEnv.find(frame, "tabControl1")).SelectedTab = (TabPage)page.Parent;
                Button button = (Button)TestEnv.find(page, "button1");
                ProgressBarEx progress = (ProgressBarEx)TestEnv.find(page, "progressBarEx1");

                // glassButton1 answers OK on the one-argument box, as StartTests shows, so the
                // confirmation lets the job start.
                TestEnv.when_dialog_shown(f => ((Button)Array.Find(f.Controls.Find("glassButton1", false), c => true)).PerformClick());
                button.PerformClick();
                // Disabled at once, so the dialog was answered and start_download went on.
                Assert.False(button.Enabled);
                // Waits for both the end of the job, which re-enables the button, and the
                // opened-folder record.
                TestEnv.pump_until(() => button.Enabled && File.Exists(env.Opened));

                Assert.Equal("setup", TestEnv.read(env.Download, "KVMConfig_Setup.exe"));
                Assert.Equal("vcp", TestEnv.read(env.Download, "Support/Tools/vcp.exe"));
                Assert.Equal("kld", TestEnv.read(env.Download, "Support/Common/kld.dll"));
                Assert.Equal("config", TestEnv.read(env.Download, "Support/KVMConfig/KVMConfig.exe"));
                // The changed copy already on disk is replaced by the server's.
                Assert.Equal("new control", TestEnv.read(env.Download, "Support/Common/KVMControl_kvm.dll"));
                Assert.False(Directory.Exists(Path.Combine(env.Download, "Support", "KVMServer")));
                // The downloaded base list is not left behind in the download folder.
                Assert.False(File.Exists(Path.Combine(env.Download, "list.plist")));
                string log = log_of(page);
                Assert.EndsWith(COMPLETE, log);
                // Lines also reach the main window's log.
                Assert.EndsWith(COMPLETE, TestEnv.find(frame, "textBox1").Text);
                Assert.Equal(env.Download, File.ReadAllText(env.Opened).Trim());
                // The bar's caption is the latest step line; the end of the job hides the bar.
                string[] lines = log.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                // The caption is the last "¤" line of the log, for example the step shown just
                // before completion.
                Assert.Equal(Array.FindLast(lines, l => l.StartsWith("¤")), progress._text);
                Assert.False(progress.Visible);
            }
        }

        /// <summary>
        /// Unlike the config job, a suite job takes every base-list file, KVMServer included.
        /// </summary>
        [Fact]
        public void suite_download_replaces_a_changed_control_file_on_disk()
        {
            using (TestEnv env = new TestEnv())
            {
                TestEnv.put(env.Download, "Support\\Common\\KVMControl_kvm.dll", "old control");
                env.write_list("list_suite.plist",
                    TestEnv.put(Path.Combine(env.Server, "suite"), "KVMSuite_Setup.exe", "suite"));
                env.write_list("list.plist",
                    TestEnv.put(env.Server, "Common\\KVMControl_kvm.dll", "new control"),
                    TestEnv.put(env.Server, "KVMServer\\KVMServer.exe", "server"));
                env.open_main_frame();

                Thread thread = null;
                // thread starts null; the test relies on download_software setting it through ref.
                Downloader.download_software(SoftwareType.KVMSuite, ref thread);
                // Pumping instead of Join keeps the UI thread free for the lines and end notice
                // the job sends to it.
                TestEnv.pump_until(() => !thread.IsAlive);

                Assert.Equal("suite", TestEnv.read(env.Download, "KVMSuite_Setup.exe"));
                Assert.Equal("new control", TestEnv.read(env.Download, "Support/Common/KVMControl_kvm.dll"));
                Assert.Equal("server", TestEnv.read(env.Download, "Support/KVMServer/KVMServer.exe"));
                Assert.EndsWith(COMPLETE, log_of(GlobalSettings.MAINFRAME._download_frame_0));
            }
        }

        [Fact]
        public void download_ends_in_error_and_releases_the_page_when_the_server_is_down_or_lacks_the_base_list()
        {
            // Two failures: an unreachable server, then a reachable server with no list.plist.
            using (TestEnv env = new TestEnv(server_up: false))
            {
                DL_0_Main page = env.open_main_frame()._download_frame_0;
                ProgressBarEx progress = (ProgressBarEx)TestEnv.find(page, "progressBarEx1");

                Thread thread = null;
                Downloader.download_software(SoftwareType.KVMConfig, ref thread);
                TestEnv.pump_until(() => !thread.IsAlive);

                string log = log_of(page);
                Assert.Contains("-> Failed to connect to update server!", log);
                Assert.EndsWith("-- Download error! --" + Environment.NewLine, log);
                // The error path hides the bar, as the success path does.
                Assert.False(progress.Visible);
            }
            using (TestEnv env = new TestEnv())
            {
                env.write_list("list_config.plist",
                    TestEnv.put(Path.Combine(env.Server, "config"), "KVMConfig_Setup.exe", "setup"));
                DL_0_Main page = env.open_main_frame()._download_frame_0;

                Thread thread = null;
                Downloader.download_software(SoftwareType.KVMConfig, ref thread);
                TestEnv.pump_until(() => !thread.IsAlive);

                // The server has no base list.
                string log = log_of(page);
                // The config list alone is not enough; the missing base list fails the job.
                Assert.Contains("-> Failed to download file list!", log);
                Assert.EndsWith("-- Download error! --" + Environment.NewLine, log);
            }
        }
    }
}
