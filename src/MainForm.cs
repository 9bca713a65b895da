using System;
using System.Windows.Forms;

namespace yuc
{
    /// <summary>
    /// Progress window. It runs its message loop on its own thread (MainMenu.LoadMainForm) and shows
    /// the status text that Main and Methods push through MainMenu.f.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        internal Label messageLabel;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Messages set before the window opened are not lost: it opens with the latest one.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            messageLabel.Text = Program._message;
        }

        /// <summary>
        /// Called from Main's thread, so the change is handed to the window's own thread once the
        /// window exists.
        /// </summary>
        public void ChangeLabelText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(ChangeLabelText), text);
                return;
            }
            messageLabel.Text = text;
        }

        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 9);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(300, 40);
            this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 58);
            this.Controls.Add(this.messageLabel);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "YUC - Progress";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }
    }
}
