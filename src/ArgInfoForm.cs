/*
 * Fixed-size, centred dialog whose one label holds the switch list as fixed text and whose
 * full-width button closes it; nothing here changes program state.
 */
using System;
using System.Windows.Forms;

namespace yuc
{
    /// <summary>
    /// Shown by the -? switch: each switch that Main reads, with what it does.
    /// </summary>
    public class ArgInfoForm : System.Windows.Forms.Form
    {
        private Label infoLabel;
        private Button closeButton;

        public ArgInfoForm()
        {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.infoLabel = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // infoLabel
            // 
            this.infoLabel.Location = new System.Drawing.Point(3, 9);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(480, 200);
            this.infoLabel.Text = "Switches (case is ignored, unknown ones are skipped):\r\n\r\n" +
                "-novideocheck: do not check the number of videocards\r\n" +
                "-silent: no messageboxes or forms will be shown. Ideal for \"black screen deinstallation\". " +
                "The log is not sent unless -sendmessage is given too\r\n" +
                "-sendmessage: send the log at the end\r\n" +
                "-norescanwait: do not wait for Windows to reinstall the standard drivers after a rescan\r\n" +
                "-norestorepoint: do not create a restore point before cleaning\r\n" +
                "-rescan: WARNING: DANGEROUS! Will force Windows to rescan for PnP devices, " +
                "eliminating the need for second reboot\r\n" +
                "-?: show this list";
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(3, 212);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(480, 28);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // ArgInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(486, 244);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ArgInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "YUC - Switches";
            this.ResumeLayout(false);
        }
    }
}
