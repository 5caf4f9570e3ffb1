/*
 * Holds the shared vocabulary for talking to CPAP hardware over a serial link: command and reply
 * codes as short uppercase hex-style strings, plain-text replies, keyword prefixes for provider
 * fields, a size limit, the recognised device kinds and a file name. Nothing here runs; callers
 * compare against or send these values, so the class carries no state and needs no call order.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO.Ports;
using Newtonsoft.Json;

namespace TranSyncDesktop
{
    /// <summary>
    /// All members are const, so their values are copied into every assembly that references them
    /// at build time, and changing one means rebuilding those callers too.
    /// </summary>
    public class CPAPConst
    {
		// Generic CPAP Messages
		public const String RESPONSE_OK = "OK";
		/// <summary>
		/// These plain words sit beside the two-character codes, so code that checks a reply must
		/// know which form it expects.
		/// </summary>
		public const String RESPONSE_NO = "NO";
		public const String RESPONSE_CANCEL = "CANCEL";
		public const String CPAP_NOOP = "00";	// Special "oob" get-cpap-state msg
		/// <summary>
		/// This reply differs from the next one only by a leading R, so a comparison against one
		/// will not match the other.
		/// </summary>
		public const String CPAP_RESP_OK = "55";	
		public const String CPAP_RESP_OK2 = "R55";	
		// No claim is made that any of the next ones below are correct for any hardware
        public const String CPAP_BUTTON = "1";

        // 1.5E and Transcend
        public const String CPAP_ENABLE_SERIALOUT_DATA = "49";
        /// <summary>
        /// Read and write commands often pair by the low digit, as 91 and 99 or A3 and A2, so check
        /// the whole string when adding a code.
        /// </summary>
        public const String CPAP_DISABLE_SERIALOUT_DATA = "4A";
        /// <summary>
        /// This and several later codes are three characters long, so senders cannot assume every
        /// command is two.
        /// </summary>
        public const String CPAP_RESET = "590";
        public const String CPAP_READPRESSURE = "60";
        public const String CPAP_READRPM = "61";
        public const String CPAP_READINTERNALTEMP = "63";
        public const String CPAP_FLASH = "64";
        public const String CPAP_READPRESSUREPWM = "69";
        public const String CPAP_READBATTERYVOLTAGE = "6C";
        public const String CPAP_READSTATEDATA = "6D";
        public const String CPAP_GETCHALLENGECODE = "6E";
        public const String CPAP_SENDCHALLENGERESPONSE = "6F";
        public const String CPAP_CMDREJECT = "86";
        public const String CPAP_CMDBUFOVF = "87";
        public const String CPAP_CMDSIZE = "88";
        public const String CPAP_BAD_PARM = "89";
        public const String CPAP_BAD_WHAT = "?";
        public const String MANOMETER_READ_SN = "90";
        public const String CPAP_READCHECKSUMSTRING = "91";
        public const String CPAP_READPRESSURESENSOROFFSET = "92";
        public const String CPAP_READFIRMWAREVERSION = "93";
        public const String MANOMETER_GET_OFFSETS = "94";
        public const String CPAP_READFEATURESET = "95";
        public const String CPAP_READCURRENTTIME = "97";
        public const String MANOMETER_WRITE_SN = "98";
        public const String CPAP_WRITECHECKSUMSTRING = "99";
        public const String CPAP_WRITEPRESSURESENSOROFFSET = "9A";
        public const String CPAP_WRITEFIRMWAREVERSION = "9B";
        public const String MANOMETER_SET_OFFSETS = "9C";
        public const String CPAP_WRITEFEATURESET = "9D";
        public const String CPAP_WRITECURRENTTIME = "9F";
        public const String CPAP_CALCCHECKSUM = "A0";
        public const String CPAP_READ_ACCLIMATIONPRESSUREGOAL = "A1";
        public const String CPAP_WRITE_PRESSUREGOAL = "A2";
        public const String CPAP_READ_PRESSUREGOAL = "A3";
        public const String CPAP_READ_PID_CONSTANTS = "A4";
        public const String CPAP_RESETBUTTONS = "A50";
        public const String CPAP_READBACKLIGHT = "A6";
        public const String CPAP_READTEMPERATUREGOAL = "A7";
        public const String CPAP_READEVENTDATAADDRESS = "A8";
        public const String CPAP_READ_BLOCK = "A9";
        public const String CPAP_SETBACKLIGHT = "AA";
        public const String CPAP_READCLINICIANCONFIG = "AB";
        public const String CPAP_WRITECLINICIANCONFIG = "AC";
        public const String CPAP_READ_USERDEF = "AD";
        public const String CPAP_WRITE_USERDEF = "AE";
        public const String CPAP_RESET_COMPLIANCE = "AF";
		public const String CPAP_SET_TUNING_PARAMETER  = "B0";
		public const String CPAP_GET_TUNING_PARAMETER = "B1";
		public const String CPAP_SET_VOLTAGE_TUNING_PARAMETER = "B2";
		public const String CPAP_READCPAPCALIBRATION = "B3";
        public const String CPAP_WRITECPAPCALIBRATION = "B4";
        public const String CPAP_WRITEDACVALUE = "B5";
		public const String CPAP_SETPIDNORMALIZER = "B6";
		public const String CPAP_WRITE_PID_CONSTANTS = "B7";
        /// <summary>
        /// The LED on and off codes differ only in their final character.
        /// </summary>
        public const String CPAP_FAULT_LED_OFF = "B90";
        public const String CPAP_FAULT_LED_ON = "B91";
        public const String CPAP_READSERIALNUMBER = "BA";
        public const String CPAP_READCURRENT = "BF";
		/// <summary>
		/// This code begins with the same two characters as CPAP_SETBACKLIGHT, so a prefix match on
		/// AA would catch all three.
		/// </summary>
		public const String CPAP_GREEN_LED_ON = "AA1";
        public const String CPAP_GREEN_LED_OFF = "AA0";
		public const String CPAP_CHANGE_BAUD_RATE = "C7";
		public const String CPAP_WRITECLINICIANCONFIGAUTO = "CC";
		public const String CPAP_READ_EXTERNAL_FLASH = "C2";
		public const String CPAP_FLASH_STATUS = "C8";
		public const String CPAP_DIFFERENTIAL_GAIN = "C9";
        public const String CPAP_IDENTIFY = "FF";

		/// <summary>
		/// This is an int limit rather than a string code and is not applied anywhere in this
		/// class.
		/// </summary>
		public const int PROVIDERDATAMAXSIZE = 496;
		/// <summary>
		/// All three keywords share the same leading character and end with a colon, which keeps
		/// them apart from ordinary text.
		/// </summary>
		public const String KEYWORD_PROVIDERCEMAIL = "ªPCMAIL:";
		public const String KEYWORD_PROVIDERPHONE = "ªPPHON:";
		public const String KEYWORD_PROVIDERUSERID = "ªPUID:";
        
		/// <summary>
		/// NoDeviceAttached is declared first, so it has value 0 and is what an unset DeviceType
		/// field or default(DeviceType) holds.
		/// </summary>
		public enum DeviceType
        {
            NoDeviceAttached,
            Transcend,
            TranscendEZEX,
            TranscendAuto
        }
        /// <summary>
        /// This is a bare file name with no folder.
        /// </summary>
        public const string strAllDevices = "AllDevices.txt";
    }
}
