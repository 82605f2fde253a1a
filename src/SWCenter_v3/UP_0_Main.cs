/*
 * Runs the Update page with one row per product in _rows. On load it fills in the installed
 * versions and asks Updater.download_software_info to report server versions through
 * update_version_info. Each row's Update button carries its product in Tag. That button and
 * "Update from file" confirm with a yes/no GDialogBox, then call Updater.update_software with
 * every button disabled. Installed versions are reread afterwards.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using KVMComponents.Dialogs;

namespace SWCenter_v3
{
    /// <summary>
    /// The Update page: installed and server versions of each product, its Update button,
    /// "Update from file" and the page's log.
    /// </summary>
    public class UP_0_Main : UserControl
    {
        /// <summary>
        /// Index i here matches index i of the three arrays below and of the search_local_installs
        /// result.
        /// </summary>
        private static readonly SoftwareType[] _rows = new SoftwareType[]
        {
            SoftwareType.KVMConfig,
            SoftwareType.KVMControl,
            SoftwareType.KVMServer,
            SoftwareType.SWUpdater
        };

        /// <summary>
        /// _rows is static, so it exists before these instance arrays are sized;
        /// InitializeComponent then fills them.
        /// </summary>
        private Label[] _installed_labels = new Label[_rows.Length];
        private Label[] _server_labels = new Label[_rows.Length];
        private Button[] _update_buttons = new Button[_rows.Length];
        private Button button1;
        private TextBox textBox1;
        private Thread _thread;

        public UP_0_Main()
        {
            InitializeComponent();
        }

        private void UP_0_Main_Load(object sender, EventArgs e)
        {
            read_installed_versions();
            Updater.download_software_info(this);
        }

        private void read_installed_versions()
        {
            InstallInfo[] infos = Updater.search_local_installs();
            for (int i = 0; i < _rows.Length; i++)
            {
                // This expects infos to hold at least the four entries of _rows, in the same
                // order.
                _installed_labels[i].Text = infos[i].NOT_INSTALLED_F ? "Not installed" : infos[i].VERSION;
            }
        }

        /// <summary>
        /// Shows a server version; Undef means the server could not be read. Callable from any
        /// thread.
        /// </summary>
        public void update_version_info(SoftwareType st, string version)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks the caller until the label is set, unlike the page's set_status.
                this.Invoke((MethodInvoker)(() => update_version_info(st, version)));
                return;
            }
            for (int i = 0; i < _rows.Length; i++)
            {
                // Undef sets every row to "Unknown". KVMSuite has no row, so it changes nothing.
                if (st == SoftwareType.Undef)
                    _server_labels[i].Text = "Unknown";
                else if (_rows[i] == st)
                    _server_labels[i].Text = version;
            }
        }

        /// <summary>
        /// Appends a line to the page's log; callable from any thread.
        /// </summary>
        public void set_status(string msg)
        {
            MainFrame.append_line(textBox1, msg);
        }

        private void update_button_Click(object sender, EventArgs e)
        {
            // Tag holds the row's boxed SoftwareType, set in InitializeComponent.
            SoftwareType st = (SoftwareType)((Button)sender).Tag;
            string msg = "Update " + st.ToString() + " from the update server?\n\nRunning KVM software will be stopped.";
            // The yes/no box answers Yes, No or, on Escape, Cancel; only Yes proceeds.
            if (new GDialogBox(msg, true).ShowDialogBox(GlobalSettings.MAINFRAME) == DialogResult.Yes)
                run_update(st);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string msg = "Update from an update package (.zip)?\n\nRunning KVM software will be stopped.";
            // The package update passes KVMSuite, which has no row of its own.
            if (new GDialogBox(msg, true).ShowDialogBox(GlobalSettings.MAINFRAME) == DialogResult.Yes)
                run_update(SoftwareType.KVMSuite);
        }

        private void run_update(SoftwareType st)
        {
            set_buttons(false);
            try
            {
                Updater.update_software(st, ref _thread);
                read_installed_versions();
            }
            finally
            {
                // Runs even when the update or the reread throws, so the page never stays locked.
                set_buttons(true);
            }
        }

        private void set_buttons(bool enabled)
        {
            foreach (Button b in _update_buttons)
                b.Enabled = enabled;
            button1.Enabled = enabled;
        }

        /// <summary>
        /// Rows sit 32 px apart from y = 38; with four rows, "Update from file" lands at 38 + 4 *
        /// 32 = 166 and the log at 204. The tests find the row labels by name, such as
        /// "server_KVMConfig".
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Size = new Size(572, 315);
            Font font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.Controls.Add(new Label { Text = "Installed", Font = font, Location = new Point(130, 12), Size = new Size(110, 20) });
            this.Controls.Add(new Label { Text = "Server", Font = font, Location = new Point(250, 12), Size = new Size(110, 20) });
            for (int i = 0; i < _rows.Length; i++)
            {
                int y = 38 + i * 32;
                this.Controls.Add(new Label { Text = _rows[i].ToString(), Font = font, Location = new Point(12, y + 4), Size = new Size(110, 20) });
                this._installed_labels[i] = new Label { Name = "installed_" + _rows[i], Text = "...", Location = new Point(130, y + 4), Size = new Size(110, 20) };
                this._server_labels[i] = new Label { Name = "server_" + _rows[i], Text = "...", Location = new Point(250, y + 4), Size = new Size(110, 20) };
                this._update_buttons[i] = new Button { Name = "update_" + _rows[i], Text = "Update", Tag = _rows[i], Location = new Point(370, y), Size = new Size(90, 25) };
                this._update_buttons[i].Click += new EventHandler(this.update_button_Click);
                this.Controls.Add(this._installed_labels[i]);
                this.Controls.Add(this._server_labels[i]);
                this.Controls.Add(this._update_buttons[i]);
            }
            // 
            // button1
            // 
            this.button1 = new Button();
            this.button1.Location = new Point(370, 38 + _rows.Length * 32);
            this.button1.Name = "button1";
            this.button1.Size = new Size(180, 25);
            this.button1.Text = "Update from file";
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1 = new TextBox();
            this.textBox1.Location = new Point(12, 76 + _rows.Length * 32);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(548, 100);
            // 
            // UP_0_Main
            // 
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Name = "UP_0_Main";
            this.Load += new EventHandler(this.UP_0_Main_Load);
            this.ResumeLayout(false);
        }
    }
}
