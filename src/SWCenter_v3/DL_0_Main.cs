/*
 * Runs the Download page. Each button asks for confirmation with a GDialogBox naming the installer
 * and GlobalSettings.DOWNLOAD_PATH. On OK it disables both buttons and hands the job to
 * Downloader.download_software, which may store a thread in _thread. set_status and
 * inform_on_proc_end can be called from any thread and carry their control updates onto the UI
 * thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using KVMComponents.Dialogs;
using SWCenter_v3.Controls;

namespace SWCenter_v3
{
    /// <summary>
    /// The Download page: a button for each installer, the progress bar and the page's log.
    /// </summary>
    public class DL_0_Main : UserControl
    {
        private Button button1;
        private Button button2;
        private ProgressBarEx progressBarEx1;
        private TextBox textBox1;
        private Thread _thread;

        public DL_0_Main()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            start_download(SoftwareType.KVMConfig);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            start_download(SoftwareType.KVMSuite);
        }

        private void start_download(SoftwareType st)
        {
            string msg = "Download the " + st.ToString() + " installer files to\n" + GlobalSettings.DOWNLOAD_PATH + " ?";
            // Any answer other than OK, including Cancel, leaves the page untouched.
            if (new GDialogBox(msg).ShowDialogBox(GlobalSettings.MAINFRAME) != DialogResult.OK)
                return;
            // Both buttons stay disabled until inform_on_proc_end re-enables them, so a second job
            // cannot start over a running one.
            button1.Enabled = false;
            button2.Enabled = false;
            Downloader.download_software(st, ref _thread);
        }

        /// <summary>
        /// Appends a line to the page's log and shows step lines ("¤ ...") on the progress bar;
        /// callable from any thread.
        /// </summary>
        public void set_status(string msg)
        {
            MainFrame.append_line(textBox1, msg);
            // A line such as "¤ Downloading list" also becomes the bar caption; other lines reach
            // only the log.
            if (!msg.StartsWith("¤"))
                return;
            // BeginInvoke only posts the update, so a worker thread calling here never waits on
            // the UI thread.
            if (this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)(() => progressBarEx1.set_text(msg)));
            else
                progressBarEx1.set_text(msg);
        }

        /// <summary>
        /// Called by the download thread when the job ends: stops the progress bar and enables
        /// the buttons again.
        /// </summary>
        public void inform_on_proc_end()
        {
            if (this.InvokeRequired)
            {
                // Re-enters on the UI thread and returns, so the lines below only ever run there.
                this.BeginInvoke((MethodInvoker)(() => inform_on_proc_end()));
                return;
            }
            progressBarEx1.Visible = false;
            button1.Enabled = true;
            button2.Enabled = true;
        }

        /// <summary>
        /// The bar is a marquee and starts hidden; the tests expect it hidden again after every
        /// job.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button2 = new Button();
            this.progressBarEx1 = new ProgressBarEx();
            this.textBox1 = new TextBox();
            this.SuspendLayout();
            this.Size = new Size(572, 315);
            // 
            // button1
            // 
            this.button1.Location = new Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new Size(270, 30);
            this.button1.Text = "Download KVMConfig installer";
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new Point(290, 12);
            this.button2.Name = "button2";
            this.button2.Size = new Size(270, 30);
            this.button2.Text = "Download KVMSuite installer";
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // progressBarEx1
            // 
            this.progressBarEx1.Location = new Point(12, 50);
            this.progressBarEx1.Name = "progressBarEx1";
            this.progressBarEx1.Size = new Size(548, 23);
            this.progressBarEx1.Style = ProgressBarStyle.Marquee;
            this.progressBarEx1.Visible = false;
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(12, 81);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(548, 222);
            // 
            // DL_0_Main
            // 
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.progressBarEx1);
            this.Controls.Add(this.textBox1);
            this.Name = "DL_0_Main";
            this.ResumeLayout(false);
        }
    }
}
