/*
 * Runs a Windows Forms window that finds a tethered PAP device through the registry's serial-port
 * map, reads its compliance data through CPAPSerialClass, and uploads only the events the server
 * lacks. Device reads start from a one-shot startup timer and from device-node-change messages in
 * WndProc; both call DoUpload, which opens the port and enables the Sync button after a good read.
 * A Sync click runs UploadToCloud on the UI thread: email prompt, connectivity check, DoGet to the
 * fetch URL to learn what is already stored, then DoPost of the remaining events to the post URL.
 * InProcess keeps device messages from starting a read during a sync, and the email, log and URL
 * pointer files sit under the common application-data folder.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Resources;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TranSyncDesktop
{
	public class frmTranSyncDesktop : System.Windows.Forms.Form
	{
        #region PROTECTED VARIABLES

        /// <summary>
        /// Shared device state: DoUpload fills it from the serial read, and BuildDeviceInfo and
        /// DoGet later read the serial number, prescription values and event strings from it.
        /// </summary>
        CPAPSerialClass CPAPSerial = new CPAPSerialClass();
        /// <summary>
        /// The leading slash serves as the path separator when appended to the common
        /// application-data folder in ToLog.
        /// </summary>
        string LOG_FILE = "/TranSyncLog.txt";
        /// <summary>
        /// Counts Sync clicks for the retry message; cmdSync_Click increments it, and a successful
        /// sync or a WndProc-driven device read sets it back to 1.
        /// </summary>
        int SyncAttempt = 1;

        #endregion PROTECTED VARIABLES

        #region "CONSTANTS"

        private const string SWVersionNumber = "2.1.2"; // (commerical) Software version ID string

        /// <summary>
        /// Windows message and wParam values compared in WndProc; only node-change notifications
        /// trigger a device read.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x219;
        private const int DBT_DEVNODES_CHANGED = 0x0007;
        
        /// <summary>
        /// Appended to the common application-data folder to give the one file that stores the
        /// saved email address.
        /// </summary>
        private const string RESOURCE_FILE = @"/C2CResources.resx";
        private const string RESOURCE_EMAIL = "UserEmailAddress";

        private const string CHAR_TICK = "✔";
        private const string CHAR_ERR = "✘";

        private const string URL_POINTER_FILE = "URLpointer.txt"; // Change destination URL without recompiling source

        #endregion

        #region "FIELDS"

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pbSplashScreen;
        private System.Windows.Forms.Label labSplashText;
        private System.Windows.Forms.Label lblActivity;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblStatusLabel;
        public System.Windows.Forms.Label lblDeviceName;
        public System.Windows.Forms.ProgressBar pbStatus;
        private System.Windows.Forms.Button cmdSync;
        private System.Windows.Forms.Button buttonVersion;
        private System.Windows.Forms.Label lblWhatsHappening2;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Set by ReadDestinationURL; the constructor derives the fetch and post endpoints from it,
        /// so it must be read first.
        /// </summary>
        string strAPIRoot;
        string strAPIGet;
        string strAPIPost; 

        private bool InProcess; // Set while a device read or a sync is running
        public int die; //internal flag, also used by Main

        /// <summary>
        /// Set after a successful upload so that the next Sync click closes the form instead of
        /// syncing again.
        /// </summary>
        private bool bSyncDoneWaitforClose = false;

        /// <summary>
        /// Created and started in the constructor; its single tick performs the first device check.
        /// </summary>
        private System.Windows.Forms.Timer timer;

		#endregion

		#region "METHODS"

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTranSyncDesktop));
			this.pbSplashScreen = new System.Windows.Forms.PictureBox();
			this.labSplashText = new System.Windows.Forms.Label();
			this.lblActivity = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblStatusLabel = new System.Windows.Forms.Label();
			this.lblDeviceName = new System.Windows.Forms.Label();
			this.pbStatus = new System.Windows.Forms.ProgressBar();
			this.cmdSync = new System.Windows.Forms.Button();
			this.buttonVersion = new System.Windows.Forms.Button();
			this.lblWhatsHappening2 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pbSplashScreen)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pbSplashScreen
			// 
			this.pbSplashScreen.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(103)))), ((int)(((byte)(171)))));
			this.pbSplashScreen.Image = ((System.Drawing.Image)(resources.GetObject("pbSplashScreen.Image")));
			this.pbSplashScreen.InitialImage = ((System.Drawing.Image)(resources.GetObject("pbSplashScreen.InitialImage")));
			this.pbSplashScreen.Location = new System.Drawing.Point(33, 12);
			this.pbSplashScreen.Name = "pbSplashScreen";
			this.pbSplashScreen.Size = new System.Drawing.Size(844, 179);
			this.pbSplashScreen.TabIndex = 13;
			this.pbSplashScreen.TabStop = false;
			// 
			// labSplashText
			// 
			this.labSplashText.AutoSize = true;
			this.labSplashText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(103)))), ((int)(((byte)(171)))));
			this.labSplashText.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labSplashText.ForeColor = System.Drawing.Color.White;
			this.labSplashText.Location = new System.Drawing.Point(186, 93);
			this.labSplashText.Name = "labSplashText";
			this.labSplashText.Size = new System.Drawing.Size(663, 32);
			this.labSplashText.TabIndex = 14;
			this.labSplashText.Text = "TranSync™ Wireless Compliance Reporting Software";
			this.labSplashText.Click += new System.EventHandler(this.labSplashText_Click);
			// 
			// lblActivity
			// 
			this.lblActivity.AutoSize = true;
			this.lblActivity.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(103)))), ((int)(((byte)(171)))));
			this.lblActivity.Location = new System.Drawing.Point(177, 432);
			this.lblActivity.Name = "lblActivity";
			this.lblActivity.Size = new System.Drawing.Size(50, 18);
			this.lblActivity.TabIndex = 15;
			this.lblActivity.Text = "label1";
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(208)))), ((int)(((byte)(202)))));
			this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
			this.pictureBox1.Location = new System.Drawing.Point(62, 221);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(736, 273);
			this.pictureBox1.TabIndex = 16;
			this.pictureBox1.TabStop = false;
			// 
			// lblStatusLabel
			// 
			this.lblStatusLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(208)))), ((int)(((byte)(202)))));
			this.lblStatusLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblStatusLabel.ForeColor = System.Drawing.Color.Black;
			this.lblStatusLabel.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.lblStatusLabel.Location = new System.Drawing.Point(113, 243);
			this.lblStatusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblStatusLabel.Name = "lblStatusLabel";
			this.lblStatusLabel.Size = new System.Drawing.Size(69, 25);
			this.lblStatusLabel.TabIndex = 18;
			this.lblStatusLabel.Text = "Status:";
			// 
			// lblDeviceName
			// 
			this.lblDeviceName.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(208)))), ((int)(((byte)(202)))));
			this.lblDeviceName.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDeviceName.ForeColor = System.Drawing.Color.Black;
			this.lblDeviceName.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.lblDeviceName.Location = new System.Drawing.Point(205, 243);
			this.lblDeviceName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblDeviceName.Name = "lblDeviceName";
			this.lblDeviceName.Size = new System.Drawing.Size(583, 25);
			this.lblDeviceName.TabIndex = 17;
			// 
			// pbStatus
			// 
			this.pbStatus.BackColor = System.Drawing.Color.DarkGray;
			this.pbStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
			this.pbStatus.Location = new System.Drawing.Point(171, 351);
			this.pbStatus.Name = "pbStatus";
			this.pbStatus.Size = new System.Drawing.Size(498, 23);
			this.pbStatus.TabIndex = 19;
			this.pbStatus.Visible = false;
			// 
			// cmdSync
			// 
			this.cmdSync.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(103)))), ((int)(((byte)(171)))));
			this.cmdSync.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.cmdSync.Enabled = false;
			this.cmdSync.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cmdSync.ForeColor = System.Drawing.Color.White;
			this.cmdSync.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cmdSync.Location = new System.Drawing.Point(303, 422);
			this.cmdSync.Margin = new System.Windows.Forms.Padding(4);
			this.cmdSync.Name = "cmdSync";
			this.cmdSync.Size = new System.Drawing.Size(214, 51);
			this.cmdSync.TabIndex = 20;
			this.cmdSync.Text = "Sync PAP";
			this.cmdSync.UseVisualStyleBackColor = false;
			this.cmdSync.Click += new System.EventHandler(this.cmdSync_Click);
			// 
			// buttonVersion
			// 
			this.buttonVersion.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonVersion.ForeColor = System.Drawing.Color.DimGray;
			this.buttonVersion.Location = new System.Drawing.Point(747, 446);
			this.buttonVersion.Name = "buttonVersion";
			this.buttonVersion.Size = new System.Drawing.Size(28, 27);
			this.buttonVersion.TabIndex = 21;
			this.buttonVersion.Text = "?";
			this.buttonVersion.UseVisualStyleBackColor = true;
			this.buttonVersion.Click += new System.EventHandler(this.buttonVersion_Click);
			// 
			// lblWhatsHappening2
			// 
			this.lblWhatsHappening2.AutoSize = true;
			this.lblWhatsHappening2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(208)))), ((int)(((byte)(202)))));
			this.lblWhatsHappening2.Location = new System.Drawing.Point(240, 277);
			this.lblWhatsHappening2.Name = "lblWhatsHappening2";
			this.lblWhatsHappening2.Size = new System.Drawing.Size(202, 18);
			this.lblWhatsHappening2.TabIndex = 23;
			this.lblWhatsHappening2.Text = "Ready for data transmission";
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.BackColor = System.Drawing.Color.LightGray;
			this.linkLabel1.Location = new System.Drawing.Point(71, 465);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(155, 18);
			this.linkLabel1.TabIndex = 24;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "www.compliance-portal.example";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(103)))), ((int)(((byte)(171)))));
			this.label1.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(201, 143);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(605, 22);
			this.label1.TabIndex = 25;
			this.label1.Text = "Desktop application for data transmission to the TranSync cloud server.";
			// 
			// frmTranSyncDesktop
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(103)))), ((int)(((byte)(171)))));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(876, 523);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.lblWhatsHappening2);
			this.Controls.Add(this.buttonVersion);
			this.Controls.Add(this.cmdSync);
			this.Controls.Add(this.pbStatus);
			this.Controls.Add(this.lblStatusLabel);
			this.Controls.Add(this.lblDeviceName);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.lblActivity);
			this.Controls.Add(this.labSplashText);
			this.Controls.Add(this.pbSplashScreen);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTranSyncDesktop";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TranSync";
			((System.ComponentModel.ISupportInitialize)(this.pbSplashScreen)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion	

		/// <summary>
		/// Override Windows messages and handle the windows message as appropriate
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Listen for operating system messages.
			if (m.Msg == WM_DEVICECHANGE)
			{
				// The InProcess test keeps a device change during an upload or read from starting
				// another DoUpload on top of it.
				if ((int)m.WParam == DBT_DEVNODES_CHANGED && !InProcess)
				{
					try
					{
						if (!InProcess)
						{
							DoUpload();
						}
					}
					catch(Exception ex)
					{
						UpdateStatus("Sync Failed", @"Problem Encountered. See log for details.", isErr: true); // cerr
						ToLog(ex.ToString());
					}
                    finally
					{
						// Only a device-node change that ran DoUpload clears InProcess and resets the
						// retry count; one dispatched during a sync leaves both alone.
						InProcess = false;
						SyncAttempt = 1;
					}
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
        /// Find the port the CPAP machine is connected to
		/// </summary>
		/// <returns></returns>
        public string FindCPAPPort()
		{
			string deviceCOM = "";

            // SERIALCOMM lists one value per active serial device: the value name is the driver's
            // device path, the data is the port name, such as COM3.
            RegistryKey rkHardware = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");

			if (rkHardware != null)
			{
				string[] deviceNames = rkHardware.GetValueNames();

				// Returns the port of the first matching value only; with no match, or no
				// SERIALCOMM key, the result stays empty, which DoUpload treats as no device.
				foreach (string name in deviceNames)
				{
					// Device name should include "silabser" i.e.  \Device\Silabser0 or \Device\slabser_0
					if (name.StartsWith(@"\Device\Silabser") || name.StartsWith(@"\Device\slabser"))
					{
						deviceCOM = rkHardware.GetValue(name).ToString();
						break;
					}
				}
				rkHardware.Close();
			}
			return deviceCOM;
		}

		/// <summary>
		/// Do login, get existing events for this device and if successful push the diff events.
		/// </summary>
		private void UploadToCloud()
		{
			try
			{
                // Prompt for email address
                frmEmailPrompt frm = new frmEmailPrompt();
                // The bar runs 0 to 50 here: 10 after the email prompt, 20 after the connectivity
                // check, 30 after the fetch, then full; UpdateStatus calls in between also step
                // it.
                pbStatus.Value = 0;
                pbStatus.Maximum = 50;
				// GetResource returns null when the file or key is absent, so the prompt then
				// opens with an empty box.
				frm.txtEmail.Text = GetResource(RESOURCE_EMAIL);

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // Save for future runs
                    UpdateResource(RESOURCE_EMAIL, frm.txtEmail.Text.Trim());
                }
                else
                {
                    // isRefresh puts the text in the status label, then hides and zeroes the bar.
                    UpdateStatus("Sync cancelled", null, isErr: false, isRefresh: true);
                    return;
                }
                pbStatus.Value = 10;

                // Set only after the dialog closes; from here WndProc ignores node changes until
                // the finally block clears the flag.
                InProcess = true;

				UpdateStatus("Performing Sync", @"Confirming Internet connectivity...");
				
				if (!ConnectedToInternet())
				{
					// Each failure below is thrown so the single catch shows ex.Message to the
					// user and logs the full exception.
					throw new Exception(@"Internet connection not found");
				}

                pbStatus.Value = 20;
                DeviceInfo deviceInfo = BuildDeviceInfo();

                deviceInfo.EmailAddress = GetResource(RESOURCE_EMAIL); // Retrieve from resources file
				
				UpdateStatus(null, Properties.Resources.Authenticating);
				// DoGet replaces deviceInfo with the server's reply, trimmed to events not yet
				// uploaded.
				if (!DoGet(ref deviceInfo))
				{
					throw new Exception(Properties.Resources.AuthenticationFailed + Environment.NewLine + Properties.Resources.CheckEmail + Environment.NewLine + Properties.Resources.ContactHomeCare + Environment.NewLine + Properties.Resources.ContactHomeCare2);
				}
                pbStatus.Value = 30;
				//No diff events
				if (deviceInfo.Events == null || deviceInfo.Events.Count() == 0)
				{
					UpdateStatus(null, "No new data to transmit");
                    pbStatus.Value = pbStatus.Maximum;
                }
				else
				{
					string json = JsonConvert.SerializeObject(deviceInfo);
					Console.WriteLine(json);
					UpdateStatus(null, "Transmitting data...");
					if (!DoPost(json))
					{
						throw new Exception(@"Transmission failed. See log for details."); // cerr
					}
				}
                pbStatus.Value = pbStatus.Maximum;

                //Success!
                UpdateStatus("Sync completed", @"Your data has been successfully transmitted to the TranSync cloud server." + Environment.NewLine + "To view your compliance report, log into your account at www.compliance-portal.example");
                pbStatus.Value = pbStatus.Maximum;
                // The button now reads as a finish action; bSyncDoneWaitforClose makes its next
                // click close the window.
                cmdSync.Text =  Properties.Resources.ButtonLabelFinish;
                bSyncDoneWaitforClose = true;
                SyncAttempt = 1;
                ToLog("Sync completed");
            }
            catch (Exception ex)
			{
				UpdateStatus("Problem Encountered", ex.Message, isErr: true); // cerr
				ToLog(ex.ToString());
			}
            finally
            {
                InProcess = false;
            }
        }

		/// <summary>
		/// Calls the API to Login Authenticate and Get Device Details
		/// </summary>
		/// <returns>true if login is successful</returns>
		private bool DoGet(ref DeviceInfo deviceInfo)
		{
			try
			{
				// Sends the device details and email as JSON to the fetch endpoint; the server's
				// reply lists the events it already stores.
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strAPIGet);

				webRequest.Method = "POST";
				webRequest.ContentType = @"application/json";

				string json = JsonConvert.SerializeObject(deviceInfo);
                
                using (StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream()))
				{
					streamWriter.Write(json);
					streamWriter.Flush();
					streamWriter.Close();
                    
                    // GetHttpResponse turns HTTP error statuses into a readable response; if no
                    // response arrived at all it yields null, the next line then throws, and the
                    // catch returns false.
                    HttpWebResponse httpResponse = HttpUtils.GetHttpResponse(webRequest);
					// Get response  
					using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
					{
						
                        // Read response into a string variable.
                        string result = streamReader.ReadToEnd();
                                                
                        if (httpResponse.StatusCode == HttpStatusCode.OK)
						{
                            // The deserialized object replaces the caller's deviceInfo through the
                            // ref parameter, so the later post carries the server's fields.
                            deviceInfo = JsonConvert.DeserializeObject<DeviceInfo>(result);
                            if (deviceInfo != null)
                            {
                                // Keeps each device event that matches no stored event by exact
                                // string comparison; for example device events A, B, C against
                                // stored B leave A and C. Device-side duplicates are each kept.
                                List<string> uploadedEvents = deviceInfo.Events.ToList();
                                List<string> newEvents = new List<string>();

                                // Add all 'new' events to post to server
                                List<string> allEvents = CPAPSerial.strEventData.ToList();
                                foreach (string item in allEvents)
                                {
                                    bool add = true;

                                    foreach (string uploadedItem in uploadedEvents)
                                    {
                                        if (uploadedItem == item)
                                        {
                                            add = false;
                                        }
                                    }

                                    if (add)
                                    {
                                        newEvents.Add(item);
                                    }
                                }

                                // remove the events that are already uploaded
                                deviceInfo.Events = newEvents.ToArray();
                            }

                            // Only a 200 reply reaches true; every other status falls through to
                            // the false at the end.
                            return true;
						}
						else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
						{
                            // A 400 reply puts the server's body text in the status label with the
                            // bar hidden; other statuses only go to the log.
                            UpdateStatus("", "Server response: " + result, isErr: true); // cerr
						}
						else
						{
							string message = "Server response: " + result;
							// The header is appended only when the server sends one, so log lines
							// may lack the Reason part.
							string msgReason = httpResponse.GetResponseHeader("Reason-Phrase");
							if (!string.IsNullOrEmpty(msgReason))
							{
								message = message + ". Reason: " + httpResponse.GetResponseHeader("Reason-Phrase");
							}
							ToLog(message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ToLog(ex.ToString());
				return false;
			}
			return false;
		}

		/// <summary>
		/// Sends the delta events
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		private bool DoPost(string json)
		{
			try
			{
				// Same request pattern as DoGet, against the post endpoint and with the already
				// serialized payload, and a longer timeout for the upload.
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strAPIPost);
                
				webRequest.Method = "POST";
				webRequest.ContentType = @"application/json";
                webRequest.Timeout = 240000; // set to 4 minutes timeout to allow upload
                
                using (StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream()))
				{
					streamWriter.Write(json);

					streamWriter.Flush();
					streamWriter.Close();

					HttpWebResponse httpResponse = HttpUtils.GetHttpResponse(webRequest);
                    // Reached once a response, even an error one, has arrived.
                    UpdateStatus(null, "Processing server response...");
					// Get response  
					using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
					{
						
                        // Read response into a string variable.
                        string result = streamReader.ReadToEnd();

                        if (httpResponse.StatusCode == HttpStatusCode.OK)
						{
							return true;
						}
						else if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
						{
							UpdateStatus("", "Server response: " + result, isErr: true); // cerr
						}
						else
						{
							string message = "Server response: " + result;
							string msgReason = httpResponse.GetResponseHeader("Reason-Phrase");
							if (!string.IsNullOrEmpty(msgReason))
							{
								message = message + ". Reason: " + httpResponse.GetResponseHeader("Reason-Phrase");
							}
							ToLog(message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ToLog(ex.ToString());
				return false;
			}
			return false;
		}

		/// <summary>
		/// Build DeviceInfo object using CPAP device parameters
		/// </summary>
		/// <returns></returns>
		private DeviceInfo BuildDeviceInfo()
		{
			// Events starts as an empty array so the fetch request sends the device details
			// without any events; the caller adds the email address.
			DeviceInfo deviceInfo = new DeviceInfo();
			deviceInfo.SerialNumber = CPAPSerial.DeviceSerialNumber;
			deviceInfo.PrescriptionMaxPressure = CPAPSerial.PrescriptionMaxPressure;
			deviceInfo.PrescriptionMinPressure = CPAPSerial.PrescriptionMinPressure;
			deviceInfo.PrescriptionPressureGoal = CPAPSerial.PrescriptionPressureGoal;
			deviceInfo.PrescriptionRampPressure = CPAPSerial.PrescriptionRampStartPressure;
			deviceInfo.PrescriptionRampTime = CPAPSerial.PrescriptionRampTime;
			deviceInfo.PrescriptionEZEX = CPAPSerial.PrescriptionEZEX;
            deviceInfo.Events = new string[] { };

			return deviceInfo;
		}

		/// <summary>
		/// Set/save value in resource file
		/// </summary>
		/// <param name="key"></param>
		/// <param name="val"></param>
		private void UpdateResource(string key, string val)
		{
			ResXResourceWriter resourceWriter = null;

			try
			{
				string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				// Constructing the writer on the path creates the file afresh, so after Generate
				// it holds only this one key.
				resourceWriter = new ResXResourceWriter(folder + RESOURCE_FILE);
				resourceWriter.AddResource(key, val);
				resourceWriter.Generate();
			}
			finally
			{
				if (resourceWriter != null)
				{
					resourceWriter.Close();
				}
			}
		}

		/// <summary>
		/// Retrieve value of a key in resource file
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private string GetResource(string key)
		{
            ResXResourceReader resourceReader = null;

			try
			{
				string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				// A missing file or missing key yields null rather than an exception; the finally
				// closes the reader even on the early return inside the loop.
				if (File.Exists(folder + RESOURCE_FILE))
				{
					resourceReader = new ResXResourceReader(folder + RESOURCE_FILE);

					foreach (System.Collections.DictionaryEntry resource in resourceReader)
					{
						if (resource.Key.ToString().Equals(key))
						{
							return resource.Value.ToString();
						}
					}
				}
				return null;
			}
			finally
			{
				if (resourceReader != null)
				{
					resourceReader.Close();
				}
			}
		}

		/// <summary>
		/// Tests connection to the internet.
		/// </summary>
		/// <returns>true if internet available</returns>
		private bool ConnectedToInternet()
		{
			try
			{
				// Any failure to open the page, whether DNS, timeout or HTTP error, is caught and
				// reported as no connection.
				using (var client = new WebClient())
				{
					using (client.OpenRead("http://www.google.com"))
					{
						return true;
					}
				}

			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Update Status feedback to user
		/// </summary>
		/// <param name="status"></param>
		/// <param name="activity"></param>
		/// <param name="isErr"></param>
		/// <param name="isRefresh"></param>
        public void UpdateStatus(string status, string activity, bool isErr = false, bool isRefresh = false)
		{
			// Refresh mode shows only the status text and resets the bar; the activity text is
			// ignored, as in DoUpload where "Connecting..." is shown instead of the
			// device-detected text.
			if (isRefresh)
			{
				lblWhatsHappening2.Text = status;
				pbStatus.Visible = false;
				pbStatus.Value = 0;
				return;
			}

			// Update StatusLabel
			if (!string.IsNullOrEmpty(status))
			{
				// Status and activity share one label, so when both are given the activity text
				// written below replaces the status.
				lblWhatsHappening2.Text = status;
			}

			// Update Activity
			if (!string.IsNullOrEmpty(activity))
			{
				// A normal activity steps the progress bar, an error activity hides it; a null or
				// empty activity leaves the bar as it is.
				if (!isErr)
				{
                    lblWhatsHappening2.Text = activity != null ? activity : CHAR_TICK;
					UpdateProgress();
				}
				else
				{
                    lblWhatsHappening2.Text = activity != null ? activity : CHAR_ERR;
					UpdateProgress(true);
				}
			}
		}

		/// <summary>
		/// Show progress to user
		/// </summary>
		/// <param name="refresh"></param>
		private void UpdateProgress(bool refresh = false)
		{
			if (refresh)
			{
				pbStatus.Visible = false;
				return;
			}
			else
			{
				// The first step after the bar was hidden starts it again from 0.
				if (!pbStatus.Visible)
				{
					pbStatus.Value = 0;
					pbStatus.Visible = true;
				}
				if (pbStatus.Step < pbStatus.Maximum)
				{
					pbStatus.PerformStep();
				}
			}
            // Pumps pending window messages so label and bar changes paint while the caller keeps
            // working synchronously on the UI thread; the hide path returns before this.
            Application.DoEvents();
		}

		/// <summary>
		/// Check if CPAP machine is tethered and get device parameters
		/// </summary>
		public void DoUpload()
		{
			// Check if CPAP device is tethered
			byte[] arr;
			string port = "";
			// The button stays disabled unless the read below succeeds, so a failed or absent
			// device never allows a sync.
			cmdSync.Enabled = false;
			port = FindCPAPPort();
			if (port != "")
			{
				UpdateStatus("Connecting...", Properties.Resources.DeviceDetected, isRefresh: true);
                Application.DoEvents();
				// Any return other than CPAPConst.RESPONSE_OK counts as failure.
				string strErr = CPAPSerial.OpenPort(port, 38400);
				if (strErr == CPAPConst.RESPONSE_OK)
				{
					// WndProc's finally and timer_Tick clear this again on return.
					InProcess = true;

					arr = new byte[10];  // holding space
					// Receives this form, whose lblDeviceName and pbStatus are public, and returns
					// CPAPConst.RESPONSE_OK on a complete read.
					strErr = CPAPSerial.readAndConvertCompliance(ref arr, this);

                    // Zeroing Maximum clears the read's progress before UploadToCloud later sets
                    // its own range.
                    pbStatus.Value = 0;
                    pbStatus.Maximum = 0;

					if (strErr == CPAPConst.RESPONSE_OK)
					{
						UpdateStatus(Properties.Resources.DeviceRead + " " + CPAPSerial.DeviceSerialNumber, "Ready for data transmission"); // isErr defaults to false
						cmdSync.Enabled = true; // enable sync button check
					}
					else
					{
						// The port name is found but the read failed; the button remains disabled
						// until another device change or restart reads again.
						UpdateStatus(Properties.Resources.DeviceRead + " " + CPAPSerial.DeviceSerialNumber, "Read interrupted. Please reconnect PAP."); // cerr
                        InProcess = false;
					}
				}
			}
			else
			{
				// No matching serial device: clears the activity text, hides the bar and disables
				// Sync.
				lblDeviceName.Text = Properties.Resources.NoCPAPTethered;
				lblWhatsHappening2.Text = "";
				pbStatus.Visible = false;
				cmdSync.Enabled = false;
				InProcess = false;
			}
		}

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes this a single startup check about one second after
            // construction, once the message loop runs, and keeps a long DoUpload from being
            // reentered by further ticks.
            timer.Stop();
            DoUpload();
            InProcess = false;
        }

        private void ReadDestinationURL()
        {
            // The pointer file's first line replaces the built-in endpoint root; if the file is
            // missing or reading throws, the default root is used and logged.
            string strFilename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + URL_POINTER_FILE;
            
            if (System.IO.File.Exists(strFilename))
            {
                StreamReader strReader = new StreamReader(strFilename);

                try
                {                    
                    strAPIRoot = strReader.ReadLine(); // first line is the URL
                    ToLog(" URL from config file = " + strAPIRoot);
                }
                catch (Exception exErrorMessage)
                {
                    ToLog(" Cannot read URL from " + URL_POINTER_FILE + " " + exErrorMessage);
                    strAPIRoot = "https://api.compliance-portal.example/deviceevents";  // Backup in case of failure to read file
                    ToLog(" Defaulting to " + strAPIRoot);
                }
                strReader.Close();
            }
            else  // backup
            {
                strAPIRoot = "https://api.compliance-portal.example/deviceevents";
                ToLog(" Cannot read URL from " + URL_POINTER_FILE);
                ToLog(" Defaulting to " + strAPIRoot);
            }


        }

        #endregion METHODS

        #region FORM ELEMENT EVENTS

        public frmTranSyncDesktop()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            
            // Must precede the two lines below; a root ending in /deviceevents yields
            // /deviceevents/fetch and /deviceevents/post.
            ReadDestinationURL();

            strAPIGet = strAPIRoot + "/fetch";
            strAPIPost = strAPIRoot + "/post";

            // Stays until the first timer tick runs DoUpload.
            lblWhatsHappening2.Text = "Initializing...";

            // Set the device polling timer to one second
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

        }

		/// <summary>
		/// Write message to log
		/// </summary>
		/// <param name="message"></param>
		private void ToLog(string message)
		{
			TextWriter tw = null;

			try
			{
				string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				// Opens in append mode, so each call adds one line stamped with the UTC short date
				// and time.
				tw = new StreamWriter(folder + LOG_FILE, true);
				tw.WriteLine("{0}: {1}", DateTime.UtcNow.ToShortDateString() + " " + DateTime.UtcNow.ToShortTimeString(), message);
			}
            
            catch (Exception ex)
			{
                // A log write failure is shown to the user rather than rethrown, so callers in
                // catch blocks keep running.
                MessageBox.Show(@"Unable to write to log: " + ex.Message);
			}
			finally
			{
				if (tw != null)
				{
					tw.Close();
				}
			}
		}

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                // die is set and the timer stopped before the base handler, so no device check
                // starts while the form closes.
                die = 1;
                timer.Stop();
                base.OnFormClosing(e);
                if (e.CloseReason == CloseReason.WindowsShutDown) return; // don't do anything
            }
            catch (Exception)
            { }
        }

        private void labSplashText_Click(object sender, EventArgs e)
        {

        }

        private void cmdSync_Click(object sender, EventArgs e)
        {
            // After a successful sync this button acts as Finish and closes the window.
            if (bSyncDoneWaitforClose)
            {
                Close();
                return;
            }
            else if (SyncAttempt > 1)
            {
                UpdateStatus(null, "Retry");
            }

            SyncAttempt++;

            // UploadToCloud runs synchronously on the UI thread, so the wait cursor covers the
            // whole upload including the email dialog.
            this.Cursor = Cursors.WaitCursor;
            UploadToCloud();
            this.Cursor = Cursors.Arrow;
        }

        private void buttonVersion_Click(object sender, EventArgs e)
        {
            MessageBox.Show(@"Transync Desktop Version " + SWVersionNumber);
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Change the color of the link text by setting LinkVisited
            // to true.
            linkLabel1.LinkVisited = true;
            //Call the Process.Start method to open the default browser
            //with a URL:
            System.Diagnostics.Process.Start(Properties.Resources.SignUp);
        }

		#endregion
    }

    /// <summary>
    /// Shared by DoGet and DoPost to read status codes from error replies.
    /// </summary>
    public static class HttpUtils
    {       

        public static HttpWebResponse GetHttpResponse(HttpWebRequest request)
        {
            HttpWebResponse httpResponse = null;

            try
            {
                // HttpWebRequest throws WebException for non-success statuses such as 400, and the
                // catch returns the response carried by that exception so the caller can still
                // inspect its status and body.
                httpResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                httpResponse = (HttpWebResponse)ex.Response;
            }
            return httpResponse;
        }
    }
}
