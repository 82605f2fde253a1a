/*
 * Shows a borderless modal message box with a text label and two buttons whose captions come from
 * the constructor. The constructors store the message and captions in fields, and the Load handler
 * copies them onto the controls. The first button closes with OK, or Yes when built as a yes/no
 * box; the second gives Cancel or No, and Escape closes with whatever DialogResult is already set.
 * Pressing the left button in the top 25 pixels drags the window, since it has no title bar.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using KVMComponents.Controls;
using SWCenter_v3.Properties;
using System.Drawing;

/* KVMComponent Custom Dialog Box */

namespace KVMComponents.Dialogs
{
    public class GDialogBox : Form
    {
        // 2021-04-08 / Controllable Dialog Box Titlebar
        public const int WM_NCLBUTTONDOWN = 0xA1;
        /// <summary>
        /// Sent as wParam with WM_NCLBUTTONDOWN so Windows treats a client-area press as a press on
        /// the caption and starts a window move.
        /// </summary>
        public const int HT_CAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        private System.ComponentModel.IContainer components;
        private Label label1;
        private GlassButton glassButton1;
        private GlassButton glassButton2;

        /// <summary>
        /// Esc 키누르면 종료됨
        /// </summary>
        private void key_down_event(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// These defaults are replaced by each constructor before Load copies them onto the
        /// buttons.
        /// </summary>
        string OK = "OK";
        string Cancel = "Cancel";

        #region constructor
        /// <summary>
        /// Builds an OK/Cancel box, so YesNoDialog stays false and the buttons yield
        /// DialogResult.OK and DialogResult.Cancel.
        /// </summary>
        public GDialogBox(string msg, string y = "OK", string n = "Cancel")
        {
            InitializeComponent();

            Message = msg;
            OK = y;
            Cancel = n;

            // Runs after InitializeComponent, so it overrides the CenterParent set there.
            this.StartPosition = FormStartPosition.CenterScreen;


            // Handlers go on the form and both buttons because a focused button receives the key
            // press instead of the form.
            this.KeyDown += new KeyEventHandler(key_down_event);
            glassButton1.KeyDown += new KeyEventHandler(key_down_event);
            glassButton2.KeyDown += new KeyEventHandler(key_down_event);

            // 2021-04-08
            this.MouseDown += new MouseEventHandler(program_move_event);
        }

        /// <summary>
        /// Same as the first constructor, except that yes_no picks Yes/No results and the default
        /// captions are Yes and No.
        /// </summary>
        public GDialogBox(string msg, bool yes_no, string y = "Yes", string n = "No")
        {
            InitializeComponent();

            Message = msg;
            OK = y;
            Cancel = n;

            YesNoDialog = yes_no;

            this.StartPosition = FormStartPosition.CenterScreen;


            this.KeyDown += new KeyEventHandler(key_down_event);
            glassButton1.KeyDown += new KeyEventHandler(key_down_event);
            glassButton2.KeyDown += new KeyEventHandler(key_down_event);

            // 2021-04-08
            this.MouseDown += new MouseEventHandler(program_move_event);
        }
        #endregion

        #region text requesting
        private string Message;
        #endregion

        // 2021-08-12
        private bool YesNoDialog = false;


        /// <summary>
        /// Invoke runs the copy on the form's own thread.
        /// </summary>
        private void DialogBox_Load(object sender, EventArgs e)
        {
            // 2021-08-13 / Thread Safe
            this.Invoke((MethodInvoker)(() =>
            {
                label1.Text = this.Message;

                glassButton1.Text = this.OK;
                glassButton2.Text = this.Cancel;
            }));
        }

        // - Dialog 액력을 위해서 (Thread Safe?)
        public DialogResult ShowDialogBox(Form parent)
        {
            // Stays Cancel when parent is null, so nothing is shown and Cancel is returned.
            DialogResult r = DialogResult.Cancel;


            if (parent != null)
            {
                // Thread Safe
                parent.Invoke((MethodInvoker)(() =>
                {
                    // ShowDialog blocks until the box closes, and the closure captures its result.
                    r = this.ShowDialog(parent);
                }));
            }

            return r;
        }


        // 2021-04-08 / Controllable Dialog Box Titlebar
        public void program_move_event(Object sender, MouseEventArgs e)
        {
            try
            {
                // 2021-04-08
                if (e.Button == MouseButtons.Left)
                {
                    // Only y from 0 to 25 acts as a title bar, so a press at y = 30 does nothing.
                    if (e.Y >= 0 && e.Y <= 25)
                    {
                        // Capture is released first so the caption press sent next can start the
                        // system move loop; any exception here is swallowed.
                        ReleaseCapture();
                        SendMessage(Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
        }

        // Event Handler (Button #1)
        private void glassButton1_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form already ends ShowDialog, and Close is called as
            // well.
            if (this.YesNoDialog == false)
                this.DialogResult = DialogResult.OK;
            else
                this.DialogResult = DialogResult.Yes;

            // 2021-08-13 / Thread Safe UI
            this.Invoke((MethodInvoker)(() =>
            {
                Close();
            }));
        }

        // Event Handler (Button #2)
        private void glassButton2_Click(object sender, EventArgs e)
        {
            if (this.YesNoDialog == false)
                this.DialogResult = DialogResult.Cancel;
            else
                this.DialogResult = DialogResult.No;

            // 2021-08-13 / Thread Safe UI
            this.Invoke((MethodInvoker)(() =>
            {
                Close();
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the label and two buttons at fixed positions on a 296 by 157 borderless client
        /// area; the placeholder texts are overwritten in Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.glassButton1 = new GlassButton();
            this.glassButton2 = new GlassButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.label1.Location = new Point(12, 35);
            this.label1.Name = "label1";
            this.label1.Size = new Size(270, 71);
            this.label1.TabIndex = 1;
            this.label1.Text = "NaN";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // glassButton1
            // 
            this.glassButton1.BackColor = Color.FromArgb(100, 100, 100);
            this.glassButton1.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.glassButton1.ForeColor = Color.Black;
            this.glassButton1.Location = new Point(70, 121);
            this.glassButton1.Name = "glassButton1";
            this.glassButton1.Size = new Size(75, 25);
            this.glassButton1.TabIndex = 3;
            this.glassButton1.Text = "OK";
            this.glassButton1.Click += new EventHandler(this.glassButton1_Click);
            // 
            // glassButton2
            // 
            this.glassButton2.BackColor = Color.FromArgb(100, 100, 100);
            this.glassButton2.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.glassButton2.ForeColor = Color.Black;
            this.glassButton2.Location = new Point(151, 121);
            this.glassButton2.Name = "glassButton2";
            this.glassButton2.Size = new Size(75, 25);
            this.glassButton2.TabIndex = 4;
            this.glassButton2.Text = "Cancel";
            this.glassButton2.Click += new EventHandler(this.glassButton2_Click);
            // 
            // GDialogBox
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = Resources.bg_info_sub_v2;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(296, 157);
            this.ControlBox = false;
            this.Controls.Add(this.glassButton2);
            this.Controls.Add(this.glassButton1);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GDialogBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "InfoBox";
            this.Load += new EventHandler(this.DialogBox_Load);
            this.ResumeLayout(false);
        }
    }
}
