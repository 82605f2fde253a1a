/*
 * Tests start-up, cross-thread logging and the dialog box. The first test runs the program's real
 * entry point. Its timer reads the Update page once a server version shows, then ends the message
 * loop. The second drives MainFrame.append_line from a writer thread, first with a busy UI thread,
 * then after a UI-thread line has scrolled the log. The third checks each GDialogBox kind's answer
 * for each pressed key or button.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KVMComponents.Dialogs;
using Xunit;

namespace SWCenter_v3.Tests
{
    public class StartTests
    {
        [Fact]
        public void program_opens_the_main_window_whose_update_page_reads_versions()
        {
            using (TestEnv env = new TestEnv())
            {
                // The server version file gives KVMConfig the version "1.5a" expected below.
                File.WriteAllText(Path.Combine(env.Server, "version.info"), "KVMConfig=1.5a\r\n");
                string installed = null, server = null;
                // A WinForms timer ticks on the UI thread inside Application.Run, so it can read
                // the labels.
                Timer timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // "..." is the label's text before any server version arrives.
                    if (GlobalSettings.MAINFRAME == null || !GlobalSettings.MAINFRAME.Visible
                        || TestEnv.find(GlobalSettings.MAINFRAME._update_frame_0, "server_KVMConfig").Text == "...")
                        return;
                    installed = TestEnv.find(GlobalSettings.MAINFRAME._update_frame_0, "installed_KVMConfig").Text;
                    server = TestEnv.find(GlobalSettings.MAINFRAME._update_frame_0, "server_KVMConfig").Text;
                    // Not Close(): Mono at times posts its quit message to the closing window and
                    // loses it, so Application.Run would never return.
                    Application.Exit();
                };
                timer.Start();

                // Main takes no arguments and returns only after Application.Exit ends its loop.
                typeof(MainFrame).Assembly.EntryPoint.Invoke(null, null);
                timer.Dispose();

                // The test environment holds no local KVMConfig install.
                Assert.Equal("Not installed", installed);
                Assert.Equal("1.5a", server);
            }
        }

        [Fact]
        public void lines_from_another_thread_reach_the_log_in_order_in_one_set_while_the_window_is_busy_and_wait_once_it_scrolled()
        {
            using (TestEnv env = new TestEnv(server_up: false))
            {
                MainFrame frame = env.open_main_frame();
                TextBox log = (TextBox)TestEnv.find(frame, "textBox1");
                int sets = 0;
                // Each Text set raises TextChanged once, so this counts the sets.
                log.TextChanged += (s, e) => sets++;
                // The UI thread pumps no messages while the lines come, as when it lays out a long log.
                System.Threading.Thread writer = new System.Threading.Thread(() => { for (int i = 0; i < 100; i++) frame.set_status("line " + i); });
                // The writer is joined before any pumping, so all 100 lines come while the UI
                // thread is busy. The first line posts one add; the other 99 only join the waiting
                // batch.
                writer.Start();
                writer.Join();
                TestEnv.pump_until(() => log.Text.Length > 0);

                string lines = string.Concat(Enumerable.Range(0, 100).Select(i => "line " + i + Environment.NewLine));
                Assert.Equal(lines, log.Text);
                // One set for all 100 lines.
                Assert.Equal(1, sets);

                // A line from the UI thread scrolls the log; setting its Text then moves it back to its
                // top, which must not race the writer's own message pumping: the writer waits for it.
                frame.set_status("from the UI thread");
                // The UI-thread line above went through AppendText and marked the log as scrolled.
                // This writer therefore uses the blocking Invoke.
                writer = new System.Threading.Thread(() => frame.set_status("from another thread"));
                writer.Start();
                // The writer still waits after a second, since the UI thread is held here in Join.
                Assert.False(writer.Join(1000));
                TestEnv.pump_until(() => !writer.IsAlive);
                // Order holds across both paths.
                Assert.Equal(lines + "from the UI thread" + Environment.NewLine + "from another thread" + Environment.NewLine, log.Text);
            }
        }

        /// <summary>
        /// The one-argument box and the false flag answer OK or Cancel; the true flag answers Yes
        /// or No. Escape gives Cancel.
        /// </summary>
        [Theory]
        [InlineData("ok", "glassButton1", DialogResult.OK)]
        [InlineData("ok", "glassButton2", DialogResult.Cancel)]
        [InlineData("yes_no", "glassButton1", DialogResult.Yes)]
        [InlineData("yes_no", "glassButton2", DialogResult.No)]
        [InlineData("not_yes_no", "glassButton1", DialogResult.OK)]
        [InlineData("yes_no", "Escape", DialogResult.Cancel)]
        public void dialog_box_answers_by_its_kind(string kind, string press, DialogResult expected)
        {
            using (TestEnv env = new TestEnv(server_up: false))
            {
                MainFrame frame = env.open_main_frame();
                // "not_yes_no" builds the box with the flag false.
                GDialogBox box = kind == "ok" ? new GDialogBox("Question?") : new GDialogBox("Question?", kind == "yes_no");
                // ShowDialogBox blocks until the box is answered, so the press is registered
                // beforehand to run once it shows.
                TestEnv.when_dialog_shown(f =>
                {
                    if (press == "Escape")
                        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { new KeyEventArgs(Keys.Escape) });
                    else
                        ((Button)f.Controls.Find(press, false)[0]).PerformClick();
                });

                Assert.Equal(expected, box.ShowDialogBox(frame));
            }
        }
    }
}
