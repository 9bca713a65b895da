/*
 * Shows the options dialog that runs before cleaning, and owns the progress window shown while
 * cleaning runs. Each checkbox handler copies its box's state into a static field of Program. Load
 * copies those fields back into the boxes, so switches parsed earlier appear pre-checked. The
 * start button opens the progress window through f and lets the dialog close normally; closing it
 * any other way ends the process. After that, Program sets Program._message and calls f for each
 * step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;

namespace yuc
{
    public class MainMenu : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private CheckBox VideoCheckBox;
        private CheckBox RescanBox;
        private CheckBox silentModeBox;
        private CheckBox SendMessageBox;
        /// <summary>
        /// Set by LoadMainForm on the window thread; while it is still null, f treats the window as
        /// not yet built.
        /// </summary>
        public static MainForm newMainForm;
        /// <summary>
        /// Nothing here resets it, so f can start at most one window thread.
        /// </summary>
        private static Thread threadFprog;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private CheckBox createRestoreBox;
        private Label label1;
        private Button startButton;

        public MainMenu()
        {
            InitializeComponent();
        }

        private void MainMenu_Load(object sender, EventArgs e)
        {
            // Setting CheckState raises CheckedChanged, so each handler below writes the same
            // value back into Program. Silent mode is not restored here.
            if (Program.rescan)
            {
                RescanBox.CheckState = CheckState.Checked;
            }
            if (Program.checkCards)
            {
                VideoCheckBox.CheckState = CheckState.Checked;
            }
            if (Program.createRestorePoint)
            {
                createRestoreBox.CheckState = CheckState.Checked;
            }
            // Each tooltip appears after one second, stays for five, and reappears after half a
            // second when the pointer moves between controls.
            ToolTip rescanToolTip = new ToolTip();
            rescanToolTip.AutoPopDelay = 5000;
            rescanToolTip.InitialDelay = 1000;
            rescanToolTip.ReshowDelay = 500;
            rescanToolTip.SetToolTip(RescanBox,
            "WARNING: DANGEROUS! DO NOT USE UNTIL YOU ARE SURE WHAT YOU ARE DOING!\r\nWill force Windows to rescan for PnP devices, eliminating the need for second reboot");

            ToolTip VideoToolTip = new ToolTip();
            VideoToolTip.AutoPopDelay = 5000;
            VideoToolTip.InitialDelay = 1000;
            VideoToolTip.ReshowDelay = 500;
            VideoToolTip.SetToolTip(VideoCheckBox, "Check the number of videocards");

            ToolTip silentModeToolTip = new ToolTip();
            silentModeToolTip.AutoPopDelay = 5000;
            silentModeToolTip.InitialDelay = 1000;
            silentModeToolTip.ReshowDelay = 500;
            silentModeToolTip.SetToolTip(silentModeBox, "No messageboxes or forms will be shown. Ideal for \"black screen deinstallation\"");

            ToolTip createRestoreToolTip = new ToolTip();
            createRestoreToolTip.AutoPopDelay = 5000;
            createRestoreToolTip.InitialDelay = 1000;
            createRestoreToolTip.ReshowDelay = 500;
            createRestoreToolTip.SetToolTip(createRestoreBox, "Creates restore point before cleaning.");

            ToolTip SendMessageToolTip = new ToolTip();
            SendMessageToolTip.AutoPopDelay = 5000;
            SendMessageToolTip.InitialDelay = 1000;
            SendMessageToolTip.ReshowDelay = 500;
            SendMessageToolTip.SetToolTip(SendMessageBox, "Send a message in full-auto mode.");
        }

        private void VideoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (VideoCheckBox.CheckState == CheckState.Checked)
            {
                Program.checkCards = true;
            }
            else
            {
                Program.checkCards = false;
            }
        }

        private void RescanBox_CheckedChanged(object sender, EventArgs e)
        {
            if (RescanBox.CheckState == CheckState.Checked)
            {
                Program.rescan = true;
            }
            else 
            {
                Program.rescan = false;
            }
        }

        private void MainMenu_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The start button sets this flag before it calls Close, so closing from there lets
            // ShowDialog return to Main. Closing by any other route ends the whole process with
            // code 0, before any cleaning step.
            if (Program.exitedThroughStartButton) return;
            Environment.Exit(0);
        }

        private void silentModeBox_CheckedChanged(object sender, EventArgs e)
        {
            // Turning silent mode on forces sending on and enables the send box so it can be
            // unchecked. Turning it off disables the box again, while sendMessage stays "true".
            if (silentModeBox.CheckState == CheckState.Checked)
            {
                Program.silentMode = true;
                Program.sendMessage = "true";
                SendMessageBox.CheckState = CheckState.Checked;
                SendMessageBox.Enabled = true;
            }
            else
            {
                Program.silentMode = false;
                Program.sendMessage = "true";
                SendMessageBox.Enabled = false;
            }
        }

        private void createRestoreBox_CheckedChanged(object sender, EventArgs e)
        {
            if (createRestoreBox.CheckState == CheckState.Checked)
            {
                Program.createRestorePoint = true;
            }
            else
            {
                Program.createRestorePoint = false;
            }
        }

        private void SendMessageBox_CheckedChanged(object sender, EventArgs e)
        {
            // sendMessage is a string with three values: "Undefined", "true" or "false". Program
            // treats "Undefined" like "true" when deciding whether to mail the log.
            if (SendMessageBox.CheckState == CheckState.Checked)
            {
                Program.sendMessage = "true";
            }
            else
            {
                Program.sendMessage = "false";
            }
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // The flag must be set before Close, or the FormClosing handler would exit the
            // process. f starts the progress window unless silent mode is on.
            Program.exitedThroughStartButton = true;
            f();
            this.Close();
        }

        /// <summary>
        /// Pushes Program._message to the progress window and does nothing in silent mode. The first
        /// call starts the one background thread that opens the window; calls made before
        /// newMainForm is set on that thread start no other, and the window opens with the latest
        /// message.
        /// </summary>
        public void f()
        {
            if (!Program.silentMode)
            {
                if (newMainForm != null)
                {
                    newMainForm.ChangeLabelText(Program._message);
                }
                else if (threadFprog == null)
                {
                    threadFprog = new Thread(new ThreadStart(this.LoadMainForm));
                    // A background thread does not keep the process alive, so the window goes away
                    // when Main's thread finishes or Environment.Exit runs.
                    threadFprog.IsBackground = true;
                    threadFprog.Start();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainMenu));
            this.VideoCheckBox = new System.Windows.Forms.CheckBox();
            this.RescanBox = new System.Windows.Forms.CheckBox();
            this.silentModeBox = new System.Windows.Forms.CheckBox();
            this.SendMessageBox = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.createRestoreBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.startButton = new System.Windows.Forms.Button();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // VideoCheckBox
            // 
            this.VideoCheckBox.AutoSize = true;
            this.VideoCheckBox.Location = new System.Drawing.Point(6, 19);
            this.VideoCheckBox.Name = "VideoCheckBox";
            this.VideoCheckBox.Size = new System.Drawing.Size(162, 17);
            this.VideoCheckBox.TabIndex = 1;
            this.VideoCheckBox.Text = "Check number of videocards";
            this.VideoCheckBox.UseVisualStyleBackColor = true;
            this.VideoCheckBox.CheckedChanged += new System.EventHandler(this.VideoCheckBox_CheckedChanged);
            // 
            // RescanBox
            // 
            this.RescanBox.AutoSize = true;
            this.RescanBox.Location = new System.Drawing.Point(6, 65);
            this.RescanBox.Name = "RescanBox";
            this.RescanBox.Size = new System.Drawing.Size(63, 17);
            this.RescanBox.TabIndex = 2;
            this.RescanBox.Text = "Rescan";
            this.RescanBox.UseVisualStyleBackColor = true;
            this.RescanBox.CheckedChanged += new System.EventHandler(this.RescanBox_CheckedChanged);
            // 
            // silentModeBox
            // 
            this.silentModeBox.AutoSize = true;
            this.silentModeBox.Location = new System.Drawing.Point(6, 19);
            this.silentModeBox.Name = "silentModeBox";
            this.silentModeBox.Size = new System.Drawing.Size(82, 17);
            this.silentModeBox.TabIndex = 5;
            this.silentModeBox.Text = "Silent Mode";
            this.silentModeBox.UseVisualStyleBackColor = true;
            this.silentModeBox.CheckedChanged += new System.EventHandler(this.silentModeBox_CheckedChanged);
            // 
            // SendMessageBox
            // 
            this.SendMessageBox.AutoSize = true;
            this.SendMessageBox.Checked = true;
            this.SendMessageBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SendMessageBox.Enabled = false;
            this.SendMessageBox.Location = new System.Drawing.Point(6, 40);
            this.SendMessageBox.Name = "SendMessageBox";
            this.SendMessageBox.Size = new System.Drawing.Size(96, 17);
            this.SendMessageBox.TabIndex = 3;
            this.SendMessageBox.Text = "Send message";
            this.SendMessageBox.UseVisualStyleBackColor = true;
            this.SendMessageBox.CheckedChanged += new System.EventHandler(this.SendMessageBox_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.silentModeBox);
            this.groupBox2.Controls.Add(this.SendMessageBox);
            this.groupBox2.Location = new System.Drawing.Point(3, 35);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(186, 69);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Silent mode options";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.RescanBox);
            this.groupBox3.Controls.Add(this.createRestoreBox);
            this.groupBox3.Controls.Add(this.VideoCheckBox);
            this.groupBox3.Location = new System.Drawing.Point(3, 110);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(186, 90);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Miscelanous";
            // 
            // createRestoreBox
            // 
            this.createRestoreBox.AutoSize = true;
            this.createRestoreBox.Location = new System.Drawing.Point(6, 42);
            this.createRestoreBox.Name = "createRestoreBox";
            this.createRestoreBox.Size = new System.Drawing.Size(118, 17);
            this.createRestoreBox.TabIndex = 2;
            this.createRestoreBox.Text = "Create restore point";
            this.createRestoreBox.UseVisualStyleBackColor = true;
            this.createRestoreBox.CheckedChanged += new System.EventHandler(this.createRestoreBox_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(189, 23);
            this.label1.TabIndex = 10;
            this.label1.Text = "Pick options and hit the big button.";
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(3, 206);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(186, 28);
            this.startButton.TabIndex = 11;
            this.startButton.Text = "Clean my system!";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // MainMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(192, 236);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainMenu";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "YUC - Main Menu";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainMenu_FormClosing);
            this.Load += new System.EventHandler(this.MainMenu_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Runs on threadFprog. ShowDialog runs its own message loop there, so the window keeps
        /// responding while Main works on its own thread.
        /// </summary>
        public void LoadMainForm()
        {
            newMainForm = new MainForm();
            newMainForm.ShowDialog();
        }

        #endregion
    } 
}
