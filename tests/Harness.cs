using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using TranSyncDesktop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TranSyncDesktop.Tests
{
    /// <summary>
    /// Runs the stand-ins of stubs/ and drives the main window as the program and its user do.
    /// </summary>
    static class Harness
    {
        public const int Port = 8766;
        public static readonly string Stubs = FindStubs();
        public static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        static Harness()
        {
            // The internet check reaches the service stand-in, as in the README's start.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
        }

        static string FindStubs()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return Path.Combine(dir, "stubs");
        }

        public static string Res(string name)
        {
            return new ResourceManager("TranSyncDesktop.Properties.Resources", typeof(frmTranSyncDesktop).Assembly).GetString(name);
        }

        /// <summary>Starts a stand-in and waits for its first line, which says it is ready.</summary>
        public static Process Start(string script, params string[] args)
        {
            var info = new ProcessStartInfo("python3", Path.Combine(Stubs, script) + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            Process p = Process.Start(info);
            p.StandardOutput.ReadLine();
            return p;
        }

        public static void Stop(Process p)
        {
            if (p == null) return;
            Process.Start("kill", p.Id.ToString()).WaitForExit();
            p.WaitForExit();
        }

        /// <summary>Copies a sample data file of stubs/ to a temporary file the test may change.</summary>
        public static string Copy(string sample)
        {
            string file = Path.GetTempFileName();
            File.Copy(Path.Combine(Stubs, sample), file, true);
            return file;
        }

        /// <summary>Opens the main window as Main does; its timer reads the device a second later.</summary>
        public static frmTranSyncDesktop Open()
        {
            var frm = new frmTranSyncDesktop();
            frm.Show();
            return frm;
        }

        public static bool PumpUntil(Func<bool> done, int ms = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static string Status(frmTranSyncDesktop frm)
        {
            return Get<Label>(frm, "lblWhatsHappening2").Text;
        }

        /// <summary>Hands the window a WM_DEVICECHANGE/DBT_DEVNODES_CHANGED message, as a plug or unplug does.</summary>
        public static void DeviceChanged(frmTranSyncDesktop frm)
        {
            object[] message = { Message.Create(frm.Handle, 0x219, (IntPtr)0x0007, IntPtr.Zero) };
            typeof(frmTranSyncDesktop).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(frm, message);
        }

        /// <summary>Every text the status line takes from now on.</summary>
        public static List<string> Watch(frmTranSyncDesktop frm)
        {
            var texts = new List<string>();
            Label label = Get<Label>(frm, "lblWhatsHappening2");
            label.TextChanged += (s, e) => texts.Add(label.Text);
            return texts;
        }

        /// <summary>
        /// Clicks a button of the window and, when a dialog of type T opens, hands it to answer,
        /// then returns once the click is done.
        /// </summary>
        public static void Click<T>(frmTranSyncDesktop frm, string button, Action<T> answer) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
            Get<Button>(frm, button).PerformClick();
            timer.Dispose();
        }
    }
}
