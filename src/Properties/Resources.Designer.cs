namespace TranSyncDesktop.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TranSyncDesktop.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string Authenticating {
            get {
                return ResourceManager.GetString("Authenticating", resourceCulture);
            }
        }
        internal static string AuthenticationFailed {
            get {
                return ResourceManager.GetString("AuthenticationFailed", resourceCulture);
            }
        }
        internal static string ButtonLabelFinish {
            get {
                return ResourceManager.GetString("ButtonLabelFinish", resourceCulture);
            }
        }
        internal static string CheckEmail {
            get {
                return ResourceManager.GetString("CheckEmail", resourceCulture);
            }
        }
        internal static string ContactHomeCare {
            get {
                return ResourceManager.GetString("ContactHomeCare", resourceCulture);
            }
        }
        internal static string ContactHomeCare2 {
            get {
                return ResourceManager.GetString("ContactHomeCare2", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap David_Welcome_Screen {
            get {
                object obj = ResourceManager.GetObject("David_Welcome_Screen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string DeviceDetected {
            get {
                return ResourceManager.GetString("DeviceDetected", resourceCulture);
            }
        }
        internal static string DeviceRead {
            get {
                return ResourceManager.GetString("DeviceRead", resourceCulture);
            }
        }
        internal static string DoneUpladingToCloud {
            get {
                return ResourceManager.GetString("DoneUpladingToCloud", resourceCulture);
            }
        }
        internal static string NoCPAPTethered {
            get {
                return ResourceManager.GetString("NoCPAPTethered", resourceCulture);
            }
        }
        internal static string PowerOnandConnect {
            get {
                return ResourceManager.GetString("PowerOnandConnect", resourceCulture);
            }
        }
        internal static string ReadingCompliance {
            get {
                return ResourceManager.GetString("ReadingCompliance", resourceCulture);
            }
        }
        internal static string SignUp {
            get {
                return ResourceManager.GetString("SignUp", resourceCulture);
            }
        }
        internal static System.Drawing.Icon ObneriaFinal {
            get {
                object obj = ResourceManager.GetObject("ObneriaFinal", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap ObneriaLogo {
            get {
                object obj = ResourceManager.GetObject("ObneriaLogo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string UploadingToCloud {
            get {
                return ResourceManager.GetString("UploadingToCloud", resourceCulture);
            }
        }
        internal static string WaitingForDevice {
            get {
                return ResourceManager.GetString("WaitingForDevice", resourceCulture);
            }
        }
    }
}
