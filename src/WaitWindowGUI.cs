/*
 * Shows a borderless wait window while work runs, either as its own centred top-level window or
 * docked to fill a host control when the owning WaitWindowService has a Parent. Showing the window
 * starts the work through the service, and other threads can update the prompt through SetMessage
 * or finish through Complete, both of which run on the UI thread. The close image, shown only when
 * closing is allowed, ends the service and marks the result as Cancel, which makes FormClosed ask
 * the service to roll back. Prompt text is hard-wrapped by counting characters before the label is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace TORREBEX.WPF.UpdateManager
{
    internal partial class WaitWindowGUI : Form
    {
        /// <summary>
        /// Owning service; its Parent decides embedding, and its Start, End and RollBack methods
        /// are driven from this window's events.
        /// </summary>
        WaitWindowService _Parent;

        public WaitWindowGUI(WaitWindowService parent,bool canClose)
        {
            InitializeComponent();//调用设计器生成的代码
            _Parent = parent;

            this.Text = Properties.Resources.WaitingMsg;

            Opacity = 0.9;
            CanClose = canClose;//是否可以关闭
            if (!CanClose)
            {
                // Without the close image the window is made 20 pixels shorter.
                this.Size = new Size(this.Size.Width, this.Size.Height - 20);
            }

            if (_Parent.Parent == null)
            {
                this.TopLevel = true;
                this.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                this.TopLevel = false;
                // Embedding requires TopLevel to be false before the form can be added to another
                // control's Controls.
                _Parent.Parent.Controls.Add(this);
                this.Dock = DockStyle.Fill;
                this.BringToFront();

                // Leaves 34 pixels of the host's width for the rest of the layout.
                lblPrompt.Width = _Parent.Parent.Width - 34;
                hsPanelMain.BorderStyle = BorderStyle.None;
                hsPanelMain.BackColor = Color.WhiteSmoke;
            }

            this.hsPanelMain.Paint += hsPanelMain_Paint;
        }

        private void hsPanelMain_Paint(object sender, PaintEventArgs e)
        {
            // Draws the raised border using the form's client rectangle, not the panel's bounds.
            ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.Raised);
        }

        /// <summary>
        /// Win32 style accessors used by the Load handler.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr window, int index, int value);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr window, int index);

        internal bool CanClose { get; set; }
        private string dataText = "";
        /// <summary>
        /// Hides Form.Text with a setter only, so assignments inside this class, the constructor's
        /// included, go through SetText instead of changing the window caption.
        /// </summary>
        internal string Text
        {
            set
            {
                dataText = value;
                SetText(dataText);
            }
        }

        /// <summary>
        /// 设置文本并重置窗体高度
        /// </summary>
        /// <param name="data"></param>
        internal void SetText(string data)
        {
            lblPrompt.Text = data;
            // GetHeight also replaces the label text with its wrapped form; 56 is a limit in
            // character units, where a character above code 255 counts as two.
            int height = GetHeight(data, 56, lblPrompt);
            int nHeight = height > minHeight ? height : minHeight;
        }

        int minHeight = 37;

        private void lblPrompt_TextChanged(object sender, EventArgs e)
        {
        }

        private void lblPrompt_DoubleClick(object sender, EventArgs e)
        {
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.Cursor = Cursors.WaitCursor;
            // Work starts only after the window is first shown, so the wait window is visible
            // before the work begins.
            _Parent.Start();
        }
        internal void SetMessage(string message)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has applied the message.
                this.Invoke(new Action<string>(SetMessage), message);
            }
            else
            {
                // A null first clears the label; GetHeight returns the label's current height for
                // null without measuring.
                this.Text = null;

                this.Text = message;

                // Refresh repaints immediately so the new text shows even if the UI thread is kept
                // busy.
                this.Refresh();
            }
        }
        internal void Complete()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(Complete));
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                // When shown modally, setting DialogResult ends the dialog; the embedded window
                // has to be closed explicitly.
                if (_Parent.Parent != null) this.Close();
            }
        }

        private void WaitWindowGUI_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Only a Cancel result rolls back, so a window closed with any other result leaves the
            // work as it is.
            if (DialogResult == DialogResult.Cancel)
            {
                _Parent.RollBack();
            }
        }

        private void WaitWindowGUI_Load(object sender, EventArgs e)
        {
            // Index -20 selects the extended window style and 0x80 is the tool-window flag, which
            // keeps this window off the taskbar. The other extended style bits, such as the
            // layered flag that Opacity needs, are kept.
            SetWindowLong(this.Handle, -20, GetWindowLong(this.Handle, -20) | 0x00000080);
        }

        private void hsPicClose_Click(object sender, EventArgs e)
        {
            if (CanClose)
            {
                // End runs before the result becomes Cancel, so the service is stopped before
                // FormClosed calls RollBack.
                _Parent.End();
                this.DialogResult = DialogResult.Cancel;
                if (_Parent.Parent != null) this.Close();
            }
        }

        private void hsPicClose_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void hsPicClose_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
        }

        /// <summary>   
        /// 判断是否中文字符，中文字符长度为2，英文为1   
        /// </summary>   
        /// <param name="c"></param>   
        /// <returns></returns>   
        internal int GetLength(char c)
        {
            // A char is never negative, so any code up to 255 counts as 1 and everything else as
            // 2.
            if (c >= 0 && c <= 255)
            {
                return 1;
            }
            return 2;
        }
        /// <summary>
        /// 根据文字计算窗体的高度
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="width">宽度</param>
        /// <param name="ctrl">控件</param>
        /// <returns></returns>
        internal int GetHeight(string text, int width, Control ctrl)
        {
            if (text == null)
            {
                return ctrl.Height;
            }
            else
            {
                using (Graphics g = ctrl.CreateGraphics())
                {
                    string wtext = "a";
                    string ctext = "张";

                    float wwidth = g.MeasureString(wtext, ctrl.Font).Width;
                    float cwidth = g.MeasureString(ctext, ctrl.Font).Width;
                    float hheight = g.MeasureString(wtext, ctrl.Font).Height;

                    Dictionary<int, float> dict = new Dictionary<int, float>();
                    dict.Add(1, wwidth);
                    dict.Add(2, cwidth);

                    // Both Windows and Unix line breaks split lines, and empty lines are kept as
                    // empty entries.
                    string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    if (lines.Length == 0)
                    {
                        return ctrl.Height;
                    }

                    List<string> listLine = new List<string>();

                    foreach (string line in lines)
                    {
                        if (line == "")
                        {
                            listLine.Add(line);
                            continue;
                        }

                        float sumWidth = 0;
                        int start = 0;
                        int end = -1;
                        // When the limit is exceeded the inner loop breaks and restarts at the
                        // overflowing character. With width 56 and 60 ASCII characters, j = 56
                        // gives a sum of 57, so characters 0 to 55 form one line, and the last
                        // four follow when j = 59 sets end to the final index, which ends the
                        // loop.
                        while (end < line.Length - 1)
                        {
                            for (int j = start; j < line.Length; j++)
                            {
                                char c = line[j];
                                sumWidth += GetLength(c);

                                if (sumWidth > width)
                                {
                                    end = j - 1;
                                    // With 30 characters above code 255, the 29th brings the sum
                                    // to 58, so the first line holds 28 characters.
                                    listLine.Add(line.Substring(start, end - start + 1));
                                    start = j;
                                    sumWidth = 0;
                                    break;
                                }
                                else if (j == line.Length - 1)
                                {
                                    end = j;
                                    listLine.Add(line.Substring(start, line.Length - start));
                                }
                            }

                        }
                    }

                    // The label ends up holding the wrapped text joined with "\n", not the
                    // original text.
                    ctrl.Text = string.Join("\n", listLine);

                    float totalHeight = 0;
                    foreach (string line in listLine)
                    {
                        // Empty lines use the measured height of a single "a", since measuring an
                        // empty string would add no height.
                        if (line == "") totalHeight += hheight;
                        else totalHeight += g.MeasureString(line, ctrl.Font).Height;

                    }

                    // Rounds up so that a fractional last line still fits.
                    return (int)Math.Ceiling(totalHeight);
                }
            }
        }
    }
}
