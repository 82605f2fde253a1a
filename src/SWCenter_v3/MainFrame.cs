using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SWCenter_v3
{
    /// <summary>
    /// The main window: the Update and Download pages above the program's log.
    /// </summary>
    public class MainFrame : Form
    {
        public UP_0_Main _update_frame_0;
        public DL_0_Main _download_frame_0;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TextBox textBox1;
        /// <summary>For each log box, the lines from other threads that wait for the UI thread.</summary>
        private static readonly Dictionary<TextBox, StringBuilder> _waiting_lines = new Dictionary<TextBox, StringBuilder>();
        /// <summary>The log boxes that AppendText has scrolled since their Text was last set.</summary>
        private static readonly HashSet<TextBox> _scrolled_logs = new HashSet<TextBox>();

        public MainFrame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends a line to the log; callable from any thread.
        /// </summary>
        public void set_status(string msg)
        {
            append_line(textBox1, msg);
        }

        /// <summary>
        /// Appends a line to a log box from any thread. Lines from another thread are moved onto
        /// the UI thread and added without scrolling: the download thread pumps messages itself,
        /// and under Mono a scrolling AppendText racing with it can hang the UI thread. Setting the
        /// Text of a log that AppendText scrolled moves it back to its top, so that set is waited
        /// for. Lines that come while earlier ones still wait for the UI thread are added with
        /// them, so that the log's Text, which Mono lays out anew each time it is set, is set once
        /// per batch.
        /// </summary>
        internal static void append_line(TextBox log, string msg)
        {
            if (!log.InvokeRequired)
            {
                log.AppendText(msg + Environment.NewLine);
                lock (_waiting_lines)
                    _scrolled_logs.Add(log);
                return;
            }
            bool scrolled;
            lock (_waiting_lines)
            {
                StringBuilder waiting;
                bool queued = _waiting_lines.TryGetValue(log, out waiting);
                if (!queued)
                    _waiting_lines[log] = waiting = new StringBuilder();
                waiting.Append(msg + Environment.NewLine);
                if (queued)
                    return;
                scrolled = _scrolled_logs.Remove(log);
            }
            MethodInvoker add_waiting = () =>
            {
                string lines;
                lock (_waiting_lines)
                {
                    lines = _waiting_lines[log].ToString();
                    _waiting_lines.Remove(log);
                }
                log.Text += lines;
            };
            if (scrolled)
                log.Invoke(add_waiting);
            else
                log.BeginInvoke(add_waiting);
        }

        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this._update_frame_0 = new UP_0_Main();
            this._download_frame_0 = new DL_0_Main();
            this.textBox1 = new TextBox();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this._update_frame_0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "Update";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this._download_frame_0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = "Download";
            // 
            // _update_frame_0
            // 
            this._update_frame_0.Dock = DockStyle.Fill;
            this._update_frame_0.Name = "_update_frame_0";
            // 
            // _download_frame_0
            // 
            this._download_frame_0.Dock = DockStyle.Fill;
            this._download_frame_0.Name = "_download_frame_0";
            // 
            // textBox1
            // 
            this.textBox1.Dock = DockStyle.Bottom;
            this.textBox1.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(584, 120);
            // 
            // MainFrame
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 461);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.textBox1);
            this.Name = "MainFrame";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SW Center";
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
