using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TranSyncDesktop.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void TimerReadsTheDeviceAndEnablesSync()
        {
            Process device = Harness.Start("cpap_device.py", Path.Combine(Harness.Stubs, "device.json"));
            frmTranSyncDesktop frm = Harness.Open();
            try
            {
                // PumpUntil keeps the message loop turning so the timer can fire; cmdSync becoming
                // enabled marks a finished read, and the wait gives up after 10 seconds.
                Assert.True(Harness.PumpUntil(() => Harness.Get<Button>(frm, "cmdSync").Enabled));
                Assert.Equal("Device read TS2100457", frm.lblDeviceName.Text);
                Assert.Equal("Ready for data transmission", Harness.Status(frm));

                // BuildDeviceInfo is private, so it is reached by reflection; the six expected
                // numbers follow the order of the properties listed in the call.
                var info = (DeviceInfo)typeof(frmTranSyncDesktop).GetMethod("BuildDeviceInfo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(frm, null);
                Assert.Equal("TS2100457", info.SerialNumber);
                Assert.Equal(new[] { 10, 5, 15, 2, 20, 4 }, new[] { info.PrescriptionPressureGoal, info.PrescriptionMinPressure,
                    info.PrescriptionMaxPressure, info.PrescriptionEZEX, info.PrescriptionRampTime, info.PrescriptionRampPressure });
                // Each entry has the layout readAndConvertCompliance formats: year byte 26 gives
                // 2026, and usage 406 comes from the two bytes 1 and 150, as 1*256+150.
                Assert.Equal(new[] { "2026-11-28 22:20,406,9,20,3", "2026-11-29 23:30,360,10,18,2", "2026-11-30 22:45,437,10,22,1" },
                    Harness.Get<CPAPSerialClass>(frm, "CPAPSerial").strEventData);

                // A plug or unplug after the start-up read scans the ports again.
                var texts = Harness.Watch(frm);
                // No pumping follows, so the rescan and its status texts happen inside the WndProc
                // call itself.
                Harness.DeviceChanged(frm);
                Assert.Contains("Ready for data transmission", texts);
            }
            finally
            {
                frm.Close();
                Harness.Stop(device);
            }
        }

        [Fact]
        public void WithoutDeviceNoCPAPTetheredUntilADeviceNodeChangeFindsOne()
        {
            frmTranSyncDesktop frm = Harness.Open();
            Process device = null;
            try
            {
                // The expected label text is read from the form's resources instead of being
                // written here.
                Assert.True(Harness.PumpUntil(() => frm.lblDeviceName.Text == Harness.Res("NoCPAPTethered")));
                Assert.False(Harness.Get<Button>(frm, "cmdSync").Enabled);

                device = Harness.Start("cpap_device.py", Path.Combine(Harness.Stubs, "device.json"));
                Harness.DeviceChanged(frm);
                Assert.Equal("Device read TS2100457", frm.lblDeviceName.Text);
                Assert.True(Harness.Get<Button>(frm, "cmdSync").Enabled);
            }
            finally
            {
                frm.Close();
                Harness.Stop(device);
            }
        }

        [Fact]
        public void DeviceRejectingACommandInterruptsTheRead()
        {
            // No event data: the stand-in rejects CPAP_READEVENTDATAADDRESS with CPAP_CMDREJECT.
            string data = Path.GetTempFileName();
            File.WriteAllText(data, "{\"serial\": \"TS2100457\", \"pressure_goal\": 10, \"clinician_config\": [5, 15, 2, 20, 4]}");
            Process device = Harness.Start("cpap_device.py", data);
            frmTranSyncDesktop frm = Harness.Open();
            try
            {
                Assert.True(Harness.PumpUntil(() => Harness.Status(frm) == "Read interrupted. Please reconnect PAP."));
                Assert.False(Harness.Get<Button>(frm, "cmdSync").Enabled);
            }
            finally
            {
                frm.Close();
                Harness.Stop(device);
                File.Delete(data);
            }
        }
    }
}
