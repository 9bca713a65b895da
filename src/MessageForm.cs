/*
 * Small fixed dialog with nick and e-mail boxes. Its Send button copies both texts into Program's
 * static fields and closes it. Closing it any other way leaves those fields as they were.
 */
using System;
using System.Windows.Forms;

namespace yuc
{
    /// <summary>
    /// Asked before the log is sent: the nick and e-mail that Main writes to the log.
    /// </summary>
    public class MessageForm : System.Windows.Forms.Form
    {
        private Label nickLabel;
        private TextBox nickBox;
        private Label emailLabel;
        private TextBox emailBox;
        private Button okButton;

        public MessageForm()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Program.msgNick = nickBox.Text;
            Program.msgEmail = emailBox.Text;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.nickLabel = new System.Windows.Forms.Label();
            this.nickBox = new System.Windows.Forms.TextBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // nickLabel
            // 
            this.nickLabel.Location = new System.Drawing.Point(3, 9);
            this.nickLabel.Name = "nickLabel";
            this.nickLabel.Size = new System.Drawing.Size(60, 20);
            this.nickLabel.Text = "Nick:";
            // 
            // nickBox
            // 
            this.nickBox.Location = new System.Drawing.Point(66, 6);
            this.nickBox.Name = "nickBox";
            this.nickBox.Size = new System.Drawing.Size(160, 20);
            this.nickBox.TabIndex = 1;
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(3, 35);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(60, 20);
            this.emailLabel.Text = "E-mail:";
            // 
            // emailBox
            // 
            this.emailBox.Location = new System.Drawing.Point(66, 32);
            this.emailBox.Name = "emailBox";
            this.emailBox.Size = new System.Drawing.Size(160, 20);
            this.emailBox.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(3, 60);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(223, 28);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "Send";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // MessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(230, 92);
            this.Controls.Add(this.nickLabel);
            this.Controls.Add(this.nickBox);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.emailBox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "YUC - Send log";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
