/*
 * Paints a caption centered over a standard progress bar: after the base control handles each
 * paint message, WndProc draws the stored text in black on top.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SWCenter_v3.Controls
{
    public class ProgressBarEx : ProgressBar
    {
        private const int WmPaint = 0x000F;

        public string _text;

        protected override CreateParams CreateParams
        {
            get
            {
                var result = base.CreateParams;
                // Adds an extended style bit to the native window the control creates.
                result.ExStyle |= 0x02000000;

                return result;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            switch (m.Msg)
            {
                // Drawing after base.WndProc puts the text over the bar; Width 200 and text 60
                // wide give x = 100 - 30 = 70.
                case WmPaint:
                    using (var p = Graphics.FromHwnd(Handle))
                    using (var font = new Font("Tahoma", 8.25f, FontStyle.Regular))
                    {
                        var sf = p.MeasureString(_text, font);

                        using (var sb = new SolidBrush(Color.Black))
                        {
                            p.DrawString(_text, font, sb, Width/2 - sf.Width/2f, Height/2 - sf.Height/2f);
                        }
                    }
                    break;
            }
        }

        public void set_text(string t)
        {
            // Null or empty input keeps the previous text.
            if (!string.IsNullOrEmpty(t))
            {
                _text = t;
            }

            if (!Visible)
            {
                Visible = true;
            }
        }
    }
}
