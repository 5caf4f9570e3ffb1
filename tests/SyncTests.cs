using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TranSyncDesktop.Tests
{
    /// <summary>
    /// Each test reads the device stand-in, then syncs to a fresh copy of the service stand-in's data.
    /// </summary>
    public class SyncTests : IDisposable
    {
        const string Email = "patient@example.com";
        readonly string data = Harness.Copy("service.json");
        readonly Process service;
        readonly Process device;

        public SyncTests()
        {
            // The first sync expects an empty prefilled email, so any file left by an earlier run
            // is removed.
            File.Delete(Path.Combine(Harness.CommonData, "C2CResources.resx"));
            File.WriteAllText(Path.Combine(Harness.CommonData, "URLpointer.txt"), "http://127.0.0.1:" + Harness.Port + "/deviceevents");
            service = Harness.Start("compliance_service.py", Harness.Port.ToString(), data);
            device = Harness.Start("cpap_device.py", Path.Combine(Harness.Stubs, "device.json"));
        }

        public void Dispose()
        {
            Harness.Stop(service);
            Harness.Stop(device);
            File.Delete(data);
        }

        static frmTranSyncDesktop ReadDevice()
        {
            frmTranSyncDesktop frm = Harness.Open();
            // An enabled Sync button shows that the device read has finished.
            Assert.True(Harness.PumpUntil(() => Harness.Get<Button>(frm, "cmdSync").Enabled));
            return frm;
        }

        /// <summary>Clicks Sync and answers the email prompt (null: Cancel); returns what it was prefilled with.</summary>
        static string Sync(frmTranSyncDesktop frm, string email)
        {
            // The prefilled text is captured before the answer overwrites it.
            string prefilled = null;
            Harness.Click<frmEmailPrompt>(frm, "cmdSync", prompt =>
            {
                prefilled = prompt.txtEmail.Text;
                // A null email answers with Cancel instead of OK.
                if (email == null)
                {
                    ((Button)prompt.CancelButton).PerformClick();
                    return;
                }
                prompt.txtEmail.Text = email;
                ((Button)prompt.AcceptButton).PerformClick();
            });
            return prefilled;
        }

        string[] Stored()
        {
            JToken events = JObject.Parse(File.ReadAllText(data))["events"]["TS2100457"];
            // The service keeps events per serial number under "events"; a missing key counts as
            // none stored.
            return events == null ? new string[0] : events.ToObject<string[]>();
        }

        [Fact]
        public void SyncPostsEveryNewEventOnceAndFinishCloses()
        {
            frmTranSyncDesktop frm = ReadDevice();
            // Device-node changes that arrive while the sync runs leave it to finish.
            Label status = Harness.Get<Label>(frm, "lblWhatsHappening2");
            // Two device-node changes are played in when the connectivity check starts, and the
            // sync is still expected to post everything.
            status.TextChanged += (s, e) =>
            {
                if (status.Text == "Confirming Internet connectivity...")
                {
                    Harness.DeviceChanged(frm);
                    Harness.DeviceChanged(frm);
                }
            };
            Assert.Equal("", Sync(frm, Email));
            // The stored events must equal the events read, in the same order.
            Assert.Equal(Harness.Get<CPAPSerialClass>(frm, "CPAPSerial").strEventData, Stored());
            Assert.StartsWith("Your data has been successfully transmitted", Harness.Status(frm));
            Assert.EndsWith("Sync completed", File.ReadAllLines(Path.Combine(Harness.CommonData, "TranSyncLog.txt")).Last());
            Button sync = Harness.Get<Button>(frm, "cmdSync");
            // After a successful sync the button reads Finish; clicking it opens no prompt, sets
            // die to 1 for Main's loop and disposes the window.
            Assert.Equal(Harness.Res("ButtonLabelFinish"), sync.Text);
            bool prompted = false;
            Harness.Click<frmEmailPrompt>(frm, "cmdSync", prompt => { prompted = true; prompt.Close(); });
            Assert.False(prompted);
            Assert.Equal(1, frm.die);
            Assert.True(frm.IsDisposed);

            // A second read and sync of the same device is prefilled with the email used before,
            // posts nothing new, and leaves the 3 events stored.
            frm = ReadDevice();
            List<string> texts = Harness.Watch(frm);
            Assert.Equal(Email, Sync(frm, Email));
            frm.Close();
            Assert.Contains("No new data to transmit", texts);
            Assert.Equal(3, Stored().Length);
        }

        [Fact]
        public void UnknownEmailStopsAtAuthenticationAndCancelStops()
        {
            frmTranSyncDesktop frm = ReadDevice();
            List<string> texts = Harness.Watch(frm);
            // An unknown address gets the server's message shown, then a status starting with
            // AuthenticationFailed, and nothing is stored.
            Sync(frm, "nobody@example.com");
            Assert.Contains("Server response: No account for this email address", texts);
            Assert.StartsWith(Harness.Res("AuthenticationFailed"), Harness.Status(frm));
            Assert.Empty(Stored());

            // Cancelling the prompt leaves "Sync cancelled" as the status and stores nothing.
            Sync(frm, null);
            frm.Close();
            Assert.Equal("Sync cancelled", Harness.Status(frm));
            Assert.Empty(Stored());
        }
    }
}
