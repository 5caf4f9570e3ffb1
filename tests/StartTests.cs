/*
 * Checks what the main window sets up at start: the service addresses come from URLpointer.txt in
 * common application data or else from a default, the question button shows a version box, and the
 * sign-up link is handed to the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TranSyncDesktop.Tests
{
    public class StartTests
    {
        [Fact]
        public void ServiceUrlComesFromUrlPointerFileElseTheDefault()
        {
            string pointer = Path.Combine(Harness.CommonData, "URLpointer.txt");
            // "/fetch" and "/post" are added to the base in the file, and the trailing newline
            // does not appear in the results.
            File.WriteAllText(pointer, "http://127.0.0.1:8766/deviceevents\n");
            frmTranSyncDesktop frm = Harness.Open();
            // The addresses are already set once Open returns, and the fields can still be read
            // after Close.
            frm.Close();
            Assert.Equal("http://127.0.0.1:8766/deviceevents/fetch", Harness.Get<string>(frm, "strAPIGet"));
            Assert.Equal("http://127.0.0.1:8766/deviceevents/post", Harness.Get<string>(frm, "strAPIPost"));

            // Without the pointer file, the default base address is used.
            File.Delete(pointer);
            frm = Harness.Open();
            frm.Close();
            Assert.Equal("https://api.compliance-portal.example/deviceevents/fetch", Harness.Get<string>(frm, "strAPIGet"));
        }

        [Fact]
        public void QuestionButtonShowsTheVersionBox()
        {
            frmTranSyncDesktop frm = Harness.Open();
            string shown = null;
            // Click<Form> answers the first modal form it finds and reads the box's text from its
            // msgbox_text field.
            Harness.Click<Form>(frm, "buttonVersion", box =>
            {
                shown = Harness.Get<string>(box, "msgbox_text");
                box.Close();
            });
            frm.Close();
            Assert.Equal("Transync Desktop Version 2.1.2", shown);
        }

        [Fact]
        public void SignUpLinkHandsTheSignUpPageToTheShell()
        {
            // The browser stand-in goes where Debian's Mono 6.8 looks for the URL (see stubs/browser.sh).
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string browser = Path.Combine(dir, Harness.Res("SignUp"));
            string opened = Path.Combine(Path.GetTempPath(), "opened-urls.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            File.Copy(Path.Combine(Harness.Stubs, "browser.sh"), browser);
            Process.Start("chmod", "+x " + browser).WaitForExit();
            // Any earlier output is removed so that PumpUntil waits for the line from this click.
            File.Delete(opened);
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            frmTranSyncDesktop frm = Harness.Open();
            try
            {
                LinkLabel link = Harness.Get<LinkLabel>(frm, "linkLabel1");
                // OnLinkClicked is protected, so it is invoked by reflection with the first link,
                // raising LinkClicked as a user's click would.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                Assert.True(Harness.PumpUntil(() => File.Exists(opened) && File.ReadAllText(opened) != ""));
                Assert.Equal(browser + "\n", File.ReadAllText(opened));
            }
            finally
            {
                frm.Close();
                // The working directory is restored before the temporary directory is deleted.
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }
    }
}
