using System;
using System.IO.Ports;
using System.Linq;

namespace TranSyncDesktop
{
    /// <summary>
    /// Reads the CPAP machine over its serial port. A request is the ASCII command code, then a
    /// space and a parameter where the command takes one, then CR. The device answers one line
    /// ending in CR: its status code (CPAP_RESP_OK or CPAP_RESP_OK2 when it accepts), then its
    /// values separated by spaces. CPAP_READEVENTDATAADDRESS answers the end address of the event
    /// data; CPAP_READ_BLOCK with an address answers the event record stored there in hex, one
    /// record per holding space: year since 2000, month, day, hour, minute, usage minutes (two
    /// bytes, high first), pressure (cmH2O), leak (L/min), AHI.
    /// </summary>
    public class CPAPSerialClass
    {
        private const int READ_TIMEOUT = 3000; // milliseconds the device has to answer

        private SerialPort serialPort;

        public string DeviceSerialNumber;
        public int PrescriptionPressureGoal;
        public int PrescriptionMinPressure;
        public int PrescriptionMaxPressure;
        public int PrescriptionEZEX;
        public int PrescriptionRampTime;
        public int PrescriptionRampStartPressure;
        public string[] strEventData;

        /// <summary>
        /// Open the port the CPAP machine is on
        /// </summary>
        /// <returns>CPAPConst.RESPONSE_OK, or the reason it failed</returns>
        public string OpenPort(string port, int baud)
        {
            try
            {
                serialPort = new SerialPort(port, baud);
                serialPort.NewLine = "\r";
                serialPort.ReadTimeout = READ_TIMEOUT;
                serialPort.Open();
                return CPAPConst.RESPONSE_OK;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Read serial number, prescription and compliance events, each event as one line of text
        /// </summary>
        /// <param name="arr">holding space for one event record</param>
        /// <returns>CPAPConst.RESPONSE_OK, or the reason the read stopped</returns>
        public string readAndConvertCompliance(ref byte[] arr, frmTranSyncDesktop frm)
        {
            try
            {
                frm.UpdateStatus(null, Properties.Resources.ReadingCompliance);
                DeviceSerialNumber = SendCommand(CPAPConst.CPAP_READSERIALNUMBER)[0];
                frm.lblDeviceName.Text = Properties.Resources.DeviceRead + " " + DeviceSerialNumber;

                PrescriptionPressureGoal = int.Parse(SendCommand(CPAPConst.CPAP_READ_PRESSUREGOAL)[0]);
                int[] config = SendCommand(CPAPConst.CPAP_READCLINICIANCONFIG).Select(int.Parse).ToArray();
                PrescriptionMinPressure = config[0];
                PrescriptionMaxPressure = config[1];
                PrescriptionEZEX = config[2];
                PrescriptionRampTime = config[3];
                PrescriptionRampStartPressure = config[4];

                int endAddress = int.Parse(SendCommand(CPAPConst.CPAP_READEVENTDATAADDRESS)[0]);
                strEventData = new string[endAddress / arr.Length];
                frm.pbStatus.Maximum = strEventData.Length;
                for (int i = 0; i < strEventData.Length; i++)
                {
                    string hex = SendCommand(CPAPConst.CPAP_READ_BLOCK + " " + (i * arr.Length))[0];
                    for (int b = 0; b < arr.Length; b++)
                    {
                        arr[b] = Convert.ToByte(hex.Substring(b * 2, 2), 16);
                    }
                    strEventData[i] = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00},{5},{6},{7},{8}",
                        2000 + arr[0], arr[1], arr[2], arr[3], arr[4], (arr[5] << 8) | arr[6], arr[7], arr[8], arr[9]);
                    frm.pbStatus.Value = i + 1;
                }
                return CPAPConst.RESPONSE_OK;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                serialPort.Close();
            }
        }

        /// <summary>
        /// Send one command and return the values of the device's answer
        /// </summary>
        private string[] SendCommand(string command)
        {
            serialPort.WriteLine(command);
            string[] reply = serialPort.ReadLine().Trim().Split(' ');
            if (reply[0] != CPAPConst.CPAP_RESP_OK && reply[0] != CPAPConst.CPAP_RESP_OK2)
            {
                throw new Exception("Device answered " + reply[0] + " to " + command);
            }
            return reply.Skip(1).ToArray();
        }
    }
}
