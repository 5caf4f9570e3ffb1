/*
 * Plain settable properties carrying a device's serial number, email, event strings and
 * prescription settings; nothing here checks or converts them.
 */
using Newtonsoft.Json;

namespace TranSyncDesktop
{
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// Events stays null until assigned, and the integer prescription values below default to
        /// zero.
        /// </summary>
        public string[] Events { get; set; }
        public int PrescriptionPressureGoal { get; set; }
        public int PrescriptionMinPressure { get; set; }
        public int PrescriptionMaxPressure { get; set; }
        public int PrescriptionEZEX { get; set; }
        public int PrescriptionRampTime { get; set; }
        public int PrescriptionRampPressure { get; set; }
    }
}
