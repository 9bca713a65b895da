/*
 * Drives the program's forms in-process. The menu's check boxes write Program's static options,
 * two progress calls open a single window, and the message form's button stores the nick and
 * e-mail. Program's fields are static and outlive each test, so the first two tests set the
 * options they rely on first and set them back at the end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace yuc.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Searches all child controls; Single throws when the name matches none or several, so a
        /// renamed control fails the test.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void MenuCheckBoxesWriteProgramOptions()
        {
            Program.silentMode = false;
            Program.sendMessage = "Undefined";
            using (MainMenu menu = new MainMenu())
            {
                CheckBox sendMessageBox = Find<CheckBox>(menu, "SendMessageBox");
                Assert.False(sendMessageBox.Enabled);

                Find<CheckBox>(menu, "silentModeBox").Checked = true;
                Assert.True(Program.silentMode);
                Assert.Equal("true", Program.sendMessage);
                Assert.True(sendMessageBox.Enabled);

                sendMessageBox.Checked = false;
                Assert.Equal("false", Program.sendMessage);

                Find<CheckBox>(menu, "RescanBox").Checked = true;
                Assert.True(Program.rescan);
                // Setting true first makes the false assignment a real change, so CheckedChanged
                // fires whatever the box's starting state.
                Find<CheckBox>(menu, "VideoCheckBox").Checked = true;
                Find<CheckBox>(menu, "VideoCheckBox").Checked = false;
                Assert.False(Program.checkCards);
                Find<CheckBox>(menu, "createRestoreBox").Checked = true;
                Find<CheckBox>(menu, "createRestoreBox").Checked = false;
                Assert.False(Program.createRestorePoint);
            }
            // Puts the shared static options back for the tests that run after this one.
            Program.rescan = false;
            Program.checkCards = true;
            Program.createRestorePoint = true;
            Program.silentMode = true;
        }

        [Fact]
        public void ProgressCallsOpenOneWindowShowingTheLastMessage()
        {
            Program.silentMode = false;
            MainMenu menu = new MainMenu();
            // Two separate menus ask for progress with different messages, yet only the window
            // kept in the static newMainForm may open.
            Program._message = "Why so serious?";
            menu.f();
            Program._message = "Creating restore point...";
            new MainMenu().f();

            Stopwatch clock = Stopwatch.StartNew();
            // The window is created on its own thread, so this polls for up to 10 seconds until
            // its handle exists.
            while (!(MainMenu.newMainForm != null && MainMenu.newMainForm.IsHandleCreated) && clock.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            // Time for a second window, if one were on its way.
            Thread.Sleep(1000);
            MainForm window = MainMenu.newMainForm;
            // Control reads must run on the window's thread, so both the label text and the
            // open-form count go through Invoke.
            string shown = (string)window.Invoke(new Func<string>(() => window.messageLabel.Text));
            int windows = (int)window.Invoke(new Func<int>(() => Application.OpenForms.OfType<MainForm>().Count()));
            window.Invoke(new Action(window.Close));
            Program.silentMode = true;

            Assert.Equal("Creating restore point...", shown);
            Assert.Equal(1, windows);
        }

        [Fact]
        public void MessageFormButtonSetsNickAndEmail()
        {
            using (MessageForm form = new MessageForm())
            {
                // PerformClick does nothing unless the button can be selected, which needs the
                // form shown.
                form.Show();
                Find<TextBox>(form, "nickBox").Text = "tester";
                Find<TextBox>(form, "emailBox").Text = "tester@example.org";
                Find<Button>(form, "okButton").PerformClick();
            }
            Assert.Equal("tester", Program.msgNick);
            Assert.Equal("tester@example.org", Program.msgEmail);
        }
    }
}
