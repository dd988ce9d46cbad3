/*
 * Implements the app's IOsSpecific interface on Android. It covers device identity and version
 * strings, hardware checks that decide which instruments the device can drive, USB and Bluetooth
 * discovery, permission and package-install flows, battery-optimization settings and firmware
 * header reading. Most members go through the static Context and Activity properties, which are
 * used without null checks, so the host needs to set them before any call. Flows that open another
 * activity store a callback or flag in a static field, and the static OnActivityResult and
 * OnRequestPermissionsResult finish them by matching the request code. OnActvityResume and
 * OnActvityPause keep a count of visible activities; that count gates USB permission prompts, and
 * each resume runs the updates queued by UpdateWhenUIIsActive.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Usb;
using Android.OS;
using Android.App;
using Brimeto.Licensing;
using Android.Net;
using System.IO;
using System.Security.Cryptography;
using Plugin.Messaging;
using TMM.Model.Data;
using Android.Text.Format;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Brimeto.Ssi.Connection;
using Android.Provider;
using AndroidX.Core.Content;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Locations;
using Android.Gms.Location;
using Android.Gms.Common.Apis;
using Android.Gms.Common;
using Android.Bluetooth;
using Android.Webkit;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using System.Text;
using Java.Util;
using TMM.Infrastructure;
using System.Net.Http;
using System.Threading;
using Android.Gms.Extensions;
using Uri = Android.Net.Uri;
using OBVIBEX;

namespace TMM
{
    class OSSpecific_Android : IOsSpecific
    {
        /// <summary>
        /// Used both as the action of the PendingIntent handed to UsbManager.RequestPermission and
        /// as the filter of the receiver that gets the reply. UsbBroadcastReceiver compares
        /// incoming actions against it to tell permission replies apart from attach and detach
        /// events.
        /// </summary>
        private const string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";

        /// <summary>
        /// Number of resumed activities. OnActvityResume adds one and OnActvityPause takes one
        /// away, never going below zero. Zero means no UI is in the foreground, and
        /// CheckAndConnectDA1 then skips permission prompts.
        /// </summary>
        private static int _activeActivitiesCount;
        /// <summary>
        /// Pending UI work keyed by name. Registering a key again replaces its action, so only the
        /// newest action for a key runs. Every access locks on the dictionary itself, because
        /// writers can be on any thread and OnActvityResume drains it.
        /// </summary>
        private static readonly Dictionary<string, Action> PropertyUpdates = new Dictionary<string, Action>();

        /// <summary>
        /// Continuation stored just before the Bluetooth-enable or location-resolution activity is
        /// launched. OnActivityResult runs it when REQUEST_ENABLE_BT or REQUEST_ENABLE_LOCATION
        /// comes back. It is static because OnActivityResult is static.
        /// </summary>
        static Action scanAction = null;

        /// <summary>
        /// Lock for _btScanningTask. Concurrent ScanBluetoothDevices calls therefore either start
        /// one scan or get the scan that is already running.
        /// </summary>
        static readonly object BTScanningGuard = new object();
        /// <summary>
        /// Set by the discovery-finished broadcast. Being auto-reset, it releases the one waiting
        /// scan task and then goes back to unsignalled, so the next scan blocks again until its own
        /// discovery finishes.
        /// </summary>
        static readonly AutoResetEvent BTScanningFinishedEvent = new AutoResetEvent(false);
        static Task<List<BluetoothDeviceInfo>> _btScanningTask;
        static BluetoothReceiver _bluetoothReceiver;
        /// <summary>
        /// Filled by OnReceive while discovery runs, replaced with a new list when discovery
        /// starts, and returned as the result of the scan task.
        /// </summary>
        static List<BluetoothDeviceInfo> _foundBTDevices;

        public static Context Context { get; set; }
        public static Activity Activity { get; set; }

        /// <summary>
        /// Does two jobs. With ACTION_USB_PERMISSION it is the reply receiver for a permission
        /// request and only logs denials. Registered for attach and detach actions, it runs the
        /// stored callback so the caller can look for devices again.
        /// </summary>
        class UsbBroadcastReceiver : BroadcastReceiver
        {
            private readonly Action action;

            public UsbBroadcastReceiver(Action action)
            {
                this.action = action;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // A granted permission does nothing here. The device is picked up by the next
                // CheckAndConnectDA1 call. Any action other than the permission reply falls to the
                // else branch and runs the callback.
                if (ACTION_USB_PERMISSION == intent.Action)
                {
                    if (!intent.GetBooleanExtra(
                        UsbManager.ExtraPermissionGranted, false)) {

                        if (!string.IsNullOrEmpty(Android.Hardware.Usb.UsbManager.ExtraDevice)) {
                            // The device object is read from the intent's parcelable extra, and
                            // its string form is written to the debug log.
                            UsbDevice devArc = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                            LOG.D(string.Format("permission denied for device {0}", devArc));
                        } else {
                            if (!string.IsNullOrEmpty(Android.Hardware.Usb.UsbManager.ExtraAccessory)) {
                                UsbAccessory devAcc = (UsbAccessory)intent.GetParcelableExtra(UsbManager.ExtraAccessory);
                                LOG.D(string.Format("permission denied for accesory {0}", devAcc));
                            }
                        }

                    }

                }
                else
                {
                    //Recheck for Devices
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Forwards every broadcast to the delegate given at construction. This lets the outer
        /// instance method OnReceive handle discovery events and update the static scan state.
        /// </summary>
        class BluetoothReceiver : BroadcastReceiver
        {
            private readonly Action<BluetoothReceiver, Context, Intent> _receive;

            protected internal BluetoothReceiver(Action<BluetoothReceiver, Context, Intent> receive)
            {
                _receive = receive;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                _receive(this, context, intent);
            }
        }


        /// <summary>
        /// Request codes that OnActivityResult and OnRequestPermissionsResult dispatch on. Each
        /// flow needs its own code, or a result would reach the wrong handler.
        /// </summary>
        private const int INSTALL_REQUEST_CODE = 0;
        const int PERMISSIONS_REQUEST_CODE = 222;
        private const int REQUEST_ENABLE_BT = 1;
        private const int PICK_GEOID_GRIDFILE = 2;
        const int REQUEST_ENABLE_LOCATION = 3;
        private const int GET_CATALYST_LOGFILE = 700;

        /// <summary>
        /// Cached after its first computation by DeviceName, so the serial suffix is added only
        /// once per process.
        /// </summary>
        static string deviceName;
        /// <summary>
        /// Last support diagnostic that was logged. IsCatalystDA1Supported compares against it so
        /// that repeated identical diagnostics are not logged again.
        /// </summary>
        static string lastDeviceIssue;
        /// <summary>
        /// Set by RequestCriticalPermissions and cleared when the permission result arrives through
        /// either static callback.
        /// </summary>
        static bool permissionRequestRunning = false;

        public TMM.Model.Data.IHardwareInfo HardwareInfo
        {
            get
            {
                // A new AndroidHardwareInfo is built on every access, wrapping the shared Context.
                return new AndroidHardwareInfo(Context);
            }
        }

        public string DeviceName
        {
            get
            {
                //Don't call it very often, device name is constant
                if (deviceName != null)
                    return deviceName;

                // get BLE name or construct from manufacturer and model
                try
                {
                    // If there is no default adapter or reading its name throws, the exception is
                    // swallowed and the manufacturer and model fallback below supplies the name.
                    deviceName = Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Name;
                }
                catch (System.Exception)
                {
                }
                if (string.IsNullOrEmpty(deviceName))
                {
                    string manufacturer = Build.Manufacturer;
                    string model = Build.Model;
                    // Avoids repeating the maker. For example, manufacturer "Maker" with model
                    // "Maker Z9" gives "Maker Z9", while model "Z9" gives "Maker Z9".
                    if (model.StartsWith(manufacturer))
                    {
                        deviceName = model;
                    }
                    else
                    {
                        deviceName = manufacturer + " " + model;
                    }
                }

                string sn = "";
                try
                {
                    // Reads hidden system properties through Java reflection. Any failure,
                    // including a missing class or method, leaves sn empty. Because the second
                    // property is read last, its value wins when both are set.
                    Java.Lang.Class sysprops = Java.Lang.Class.ForName("android.os.SystemProperties");
                    Java.Lang.Reflect.Method get = sysprops.GetMethod("get",
                       new Java.Lang.Class[] { Java.Lang.Class.ForName("java.lang.String") });
                    try
                    {
                        string s = (string)get.Invoke(sysprops, "ril.serialnumber");
                        if (!string.IsNullOrEmpty(s))
                        {
                            sn = s;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    //Get internal serial number
                    try
                    {
                        string s = (string)get.Invoke(sysprops, "sys.serialnumber");
                        if (!string.IsNullOrEmpty(s))
                        {
                            sn = s;
                        }

                    }
                    catch (System.Exception)
                    {
                    }
                }
                catch (System.Exception)
                {
                }
                if (!string.IsNullOrEmpty(sn))
                {
                    // Appends the serial in parentheses. For example, "Maker Z9" with serial
                    // "ABC123" becomes "Maker Z9 (ABC123)".
                    string sfix = " (" + sn + ")";
                    deviceName = deviceName + sfix;
                }

                return deviceName;
            }
        }

        public string AppVersion
        {
            get
            {
                return Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName + "." +
                    Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionCode.ToString();
            }
        }

        public string OSVersion
        {
            get
            {
                return "Android version: " + Build.VERSION.Release;
            }
        }

        public string FormatAsDateString(System.DateTime date)
        {
            // Converts through a Java Calendar so that the formatting follows the user's locale
            // and date settings.
            return DateFormat.GetDateFormat(Context).Format(ConvertToCalendar(date).Time);
        }

        public string FormatAsDateTimeString(System.DateTime date)
        {
            Java.Util.Date jDate = ConvertToCalendar(date).Time;
            // The date and time are formatted separately with the system formats and joined by one
            // space.
            return DateFormat.GetDateFormat(Context).Format(jDate) + " " +
                DateFormat.GetTimeFormat(Context).Format(jDate);
        }

        public void SetupGeoidHeightCalculation()
        {
            // Opens a generic content picker that accepts any MIME type. The chosen file comes
            // back in OnActivityResult under PICK_GEOID_GRIDFILE and is copied there to a fixed
            // file name.
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            Activity.StartActivityForResult(intent, PICK_GEOID_GRIDFILE);
        }

        public bool IsUIActive()
        {
            return _activeActivitiesCount > 0;
        }

        /// <summary>
        /// Only queues the action. It runs on the next OnActvityResume, even if the UI is active at
        /// the time of the call.
        /// </summary>
        public void UpdateWhenUIIsActive(string key, Action action)
        {
            lock (PropertyUpdates)
            {
                PropertyUpdates[key] = action;
            }
        }

        /// <summary>
        /// Calendar.Instance starts at the current moment in the default time zone. Date and time
        /// fields are then overwritten from the DateTime, and milliseconds keep the current value.
        /// Java months start at zero, so the month is reduced by one: March (3) becomes 2.
        /// DateTime.Kind is not considered.
        /// </summary>
        static Calendar ConvertToCalendar(System.DateTime date)
        {
            Calendar c = Calendar.Instance;
            c.Set(date.Year, date.Month-1, date.Day, date.Hour, date.Minute, date.Second);
            return c;
        }

        /// <summary>
        /// Decision order: whitelist match gives GOOD, blacklist match gives NOT_SUPPORTED, and
        /// otherwise a heuristic uses total RAM, CPU feature flags, core count and maximum CPU
        /// frequency. Any exception in the heuristic, including a missing /proc or /sys file, gives
        /// UNKNOWN.
        /// </summary>
        public CatalystSupportResult IsCatalystDA1Supported()
        {
            if (this.IsDeviceOnCatalystWhitelist())
            {
                return CatalystSupportResult.GOOD;
            }

            if (this.IsDeviceOnCatalystBlacklist())
            {
                return CatalystSupportResult.NOT_SUPPORTED;
            }

            try
            {

                ActivityManager actManager = (ActivityManager)Context.GetSystemService(Context.ActivityService);

                ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
                actManager.GetMemoryInfo(memInfo);
                // Bytes to megabytes with 0x100000, which is 1048576. For example, 3221225472
                // bytes gives 3072.
                long totalMb = memInfo.TotalMem / 0x100000L;

                bool hasPmull = false;
                bool isArm = false;
                bool is64bit = false;
                bool isIntel = false;
                int coresFound = 1;

                string cpuFeatures = string.Empty;
                try
                {
                    cpuFeatures = File.ReadAllText("/proc/cpuinfo");
                }
                catch (FileNotFoundException)
                {
                    LOG.I("Could not read cpu frequency file");
                    // The rethrow reaches the outer catch, so a missing cpuinfo file makes the
                    // result UNKNOWN.
                    throw;
                }

                if (!string.IsNullOrEmpty(cpuFeatures))
                {
                    // Lowercasing makes the marker search case-insensitive. Each IndexOf test
                    // needs a result greater than zero, so a marker at the very start of the text
                    // is not counted.
                    cpuFeatures = cpuFeatures.ToLowerInvariant();

                    bool hasNeon = cpuFeatures.IndexOf(" idiva") > 0;  // cortex-A8 Samsung Galaxy S Advance
                    hasPmull = cpuFeatures.IndexOf(" pmull") > 0; // Xperia XA2 ultra
                    bool has64Bit =  cpuFeatures.IndexOf("aarch64") > 0; // Xperia XA2 ultra
                    has64Bit |= cpuFeatures.IndexOf(" asimd") > 0; // Xperia L3
                    has64Bit |= Build.Supported64BitAbis.Count() > 0; // Samsung A5
                    // isArm is true when pmull or any 64-bit indicator was found, and further
                    // flags below can also set it.
                    isArm = hasPmull | has64Bit;
                    isArm |= cpuFeatures.IndexOf(" evtstrm") > 0; // Xperia XA2 ultra
                    isArm |= cpuFeatures.IndexOf(" crc32") > 0; // Xperia XA2 ultra

                    //Search for exynos CPUS
                    int ex = cpuFeatures.IndexOf("exynos");
                    // The model-number check runs only when the flags did not already set isArm.
                    // It looks at no more than 20 characters starting at the marker, so later text
                    // in cpuinfo cannot match.
                    if (!isArm && ex > 0)
                    {
                        string verData = cpuFeatures.Substring(ex, Math.Min(20, cpuFeatures.Length - ex)); // Search 20 chars, not whole thing

                        int n = verData.IndexOf("5");
                        // For example, verData "exynos 5433 octa" gives n = 7 and Substring(7, 4)
                        // = "5433", so isArm becomes true.
                        isArm |= n > 0 && n + 4 <= verData.Length && verData.Substring(n, 4) == "5433"; // Search for 5433

                        n = verData.IndexOf("7");
                        // True when the character after the first '7' is a space, or when the
                        // character three after it is a digit. For example, "exynos 7885" gives n
                        // = 7, verData[8] = '8' and verData[10] = '5', a digit, so the check
                        // passes. The n + 4 bound keeps index n + 3 in range.
                        isArm |= n > 0 && n + 4 <= verData.Length && (verData[n + 1] == ' ' || char.IsDigit(verData[n + 3])); // Search for "7 {NON-DIGIT} OR 78{DIGIT}"

                        n = verData.IndexOf("8");
                        isArm |= n > 0 && n + 4 <= verData.Length && (verData[n + 1] == ' ' || char.IsDigit(verData[n + 3])); // Search for "8 {NON-DIGIT} OR 89{DIGIT}"

                        n = verData.IndexOf("9");
                        isArm |= n > 0 && n + 4 <= verData.Length && (verData[n + 1] == ' ' || char.IsDigit(verData[n + 3])); // Search for "9 {NON-DIGIT} OR 99{DIGIT}"
                    }

                    // is64bit combines the neon marker with every indicator gathered into isArm,
                    // so any ARM indicator also counts as 64-bit here.
                    is64bit = hasNeon | isArm;

                    isIntel |= cpuFeatures.IndexOf("intel") > 0;
                    isIntel |= cpuFeatures.IndexOf("placeholder") > 0; // Xtreme Comlink Emulator

                }

                try
                {
                    // kernel_max holds the highest CPU index, so cores are that value plus one:
                    // "7" gives 8. A value of 0 leaves coresFound at 1, and a parse error goes to
                    // the outer catch.
                    string kernelMaxInfo = File.ReadAllText("/sys/devices/system/cpu/kernel_max");
                    if (!string.IsNullOrEmpty(kernelMaxInfo))
                    {
                        int cpuKernel = Int32.Parse(kernelMaxInfo);
                        if (cpuKernel > 0)
                            coresFound = cpuKernel + 1;
                    }
                }
                catch (FileNotFoundException)
                {
                    LOG.I("Could not read cpu kernel file");
                    throw;
                }

                long cpuMax = GetMaxMHz();

                // The boost applies only to frequency comparisons and needs pmull, more than four
                // cores and more than 1536 MB. The printed MHz value does not include it.
                int boost = 0;
                if (hasPmull && coresFound > 4 && totalMb > 1.5 * 1024)
                {
                    boost = 150;  // More High than sim S2 (1200), Galaxy TAB-E-T561 (1100)
                }

                CatalystSupportResult result;

                // NOT_SUPPORTED when RAM is under 1536 MB, there are fewer than 4 cores, or
                // frequency plus boost is at most 1400. Otherwise MARGINAL when it is at most 1600
                // or a CPU flag is missing or set the wrong way. Example: 6 cores, 2048 MB, pmull
                // and 1300 MHz give 1450, which passes the first test but not the second, so the
                // result is MARGINAL.
                if (totalMb < 1.5 * 1024 || coresFound < 4 || (cpuMax + boost) <= 1.4 * 1000)
                {
                    result = CatalystSupportResult.NOT_SUPPORTED;
                }
                else if ((cpuMax + boost) <= 1.6 * 1000 || !is64bit || !isArm || isIntel)
                {
                    result = CatalystSupportResult.MARGINAL;
                }
                else
                {
                    result = CatalystSupportResult.GOOD;
                    // A GOOD result from the heuristic is logged only while nothing has been
                    // logged before in this process.
                    if (lastDeviceIssue == null)
                    {
                        lastDeviceIssue = "OK Device not on DA1 whitelist: " + Build.Manufacturer + " - " + Build.Model;
                        LOG.I(lastDeviceIssue);
                    }
                }

                switch (result)
                {
                    case CatalystSupportResult.GOOD:
                        break;
                    default:
                        // Builds a diagnostic from a prefix and tags. The RAM tag uses 1792 MB,
                        // which is higher than the 1536 MB limit used in the decision, so a
                        // MARGINAL device with 1700 MB gets " 1700Mb". Example: 1300 MHz with
                        // boost gives "Not Recommended - 1300MHz".
                        var issue = ((result == CatalystSupportResult.NOT_SUPPORTED) ? "Not Supported -"
                                                                                     : "Not Recommended -");
                        if (coresFound < 4)
                        {
                            issue += string.Format(" {0}cores", coresFound);
                        }
                        if ((cpuMax + boost) <= 1.6 * 1000)
                        {
                            issue += string.Format(" {0}MHz", cpuMax);
                        }
                        if (totalMb < 1.75 * 1024)
                        {
                            issue += string.Format(" {0}Mb", totalMb);
                        }
                        if (!is64bit && isArm)
                        {
                            issue += " lowCPU";
                        }
                        if (isIntel)
                        {
                            issue += " INTEL";
                        }

                        if (!isArm)
                        {
                            issue += " 32-bit";
                        }

                        if (issue != "")
                        {
                            // Logs only when the text differs from the last logged diagnostic,
                            // then remembers it, so repeated calls on the same device log once.
                            if (lastDeviceIssue == null || !issue.Equals(lastDeviceIssue))
                            {
                                lastDeviceIssue = issue;
                                LOG.I("Flagged DA1 Support: " + Build.Model + " - " + lastDeviceIssue);
                            }
                        }

                        break;
                }

                return result;
            }
            catch (Exception ex)
            {
                // The log tag is a fixed string. Every failure in the heuristic, such as a parse
                // error or an unreadable file, gives UNKNOWN.
                LOG.E("GetCpuCores", ex);
                return CatalystSupportResult.UNKNOWN;
            }
        }

        private bool IsDeviceOnCatalystBlacklist()
        {
            // Both the manufacturer and device strings are lowercased before the substring match,
            // so case does not matter.
            if (Build.Manufacturer.ToLowerInvariant().Contains("brimeto")
                && Build.Device.ToLowerInvariant().Contains("ee773x"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The model list is checked only when the model has more than four characters. The fixed
        /// manufacturer and model checks after it apply whatever the model length.
        /// </summary>
        private bool IsDeviceOnCatalystWhitelist()
        {

            var model = Build.Model;

            if (model != null && model.Length > 4)
            {

                // Models from the manufacturer matched here are normalized to begin with "SM-": an
                // eight-character prefix is removed if present, and "SM-" is added if missing. For
                // example, "G930A" becomes "SM-G930A" and then matches the "SM-G930" entry.
                if (Build.Manufacturer.ToUpperInvariant().Contains("SAMSUNG"))
                {
                    // Rationalize Samsung models
                    if (model.ToUpperInvariant().StartsWith("SAMSUNG-"))
                    {
                        model = model.Substring(8);
                    }

                    if (!model.StartsWith("SM-"))
                    {
                        model = "SM-" + model;
                    }
                }

                // Entries are prefixes of model names. The second loop below also matches entries
                // longer than five characters anywhere inside the model.
                var AllowedModels = new List<string>()
                {
                    // Phones
                    "SM-G980",
                    "SM-G981",
                    "SM-G985",
                    "SM-G986",
                    "SM-G988",
                    "SM-G970",
                    "SM-G973",
                    "SM-G975",
                    "SM-G977",
                    "SM-G770",
                    "SM-G960",
                    "SM-G965",
                    "SM-G950",
                    "SM-G955",
                    "SM-G892A",
                    "SM-G930",
                    "SM-G935",
                    "SM-G891A",
                    "SM-G920",
                    "SM-G925",
                    "SM-G928",
                    "SM-G890",
    

                    "SM-N970",
                    "SM-N971",
                    "SM-N975",
                    "SM-N976",
                    "SM-N770",
                    "SM-N960",
                    "SM-N950",
                    "SM-N930",
                    "SM-N920",

                    "SM-T720",


                    // Tablets
                    "SM-T835",
                    "SM-T82",
                    "SM-T81",
                    "SM-T71",
                    "SM-T390",



                    "SM-A515",
                    "SM-A516",
                    "SM-A715",
                    "SM-A716",
                    "SM-A805",
                    "SM-A705",
                    "SM-A606",
                    "SM-A505",
                    "SM-A405",
                    "SM-A305",
                    "SM-G887",
                    "SM-A8850",
                    "SM-A920",
                    "SM-A730",
                    "SM-A530",
                    "SM-A720",
                    "SM-A520",
                    "SM-J810",
                    "SM-J730",

                    "Pixel",

                    // Motorola
                    "XT1967", // e6s
                    "XT1955", // e6 plus
                    "XT1962", // z4
                    "XT1952", // e6
                    "XT1926", //x
                    "XT1925", //x4
                    "Moto G (5", // g
                    "Moto X4", // x4
                    "Moto Z", // Z

                    "Lenovo PB2-690",


                    "XT1585",

                    // NVIDIA SHIELD
                    "SHIELD",


                    "SGP7",

                    "SO-05G",
                    "SOT31", // ROW

                    "!!! End of the Whitelist !!!",
                };

                foreach (var modelPf in AllowedModels)
                {
                    // The first pass is a case-sensitive ordinal prefix test against every entry.
                    if (model.StartsWith(modelPf))
                    {
                        return true;
                    }
                }


                foreach (var modelPf in AllowedModels)
                {
                    // Substring pass. "SM-G980" has seven characters, so it also matches "X
                    // SM-G980F". Short entries such as "SGP7" or "Pixel" match only as prefixes in
                    // the first pass.
                    if (modelPf.Length > 5 && model.Contains(modelPf))
                    {
                        return true;
                    }
                }
            }

            // An exact, case-sensitive comparison of both strings. This runs even when the model
            // was too short for the list checks.
            if (Build.Manufacturer.Equals("BullittGroupLimited"))
            {
                if (Build.Model.Equals("S60"))
                {
                    return true;
                }
            }

            // A manufacturer and device substring pair, lowercased, that is accepted apart from
            // the model list.
            if (Build.Manufacturer.ToLowerInvariant().Contains("brimeto")
                && Build.Device.ToLowerInvariant().Contains("tdc600"))
            {
                return true;
            }


            return false;
        }


        public bool IsBBServiceRunning()
        {
            ActivityManager manager = (ActivityManager)Context.GetSystemService(Context.ActivityService);
            // Looks at up to 65535 running service records and returns true at the first one whose
            // class name starts with the package string.
            foreach (ActivityManager.RunningServiceInfo service in manager.GetRunningServices(65535))
            {
                string bbServicePackage = "com.brimeto.bluebottle.service";
                int lengthBBService = bbServicePackage.Length;
                // The length check keeps Substring in range. Together with the comparison after
                // it, this works as an ordinal prefix test.
                if (service.Service.ClassName.Length >= lengthBBService)
                {
                    if (service.Service.ClassName.Substring(0, lengthBBService).Equals(bbServicePackage))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Looks first among attached USB devices, where the phone is the host, then among USB
        /// accessories. The ref argument is left as it is when a permission request is started or
        /// when it is already set and the hardware is still present. It is set to a new
        /// CatalystDevice on first detection and to null when nothing matches.
        /// </summary>
        public void CheckAndConnectDA1(ref CatalystDevice ConnectedAntenna)
        {

            UsbManager usbManager = (UsbManager)Context.GetSystemService(Context.UsbService);

            // Check USB DEVICES for Catalyst

            foreach (UsbDevice thisDevice in usbManager.DeviceList.Values)
            {
                int vid = thisDevice.VendorId;  // 1746=0x6D2, 2464=0x9A0, 4263=0x10A7, 2462=0x99E, 1003=0x3EB

                int pid = thisDevice.ProductId;  //256=0x100, 16=0x10, 1156=0x484, 32776=0x8008, 68=0x44

                // Only this one vendor and product id pair is treated as the receiver. Every other
                // USB device is passed over.
                if (vid == 0x99E && pid == 0x0602)
                {
                    if (!usbManager.HasPermission(thisDevice))
                    {
                        // Permission dialogs are requested only while an activity is in the
                        // foreground. In the background the method returns with no change, so a
                        // later call can ask again.
                        if (IsActivityInBackground())
                            return;

                        //no permission yet, request it
                        var intentMain = PendingIntent.GetBroadcast(Context, 0, new Intent(ACTION_USB_PERMISSION), 0);
                        var filterMain = new IntentFilter(ACTION_USB_PERMISSION);
                        // The receiver's callback is empty, so this receiver only logs a denial. A
                        // granted permission is acted on by the next call to this method.
                        Context.RegisterReceiver(new UsbBroadcastReceiver(() =>
                        {
                        }), filterMain);
                        usbManager.RequestPermission(thisDevice, intentMain);
                        return;
                    }

                    if (ConnectedAntenna == null)
                    {
                        var connectedAntenna = new CatalystDevice();

                        // ProductName and SerialNumber are read only on API 21 or later. Split
                        // must give exactly two parts, so a name with no dash or with several
                        // dashes skips version parsing. The text after the dash keeps its leading
                        // space when it is passed on.
                        if ((int)Android.OS.Build.VERSION.SdkInt >= 21) //Works for Pie! (28)
                        {
                            //https://developer.android.com/reference/android/hardware/usb/UsbDevice#getSerialNumber()
                            //https://developer.android.com/reference/android/hardware/usb/UsbDevice#getVersion()

                            var strRevNum = thisDevice.ProductName; // TRACK Catalyst DA1 Receiver - 2.08.003, app v2.4.0
                            LOG.D("USB ProductName: " + strRevNum);
                            var parts = strRevNum.Split('-');
                            if (parts.Length == 2)
                            {
                                connectedAntenna.ParseVersionString(parts[1]);
                            }

                            connectedAntenna.SerialNumber = thisDevice.SerialNumber;
                        }

                        // The USB-device path is marked HostMode false, and the accessory path
                        // below sets HostMode true.
                        connectedAntenna.HostMode = false;
                        ConnectedAntenna = connectedAntenna;
                    }
                    return;
                }
            }

            // Check for USB Accessory if Device was not found
            UsbAccessory[] accessoryList = usbManager.GetAccessoryList();
            if (accessoryList != null)
            {
                foreach (UsbAccessory thisAccessory in accessoryList)
                {
                    if (thisAccessory != null)
                    {
                        // Needs an exact manufacturer match and a model that starts with the
                        // product text. IndexOf == 0 is a prefix test.
                        if ((thisAccessory.Manufacturer.Equals("Brimeto Navigation")) &&
                            (thisAccessory.Model.IndexOf("Catalyst DA1") == 0))
                        {
                            if (!usbManager.HasPermission(thisAccessory))
                            {
                                if (IsActivityInBackground())
                                    return;

                                //no permission yet, request it
                                var intentMain = PendingIntent.GetBroadcast(Context, 0, new Intent(ACTION_USB_PERMISSION), 0);
                                var filterMain = new IntentFilter(ACTION_USB_PERMISSION);
                                Context.RegisterReceiver(new UsbBroadcastReceiver(() =>
                                {
                                }), filterMain);
                                usbManager.RequestPermission(thisAccessory, intentMain);
                                return;
                            }

                            if (ConnectedAntenna == null)
                            {
                                var connectedAntenna = new CatalystDevice()
                                {
                                    SerialNumber = thisAccessory.Serial,
                                    HostMode = true,
                                };

                                // Accessories report their version string directly, so it is
                                // parsed as it stands with no splitting.
                                connectedAntenna.ParseVersionString(thisAccessory.Version);
                                ConnectedAntenna = connectedAntenna;
                            }
                            return;
                        }
                    }
                }
            }

            // Reached only when neither a matching device nor a matching accessory is attached,
            // which tells the caller the receiver is gone.
            ConnectedAntenna = null;
        }

        public bool HasOTGSupport()
        {
            return Context.PackageManager.HasSystemFeature(PackageManager.FeatureUsbHost);
        }

        /// <summary>
        /// Checks cpu0 to cpu7. For each CPU it reads both cpuinfo_max_freq and the time_in_state
        /// table and keeps the highest value found overall. Values of 1000 or less are ignored, and
        /// the rest are divided by 1024. For example, "1843200" gives 1800. The result is 0 if
        /// nothing could be read.
        /// </summary>
        public int GetMaxMHz()
        {
            int max = 0;
            // Query Linux CPU Frequency file

            for (int i = 0;i<8;i++)
            {
                //for each cpu

                var strCpu = "cpu" + i.ToString();
                //Try maxFreq


                try
                {
                    var freqFile = "/sys/devices/system/cpu/cpuX/cpufreq/cpuinfo_max_freq";
                    freqFile = freqFile.Replace("cpuX", strCpu);


                    string strMaxFreq = "";
                    try
                    {
                        // A missing or unreadable file throws IOException, which leaves the string
                        // empty so this source is skipped.
                        strMaxFreq = File.ReadAllText(freqFile);

                    }
                    catch (IOException)
                    {
                    }

                    if (!string.IsNullOrEmpty(strMaxFreq))
                    {
                        // A parse failure goes to the outer catch and skips only this CPU's first
                        // source. The time_in_state search below still runs.
                        long thisMax = long.Parse(strMaxFreq);
                        if (thisMax > 1000)
                        {
                            int thisMaxMhz = (int)(thisMax / 1024);
                            if (thisMaxMhz > max)
                            {
                                max = thisMaxMhz;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // ALTERNATIVELY Look in time_in_state

                try
                {
                    var timeStatFile = "/sys/devices/system/cpu/cpuX/cpufreq/stats/time_in_state";
                    timeStatFile = timeStatFile.Replace("cpuX", strCpu);
                    // Tries the per-CPU stats path, then the per-CPU folder under cpufreq/stats,
                    // then a global file. The global file is the same for every CPU, so it may be
                    // read up to eight times.
                    if (!new FileInfo(timeStatFile).Exists)
                    {
                        timeStatFile = "/sys/devices/system/cpu/cpufreq/stats/cpuX/time_in_state";
                        timeStatFile = timeStatFile.Replace("cpuX", strCpu);
                        if (!new FileInfo(timeStatFile).Exists)
                        {
                            timeStatFile = "/sys/devices/system/cpu/cpufreq/all_time_in_state";
                        }
                    }

                    using (StreamReader sr = File.OpenText(timeStatFile))
                    {
                        string s;
                        while ((s = sr.ReadLine()) != null)
                        {
                            // Each line is "frequency time", separated by a tab or a space. Only
                            // the first token is kept. It needs more than six characters and a
                            // leading digit: "1843200 5321" gives 1800, while "998400" has six
                            // characters and is skipped.
                            s = s.Replace("\t", " ");
                            if (s.Contains(" "))
                            {
                                s = s.Substring(0, s.IndexOf(" "));
                            }
                            if (!string.IsNullOrEmpty(s) && s.Length > 6 && Char.IsDigit(s[0]))
                            {
                                long thisMax = long.Parse(s);
                                if (thisMax > 1000)
                                {
                                    int thisMaxMhz = (int)(thisMax / 1024);
                                    if (thisMaxMhz > max)
                                    {
                                        max = thisMaxMhz;
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Java.IO.IOException)
                {
                }
                catch (Exception)
                {
                }

            }

            // A 0 here falls under the 1400 limit in IsCatalystDA1Supported, so a device with
            // unreadable frequencies is rated NOT_SUPPORTED once its RAM and cores pass.
            if (max <= 0)
            {
                LOG.I("GetMaxMHz: No Speed");
            }

            return max;
        }

        public string StorageLocation
        {
            get
            {
                // The app-specific external files folder. GeoidFileLink and CopyUriToCachedFile
                // build their paths under it.
                return Context.GetExternalFilesDir(null).AbsolutePath;
            }
        }

        public long UsedMemory
        {
            get
            {
                // https://developer.android.com/training/articles/memory
                // https://docs.microsoft.com/en-us/dotnet/api/system.gc.totalmemory?view=netcore-3.1
                var runtime = Java.Lang.Runtime.GetRuntime();
                // Measures the Java runtime heap in bytes as total minus free. The .NET GC heap is
                // not counted.
                return runtime.TotalMemory() - runtime.FreeMemory(); // Used
            }
        }

        public void LogInfo(string tag, string message)
        {
            Android.Util.Log.Info(tag, message);
        }

        public void LogDebug(string tag, string message)
        {
            Android.Util.Log.Debug(tag, message);
        }

        public void LogError(string tag, string message)
        {
            Android.Util.Log.Error(tag, message);
        }

        public void NotifyOldLogfile(FileInfo file)
        {
            // Sends a media-scanner broadcast for the file, so the media store indexes it and
            // other apps can find it.
            Uri uri = Uri.FromFile(new Java.IO.File(file.FullName));
            var intent = new Intent(Intent.ActionMediaScannerScanFile);
            intent.SetData(uri);
            Context.SendBroadcast(intent);
        }


        public bool HasCriticalPermissions
        {
            get
            {
                // Before API 23, permissions are granted at install time, so the check always
                // passes there.
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    return criticalPermissions.All((x) => Context.CheckSelfPermission(x) == Permission.Granted);
                }
                return true;
            }
        }

        /// <summary>
        /// One list drives the grant check, the rationale check and the request, which keeps all
        /// three in agreement.
        /// </summary>
        readonly string[] criticalPermissions = {
            Android.Manifest.Permission.WriteExternalStorage,
            Android.Manifest.Permission.Internet,
            Android.Manifest.Permission.AccessNetworkState,
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.Bluetooth,
            Android.Manifest.Permission.WakeLock,
            Android.Manifest.Permission.ReadPhoneState,
        };

        public bool PermissionRequestRunning
        {
            get
            {
                return permissionRequestRunning;
            }
        }

        public bool ShouldShowPermissionRationale
        {
            get
            {
                // True when the platform advises showing a rationale for any one of the critical
                // permissions.
                return criticalPermissions.Any(x => Activity.ShouldShowRequestPermissionRationale(x));
            }
        }

        public void RequestCriticalPermissions()
        {
            // The flag is set before the dialog opens and stays set until
            // OnRequestPermissionsResult or OnActivityResult receives PERMISSIONS_REQUEST_CODE.
            permissionRequestRunning = true;
            Activity.RequestPermissions(criticalPermissions, PERMISSIONS_REQUEST_CODE);
        }

        public bool HasNetworkConnectivity
        {
            get
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)Context.GetSystemService(Context.ConnectivityService);
                NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
                // ActiveNetworkInfo is null when there is no default network, which counts as no
                // connectivity.
                return activeNetworkInfo != null && activeNetworkInfo.IsConnected;
            }
        }

        public bool IsDebuggable(string packageName)
        {
            try
            {
                ApplicationInfo appInfo = Context.PackageManager.GetApplicationInfo(packageName, 0);
                // Tests the debuggable bit in the application flags. Any exception, such as a
                // package that is not installed, gives false.
                return (appInfo.Flags & ApplicationInfoFlags.Debuggable) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated. For each signature it
        /// yields two strings, SHA-1 first and then SHA-256, as uppercase hex bytes joined by
        /// colons, for example bytes 0A and FF give "0A:FF". A package that cannot be found gives
        /// an empty sequence.
        /// </summary>
        public IEnumerable<string> GetProcessSignature(string packageName)
        {
            Signature[] signatureBytes;
            if ((int)Build.VERSION.SdkInt < 28)
            {
                PackageInfo pInfo;
                try
                {
                    pInfo = Context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Signatures);
                }
                catch (PackageManager.NameNotFoundException)
                {
                    LOG.E("Failed to get package signatures");
                    yield break;
                }
                signatureBytes = pInfo.Signatures.ToArray();
            }
            else
            {
                PackageInfo pInfo;
                try
                {
                    pInfo = Context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.SigningCertificates);
                }
                catch (PackageManager.NameNotFoundException)
                {
                    LOG.E("Failed to get package signatures");
                    yield break;
                }

                // From API 28 on, a package with several signers reports its current signers. A
                // single signer reports its certificate history, which may hold more than one
                // certificate.
                if (pInfo.SigningInfo.HasMultipleSigners)
                    signatureBytes = pInfo.SigningInfo.GetApkContentsSigners();
                else
                    signatureBytes = pInfo.SigningInfo.GetSigningCertificateHistory();
            }
            foreach (var signature in signatureBytes)
            {
                var signatureBytesSub = signature.ToByteArray();
                yield return SHA1.Create().ComputeHash(signatureBytesSub).Select(x => x.ToString("X2")).Aggregate((a, b) => a + ":" + b);
                yield return SHA256.Create().ComputeHash(signatureBytesSub).Select(x => x.ToString("X2")).Aggregate((a, b) => a + ":" + b);
            }
        }

        public bool IsPrimaryUser()
        {
            UserManager userManager = (UserManager)Context.GetSystemService(Context.UserService);
            // Returns true when there is no UserManager or the platform is older than M, so those
            // devices are treated as the primary user.
            if (userManager == null || Build.VERSION.SdkInt < BuildVersionCodes.M)
                return true; // no information on user, so we continue.
            return userManager.IsSystemUser;
        }

        public Brimeto.Ssi.Connection.IConnectionParameter GetServiceConnectionParameter(Brimeto.Ssi.ISensor sensor)
        {
            // Asks the sensor for a service-type connection parameter and fills in this app's
            // Context and package name before returning it.
            var cp = sensor.CreateConnectionParameter(ConnectionParameterType.Service) as IConnectionParameterAndroidServiceSettings;
            cp.Context = Context; // Establishing BB Service connection might fail if Context is not set
            cp.PackageName = Context.PackageName;
            return cp;
        }

        public string GetAdvertisingDeviceId()
        {
            // Reads the android_id secure setting through the content resolver.
            return Android.Provider.Settings.Secure.GetString(Context.ContentResolver, "android_id");
        }

        public void StartMockLocationKeepAliveService()
        {
            // Only broadcasts a custom action. Any receiver registered for these action names
            // reacts to it.
            var intent = new Intent("TMM.StartMockLocation");
            Context.SendBroadcast(intent);
        }

        public void StopMockLocationKeepAliveService()
        {
            var intent = new Intent("TMM.StopMockLocation");
            Context.SendBroadcast(intent);
        }

        public bool InstallNonMarketAppsAllowed()
        {
            // From API 26 on, the per-app install-sources permission is used. Older versions read
            // the global setting, where a missing value counts as 0, meaning not allowed.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                return Context.PackageManager.CanRequestPackageInstalls();
            }

            return Android.Provider.Settings.Secure.GetInt(Context.ContentResolver, "install_non_market_apps", 0) == 1;
        }

        public long GetAPKVersion(FileInfo apk)
        {
            // Reads the package metadata straight from the archive file without installing it.
            return Context.PackageManager.GetPackageArchiveInfo(apk.FullName, 0).LongVersionCode;
        }

        public string GetPackageName(FileInfo apk)
        {
            return Context.PackageManager.GetPackageArchiveInfo(apk.FullName, 0).PackageName;
        }

        public long GetPackageVersion(string packageName)
        {
            PackageManager pm = Context.PackageManager;
            try
            {
                PackageInfo info = pm.GetPackageInfo(packageName, 0);
                // Below API 28 the legacy int VersionCode is used. Any exception gives 0, so 0
                // means not installed or unreadable.
                if ((int)Build.VERSION.SdkInt < 28)
                    return info.VersionCode;
                return info.LongVersionCode;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public string GetPackageVersionStr(string packageName)
        {
            PackageManager pm = Context.PackageManager;
            try
            {
                // Any exception, including a package that is not installed, gives the text "Not
                // installed".
                return pm.GetPackageInfo(packageName, 0).VersionName;
            }
            catch (Exception)
            {
                return "Not installed";
            }
        }

        public int GetRecentBBService(string packageName)
        {
            try
            {
                var client = new HttpClient();
                // The store details page for the package, passed through Constants.ServerUrl
                // before the request.
                var url = Constants.ServerUrl("https://play.google.com/store/apps/details?id=" + packageName);

                // Blocks on .Result for both the request and the body read, so the calling thread
                // waits for the whole download.
                var html = client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
                HtmlDocument htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(html);
                var data = htmlDocument.DocumentNode.SelectNodes("//span[@class='htlgb']");
                String version = String.Empty;

                foreach (var node in data)
                {
                    // Uses the first span with the given class whose text starts a
                    // "number.number." pattern, for example "2.4.157".
                    if (Regex.IsMatch(node.InnerText, @"[0-9]+\.[0-9]+\..*"))
                    {
                        version = node.InnerText;
                        break;
                    }
                }
                // Removes every "number.number." match, so "2.4.157" becomes "157" and parses to
                // 157. Text that does not parse, such as "157 beta", gives 0 through TryParse.
                version = Regex.Replace(version, @"[0-9]+\.[0-9]+\.", "");
                int.TryParse(version, out int versionInt);
                return versionInt;
            }
            catch
            {
                // Any failure gives 0, such as a network error or a page with no matching span,
                // where SelectNodes returns null.
                return 0;
            }
        }

        /// <summary>
        /// Copies an APK from the app assets into the external cache under its name without
        /// extension, for example "svc-1.2.apk" becomes "svc-1.2". An existing extracted file is
        /// reused. Before a new extraction, cache files whose names contain filePrefix are deleted.
        /// Any failure is logged and gives null.
        /// </summary>
        public FileInfo ExtractAPK(string filePrefix, string apkName)
        {

            //
            // a-a. Get the absolute filename
            //
            try
            {
                string fileStrip = System.IO.Path.Combine(Context.ExternalCacheDir.AbsolutePath, 
                    System.IO.Path.GetFileNameWithoutExtension(apkName));
                string filepath = System.IO.Path.Combine(Context.ExternalCacheDir.AbsolutePath, apkName);
                if (!System.IO.File.Exists(fileStrip))
                {
                    // whipe out old apks
                    Java.IO.File[] filenames2 = Context.ExternalCacheDir.ListFiles();
                    for (int i = 0; i < filenames2.Length; i++)
                    {
                        if (filenames2[i].Name.Contains(filePrefix))
                        {
                            filenames2[i].Delete();
                        }
                    }

                    // Extract it
                    using (Stream inputStream = Context.Assets.Open(apkName))
                    {
                        using (var destination = System.IO.File.Create(filepath))
                        {
                            inputStream.CopyTo(destination);
                        }
                    }

                    // The copy is written under the full name first and then moved to the stripped
                    // name. Since the reuse check looks only at the stripped name, an interrupted
                    // copy is not mistaken for a finished one.
                    System.IO.File.Move(filepath, fileStrip);
                }
                return new FileInfo(fileStrip);
            }
            catch (System.Exception ex)
            {
                LOG.E("", ex);
                return null;
            }

        }

        public string FindAssetFile(string prefix)
        {
            try
            {
                // Lists the asset root and returns the first name starting with the prefix, in the
                // order AssetManager lists them. It returns null when nothing matches or listing
                // throws IOException.
                var filenames = Context.Assets.List("");
                if (filenames.Length > 0)
                {
                    foreach (var filename in filenames)
                    {
                        if (filename.StartsWith(prefix)) return filename;
                    }
                }
            }
            catch (IOException)
            {
            }
            return null;
        }

        public void InstallPackage(InstallHelper.PackageDetails details)
        {
            if (InstallHelper.AllowSideloading() && details.LocalAPK != null)
            {
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    Uri apkUri = FileProvider.GetUriForFile(Context, Context.PackageName + ".fileprovider", new Java.IO.File(details.LocalAPK.FullName));
                    Intent installApk = new Intent(Intent.ActionInstallPackage);
                    installApk.SetData(apkUri);
                    installApk.SetFlags(ActivityFlags.GrantReadUriPermission);
                    Activity.StartActivityForResult(installApk, INSTALL_REQUEST_CODE);
                }
                else
                {
                    // Older versions open the raw file URI with the APK MIME type.
                    var apkUri = Uri.FromFile(new Java.IO.File(details.LocalAPK.FullName));
                    var installApk = new Intent(Intent.ActionView);
                    installApk.SetDataAndType(apkUri, "application/vnd.android.package-archive");
                    Activity.StartActivityForResult(installApk, INSTALL_REQUEST_CODE);
                }
            }
            else
            {
                try
                {
                    // When sideloading is not allowed or there is no local APK, the store app is
                    // opened. If no activity handles the market URI, the web store page is opened
                    // instead. Every branch reports back under INSTALL_REQUEST_CODE.
                    Activity.StartActivityForResult(
                        new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + details.PackageName)),
                        INSTALL_REQUEST_CODE);
                }
                catch (ActivityNotFoundException)
                {
                    Activity.StartActivityForResult(
                    new Intent(Intent.ActionView,
                    Uri.Parse("http://play.google.com/store/apps/details?id=" + details.PackageName)),
                    INSTALL_REQUEST_CODE);
                }
            }
        }

        public void RegisterUSBChangeListener(Action action)
        {
            // SET USB RECEIVER
            IntentFilter usbFilter = new IntentFilter();
            usbFilter.AddAction(UsbManager.ActionUsbDeviceAttached);
            usbFilter.AddAction(UsbManager.ActionUsbDeviceDetached);
            // Each call registers a new receiver. The action runs on every attach and detach
            // broadcast.
            Context.RegisterReceiver(new UsbBroadcastReceiver(action), usbFilter);
        }

        /// <summary>
        /// Meant to be called from the host activity's result handler, and dispatches on the
        /// request code. The result code is not checked in any branch, so a cancelled dialog still
        /// runs the follow-up step.
        /// </summary>
        public static void OnActivityResult(int requestCode, Result result, Intent data)
        {
            if (requestCode == INSTALL_REQUEST_CODE)
            {
                var helper = Xamarin.Forms.DependencyService.Get<InstallHelper>();
                // Install results continue the service installs only when InstallHelper reports
                // the status as updated.
                if (helper.UpdateInstallStatus())
                {
                    helper.DoInstallServices(false);

                    return;
                }

            }
            else if (requestCode == PERMISSIONS_REQUEST_CODE)
            {
                permissionRequestRunning = false;
            }
            else if (requestCode == REQUEST_ENABLE_BT || requestCode == REQUEST_ENABLE_LOCATION)
            {
                // Runs the continuation stored by CheckBluetoothIsEnabledAndRun for both the
                // Bluetooth and location codes. If neither flow has set it, scanAction is null.
                scanAction.Invoke();
            }
            else if (requestCode == PICK_GEOID_GRIDFILE)
            {
                try
                {
                    if (data == null)
                        return;
                    
                    // The picked grid file is copied to a fixed name in the app's Brimeto/Tmp
                    // folder, replacing any earlier copy. A cancelled pick gives null data and is
                    // ignored.
                    var geoidGridFile = CopyUriToCachedFile(data.Data, "geoidgridfile.ggf");

                }
                catch (Exception ex)
                {
                    LOG.E("Gridfile reading and caching", ex);
                }
            }
            else if (requestCode == GET_CATALYST_LOGFILE)
            {
                try
                {
                    if (data == null)
                    {
                        getCatalystServiceLogfileCallback(null);
                        return;
                    }

                    // The callback gets the copied file path. Cancellation and failures give null
                    // instead, so every result under this code reaches the callback.
                    var catalystServiceLogFile = CopyUriToCachedFile(data.Data, "catalyst_logs.zip");
                    getCatalystServiceLogfileCallback(catalystServiceLogFile);
                }
                catch (Exception ex)
                {
                    LOG.E("Failed to get catalyst logfile zip", ex);
                    getCatalystServiceLogfileCallback(null);
                }
            }
        }

        /// <summary>
        /// Copies content from a URI into StorageLocation/Brimeto/Tmp/filename. It creates the
        /// folder if needed and truncates any existing file, so a shorter copy leaves no stale
        /// tail.
        /// </summary>
        private static string CopyUriToCachedFile(Android.Net.Uri uri, string filename)
        {
            // Path.Combine with a single argument returns that argument unchanged, so subpath is
            // the fixed relative folder.
            string subpath = System.IO.Path.Combine("Brimeto/Tmp/"); // Allow Zebra backup 
            var tmpDir = new DirectoryInfo(System.IO.Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, subpath));
            tmpDir.Create();
            string outputFilename = System.IO.Path.Combine(tmpDir.FullName, filename);
            // Both streams are disposed when the copy finishes or fails, and any exception goes to
            // the caller's catch in OnActivityResult.
            using (Stream myInput = Context.ContentResolver.OpenInputStream(uri))
            using (Stream myOutput = OpenOrOverwriteFile(outputFilename)) myInput.CopyTo(myOutput);

            return outputFilename;
        }

        static FileStream OpenOrOverwriteFile(string filename)
        {
            // FileMode.Truncate sets an existing file's length to zero before writing, and a
            // missing file is created.
            return File.Exists(filename) ? 
                File.Open(filename, FileMode.Truncate, FileAccess.ReadWrite, FileShare.None) : 
                File.Create(filename);
        }

        /// <summary>
        /// Above API 28, if location is off, it asks Play services whether a settings dialog can
        /// fix it. If one can, the dialog opens, a continuation is stored and the method returns.
        /// Otherwise, a disabled Bluetooth adapter gets the enable prompt with doScan stored, an
        /// enabled adapter runs doScan, and a device with no adapter runs nothing.
        /// </summary>
        public async Task CheckBluetoothIsEnabledAndRun(Action doScan)
        {
            if ((int)Build.VERSION.SdkInt > 28)
            {
                var locationManager = (LocationManager)Context.GetSystemService(Context.LocationService);
                if (!locationManager.IsLocationEnabled)
                {
                    var googleApiClient = new GoogleApiClient.Builder(Activity)
                        .AddApi(LocationServices.API)
                        .Build();
                    // Connect is started and the settings check below runs without waiting for the
                    // connection to finish.
                    googleApiClient.Connect();

                    var builder = new LocationSettingsRequest.Builder();
                    LocationRequest request = LocationRequest.Create();
                    // These request settings only describe what the settings check should test. No
                    // location updates are requested here.
                    request.SetPriority(LocationRequest.PriorityHighAccuracy);
                    request.SetInterval(10000);
                    request.SetFastestInterval(5000);
                    builder.AddLocationRequest(request);
                    builder.SetAlwaysShow(true);

                    var locationSettingsResult = await LocationServices.SettingsApi.CheckLocationSettings(googleApiClient, builder.Build());

                    // Any other status code falls through to the Bluetooth check below.
                    if (locationSettingsResult.Status.StatusCode == LocationSettingsStatusCodes.ResolutionRequired)
                    {
                        // Runs after the location dialog returns. If location is now on, the whole
                        // check restarts, which leads to the Bluetooth step. Otherwise doScan runs
                        // straight away without checking Bluetooth. The recursive call is not
                        // awaited.
                        scanAction = () =>
                        {
                            // recursive
                            if (locationManager.IsLocationEnabled)
                            {
                                CheckBluetoothIsEnabledAndRun(doScan);
                            }
                            else
                            {
                                doScan();
                            }
                        };

                        locationSettingsResult.Status.StartResolutionForResult(Activity, REQUEST_ENABLE_LOCATION);

                        return;
                    }
                }
            }

            // With no adapter, doScan is never called.
            BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (mBluetoothAdapter != null && !mBluetoothAdapter.IsEnabled)
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                scanAction = doScan;
                Activity.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
            else if (mBluetoothAdapter != null)
            {
                doScan();
            }
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == PERMISSIONS_REQUEST_CODE)
            {
                // The flag is cleared whatever was granted. Callers check HasCriticalPermissions
                // to learn the outcome.
                permissionRequestRunning = false;
            }
        }

        public InstrumentType DefaultInstrumentType => DefaultInstrumentTypeForDevice();

        /// <summary>
        /// SP20 variants give SpSeriesSerial, then a device with an EmPower port gives EM100. An
        /// exception from either check, or no match, falls back to CatalystDA1.
        /// </summary>
        public static InstrumentType DefaultInstrumentTypeForDevice()
        {
            try
            {
                if (IsSP20Variant)
                    return InstrumentType.SpSeriesSerial;
                if (HasEmPowerPort)
                    return InstrumentType.EM100;
            }
            catch (Exception)
            {
            }
            return InstrumentType.CatalystDA1;
        }

        public enum DeviceTypes
        {
            UNKNOWN,
            TDC150,
            TDC100,
            SP20,
            MM50
        }


        /// <summary>
        /// The enable prompt is started without asking for a result, and the method returns false
        /// straight away. Callers have to check again after the user responds.
        /// </summary>
        public bool CheckBluetoothIsEnabled()
        {
            if (BluetoothAdapter.DefaultAdapter == null)
                return false;
            if (!IsBluetoothIsEnabled())
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                Activity.StartActivity(enableBtIntent);
                return false;
            }
            return true;
        }

        public bool IsBluetoothIsEnabled()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            return adapter != null && adapter.IsEnabled;
        }

        /// <summary>
        /// Every caller shares one running scan task. The task checks location above API 28,
        /// registers the discovery receiver, starts discovery and blocks its pool thread until
        /// discovery finishes. It then unregisters, clears the shared task under the lock so the
        /// next call starts a new scan, and returns the devices found.
        /// </summary>
        public Task<List<BluetoothDeviceInfo>> ScanBluetoothDevices()
        {
            lock (BTScanningGuard)
            {
                if (_btScanningTask != null)
                    return _btScanningTask;
                return _btScanningTask = Task.Run(() =>
                {
                    // android Q and R checks
                    if ((int)Build.VERSION.SdkInt > 28)
                    {
                        var locationManager = (LocationManager)Context.GetSystemService(Context.LocationService);
                        if (!locationManager.IsLocationEnabled)
                        {
                            // Above API 28, discovery needs location on. The user is told, the
                            // shared task is cleared so the next call can try again, and an empty
                            // list is returned.
                            Xamarin.Forms.DependencyService.Get<TMM.IMessage>().LongAlert("PleaseEnableLocationForBTScan".Translate());
                            lock (BTScanningGuard)
                            {
                                _btScanningTask = null;
                            }
                            return new List<BluetoothDeviceInfo>();
                        }
                    }

                    var filter = new IntentFilter();
                    filter.AddAction(BluetoothDevice.ActionFound);
                    filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
                    filter.AddAction(BluetoothAdapter.ActionDiscoveryStarted);
                    _bluetoothReceiver = new BluetoothReceiver(OnReceive);
                    Context.RegisterReceiver(_bluetoothReceiver, filter);
                    var adapter = BluetoothAdapter.DefaultAdapter;
                    // StartDiscovery returning false means no scan runs. The receiver is removed
                    // and an empty list is returned without waiting for the event.
                    if (adapter == null || !adapter.StartDiscovery())
                    {
                        Context.UnregisterReceiver(_bluetoothReceiver);
                        lock (BTScanningGuard)
                        {
                            _btScanningTask = null;
                        }
                        return new List<BluetoothDeviceInfo>();
                    }
                    // this blocks until Discovery finished event is received.
                    BTScanningFinishedEvent.WaitOne();
                    // Unregistering after the wait makes sure every found event of this scan has
                    // been received before the list is returned.
                    Context.UnregisterReceiver(_bluetoothReceiver);
                    lock (BTScanningGuard)
                    {
                        _btScanningTask = null;
                    }
                    // Returns the list instance that OnReceive filled. The next scan's
                    // DiscoveryStarted replaces the field with a new list, so a list already
                    // returned is not cleared by later scans.
                    return _foundBTDevices;
                });
            }
        }

        /// <summary>
        /// Handles the three discovery actions registered in ScanBluetoothDevices. Devices are
        /// appended with no duplicate check, so a device reported twice is listed twice. The list
        /// is created on the first found event if discovery-started has not arrived yet.
        /// </summary>
        void OnReceive(BluetoothReceiver bluetoothReceiver, Context context, Intent intent)
        {
            string action = intent.Action;
            if (BluetoothDevice.ActionFound == action)
            {
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                if (_foundBTDevices == null)
                    _foundBTDevices = new List<BluetoothDeviceInfo>();
                _foundBTDevices.Add(new BluetoothDeviceInfo() { Address = device.Address, Name = device.Name });
            }
            else if (BluetoothAdapter.ActionDiscoveryFinished == action)
            {
                // Scanning is finished, so we release the blocking call to get the scanning results
                BTScanningFinishedEvent.Set();
            }
            else if (BluetoothAdapter.ActionDiscoveryStarted == action)
            {
                // A fresh list for each discovery, so results from earlier scans do not carry
                // over.
                _foundBTDevices = new List<BluetoothDeviceInfo>();
            }
        }

        /// <summary>
        /// Opens developer settings. If the activity is missing and developer options are off, a
        /// specific alert is shown. Because of the when filter, a missing activity with developer
        /// options on goes to the general failure alert.
        /// </summary>
        public void OpenMockSystemSettings()
        {
            try
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDevelopmentSettings);
                intent.AddFlags(ActivityFlags.NewTask);
                Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException) when (!IsDeveloperOptionsEnabled())
            {
                DependencyService.Get<TMM.IMessage>().ShortAlert("mockLocationSetupFailedNoDeveloperOptions".Translate());
            }
            catch (Exception)
            {
                DependencyService.Get<TMM.IMessage>().ShortAlert("mockLocationSetupFailed".Translate());
            }
        }

        private bool IsDeveloperOptionsEnabled()
        {
            // JellyBean and older keep the flag in Secure settings, and later versions keep it in
            // Global. A missing value counts as off.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.JellyBean)
            {
                return Android.Provider.Settings.Secure.GetInt(Context.ContentResolver, Android.Provider.Settings.Secure.DevelopmentSettingsEnabled, 0) != 0;
            }
            else
            {
                return Android.Provider.Settings.Global.GetInt(Context.ContentResolver, Android.Provider.Settings.Global.DevelopmentSettingsEnabled, 0) != 0;
            }
        }

        public void DoFirmwareUpdate()
        {
            try
            {
                // NewTask is needed because the activity is started from a Context, not from an
                // Activity. The extra holds the asset name found by FirmwareFileName, which may be
                // null.
                Intent intent = new Intent(Context, typeof(TMM.FirmwareUpdate.activity.FirmwareUpdateActivity));
                intent.AddFlags(ActivityFlags.NewTask);
                intent.PutExtra("ImageFilePath", FirmwareFileName());
                Context.StartActivity(intent);
            }
            catch (Exception)
            {
                DependencyService.Get<TMM.IMessage>().ShortAlert("firmwareUpdateFailed".Translate());
            }
        }

        public double GetAvailableFirmwareVersion()
        {
            // Gives NaN when there is no firmware asset or its header fails any check.
            return FirmwareVersion(FirmwareFileName());
        }

        string FirmwareFileName()
        {
            return FindAssetFile("Serializer_");
        }

        double FirmwareVersion(string firmwareFileName)
        {
            if (firmwareFileName == null)
            {
                return Double.NaN;
            }

            try
            {
                FirmwareFileHeader header = LoadFirmwareHeader(firmwareFileName);
                if (header == null) return Double.NaN;

                // The header is rejected unless both the identifying constant and header version 1
                // match.
                if (header.magic_number != 0x00474D49) return Double.NaN;
                if (header.header_version != 0x01) return Double.NaN;

                // The version packs three bytes: bits 16 to 23 are major, 8 to 15 minor and 0 to 7
                // build, combined as major + minor/1000 + build/1000000. For example, 0x00020805
                // gives 2 + 0.008 + 0.000005 = 2.008005.
                double major = (header.fw_version & 0x00ff0000) >> 16;
                double minor = (header.fw_version & 0x0000ff00) >> 8;
                double build = (header.fw_version & 0x000000ff);
                return major + 0.001 * minor + 0.000001 * build;
            }
            catch (Exception)
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Fields are filled from consecutive 32-bit values at offsets 0 to 24 of the header. They
        /// are stored as long, so negative ints keep their sign.
        /// </summary>
        class FirmwareFileHeader
        {
            public long magic_number, header_version, fw_version, load_size, load_address;
            public long vector_table_address, data_adler_crc32;
        };

        FirmwareFileHeader LoadFirmwareHeader(string firmwareFileName)
        {
            try
            {
                Stream input = Context.Assets.Open(firmwareFileName);
                // Get 256-byte header
                byte[] buff = new byte[256];
                // One Read call must return all 256 bytes. A file shorter than the header, or a
                // short read, gives null.
                int bytesRead = input.Read(buff, 0, buff.Length);
                input.Close();
                if (bytesRead != 256)
                    return null;
                FirmwareFileHeader header = new FirmwareFileHeader();
                // BitConverter decodes each field in the machine's byte order.
                header.magic_number = BitConverter.ToInt32(buff, 0);
                header.header_version = BitConverter.ToInt32(buff, 4);
                header.fw_version = BitConverter.ToInt32(buff, 8);
                header.load_size = BitConverter.ToInt32(buff, 12);
                header.load_address = BitConverter.ToInt32(buff, 16);
                header.vector_table_address = BitConverter.ToInt32(buff, 20);
                header.data_adler_crc32 = BitConverter.ToInt32(buff, 24);
                return header;
            }
            catch (System.Exception ex)
            {
                LOG.E("Error", ex);
                return null;
            }
        }

        /// <summary>
        /// Measures the tight pixel bounds of the text at the given size in points on a temporary
        /// TextView, then divides by the scaled density to turn pixels into density-independent
        /// units.
        /// </summary>
        public double CalculateWidth(string text, double fontSize)
        {
            Android.Graphics.Rect bounds = new Android.Graphics.Rect();
            TextView textView = new TextView(Context);
            textView.SetTextSize(Android.Util.ComplexUnitType.Pt, (float)fontSize);
            textView.Paint.GetTextBounds(text, 0, text.Length, bounds);
            return bounds.Width() / Android.Content.Res.Resources.System.DisplayMetrics.ScaledDensity;
        }

        #region Battery Optimization Settings

        private static bool IsActivityInBackground()
        {
            return _activeActivitiesCount == 0;
        }

        /// <summary>
        /// Reinitializes popups and raises the visible-activity count. It then runs every queued
        /// update while holding the lock, in dictionary order, and clears the queue so each update
        /// runs once.
        /// </summary>
        public static void OnActvityResume()
        {
            RgPluginsPopupManager.TriggerReinitialization();
            _activeActivitiesCount++;
            if (_activeActivitiesCount > 0)
            {
                lock (PropertyUpdates)
                {
                    if (PropertyUpdates.Any())
                    { 
                        foreach(var action in PropertyUpdates.Values)
                        {
                            action();
                        }
                        PropertyUpdates.Clear();
                    }
                }
            }
        }

        public static void OnActvityPause()
        {
            _activeActivitiesCount--;
            // The clamp keeps an unmatched pause from making the count negative, which would
            // otherwise delay IsUIActive after the next resume.
            if (_activeActivitiesCount < 0) _activeActivitiesCount = 0;
        }

        public static void OnActvityDestroy()
        {
        }

        /// <summary>
        /// Battery charge as a fraction from 0 to 1, updated by CheckBatteryLevel.
        /// </summary>
        float BatteryPercentage = 1.0f;

        public void CheckBatteryLevel()
        {
            var iFilter = new IntentFilter(Intent.ActionBatteryChanged);
            // Registering a null receiver for the sticky battery action returns the last battery
            // intent without keeping a registration.
            var battery = Context.RegisterReceiver(null, iFilter);
            int level = battery.GetIntExtra(BatteryManager.ExtraLevel, -1);
            int scale = battery.GetIntExtra(BatteryManager.ExtraScale, -1);
            // Level divided by scale. For example, 45 of 100 gives 0.45, which is logged as 45%.
            // If either extra is missing, both default to -1 and the fraction comes out as 1.
            BatteryPercentage = (float)level / (float)scale;
            var apiTempInt = battery.GetIntExtra("temperature", 0); // nonstandard but working tag, do not change!!!
            // The temperature extra is in tenths of a degree, so 312 is logged as 31C after
            // integer division.
            LOG.I("Battery Level: " + ((int)(BatteryPercentage * 100)).ToString() + "%   Temp: " + (apiTempInt/10).ToString() + "C");
        }

        /// <summary>
        /// The view is needed unless this app is exempt from battery optimization and the service
        /// app is either not installed or also exempt.
        /// </summary>
        public bool ShouldShowBatteryOptimizationView()
        {
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M) // Optimizations were introduced in Marshmallow (6.0)
                return false;
            PowerManager pManager = (PowerManager)Context.GetSystemService(Context.PowerService);
            return !(pManager.IsIgnoringBatteryOptimizations(Context.PackageName)
                && (!IsAppInstalled(_catalystServicePackage) || pManager.IsIgnoringBatteryOptimizations(_catalystServicePackage)));
        }

        /// <summary>
        /// A package counts as installed when GetPackageInfo finds it. Only NameNotFoundException
        /// is caught, and it means not installed.
        /// </summary>
        private bool IsAppInstalled(string packageName)
        {
            PackageManager pm = Context.PackageManager;
            bool installed = false;
            try
            {
                pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                installed = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                installed = false;
            }
            return installed;
        }

        private readonly String _catalystServicePackage = "com.brimeto.bluebottle";

        public void OpenBatteryOptimizationSettings()
        {
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M) // Optimizations were introduced in Marshmallow (6.0)
                return;
            try
            {
                PowerManager pManager = (PowerManager)Context.GetSystemService(Context.PowerService);
                Intent intent = new Intent();
                // An app that is already exempt gets the general optimization list. Otherwise the
                // direct exemption request for this package is opened.
                if (pManager.IsIgnoringBatteryOptimizations(Context.PackageName))
                {
                    intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
                    Activity.StartActivity(intent);
                }
                else
                {
                    intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations)
                                      .SetData(Uri.Parse("package:" + Context.PackageName));
                    Activity.StartActivity(intent);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<TMM.IMessage>().ShortAlert("batteryOptimizationSetupFailed".Translate());
            }
        }

        #endregion

        static DeviceTypes? _deviceType;

        /// <summary>
        /// Worked out once and cached. Only devices whose maker contains "brimeto" and whose device
        /// or brand contains "ee773x" are classified, by looking for markers in the build display
        /// string.
        /// </summary>
        public static DeviceTypes DeviceType()
        {
            // Null means not yet worked out. It is set to UNKNOWN first, so devices that do not
            // match keep UNKNOWN and are not checked again.
            if (_deviceType == null)
            {
                _deviceType = DeviceTypes.UNKNOWN;

                var bDevice = false;
                var bBrand = false;
                if (Build.Manufacturer.ToLowerInvariant().Contains("brimeto"))
                {
                    if (Build.Device.ToLowerInvariant().Contains("ee773x"))
                        bDevice = true;

                    if (Build.Brand.ToLowerInvariant().Contains("ee773x"))
                        bBrand = true;
                    if (bDevice || bBrand)
                    {
                        // TDC150/SP20 DS9
                        // AU EE773X
                        // AU_REL_2024_009
                        // PABES.2008.200024-AU_V20003750_REL_2022_071-ee773x-REL_BLANK_20001300
                        string data = Build.Display.ToLowerInvariant();
                        // The order matters: "tdc150" is tested before "tdc1", which it also
                        // contains. A matched device whose display string has no known marker is
                        // classed as MM50.
                        if (data.Contains("tdc150"))
                        {
                            _deviceType = DeviceTypes.TDC150;
                        }
                        else if (data.Contains("sp20"))
                        {
                            _deviceType = DeviceTypes.SP20;
                        }
                        else if (data.Contains("tdc1"))
                        {
                            _deviceType = DeviceTypes.TDC100;
                        }
                        else
                        {
                            _deviceType = DeviceTypes.MM50;
                        }
                    }
                }
            }

            return _deviceType.Value;
        }


        public static bool IsSP20Variant
        {
            get
            {
                var type = DeviceType();
                return type == DeviceTypes.TDC150 || type == DeviceTypes.SP20;

            }
        }

        public static bool HasEmPowerPort
        {
            get
            {
                // Worked out again on every access, with no caching, from lowercased manufacturer
                // and device strings.
                var idxBrimeto = Build.Manufacturer.ToLowerInvariant();
                var idPDOG = Build.Device.ToLowerInvariant();

                return idxBrimeto.Contains("brimeto") && idPDOG.Contains("pdog");
            }
        }

        /// <summary>
        /// SP20 variants get a fixed two-item list. Other devices get EM100 when the port is
        /// present, CatalystDA1 unless the check says NOT_SUPPORTED (so MARGINAL and UNKNOWN still
        /// include it), and RSeries last. Each call runs the full hardware check again.
        /// </summary>
        public List<InstrumentType> ListInstrumentsSupportedByHardware()
        {
            if (IsSP20Variant)
                return new List<InstrumentType>() { InstrumentType.SpSeriesSerial, InstrumentType.RSeries };

            var instruments = new List<InstrumentType>();
            if (HasEmPowerPort)
                instruments.Add(InstrumentType.EM100);

            if (IsCatalystDA1Supported() != CatalystSupportResult.NOT_SUPPORTED)
                instruments.Add(InstrumentType.CatalystDA1);

            instruments.Add(InstrumentType.RSeries);

            return instruments;
        }

        public string GeoidFileLink(string fileName)
        {
            // Geoid files are expected under a GeoData folder inside StorageLocation.
            return System.IO.Path.Combine(StorageLocation, "GeoData", fileName);
        }

        #region Licensing

        /// <summary>
        /// A new licensing object is created from the shared Context on every access.
        /// </summary>
        public Brimeto.Licensing.V2.ILicensing LicensingInstance => LicensingFactory.CreateV2Licensing(Context);

        #endregion

        /// <summary>
        /// Callback kept until OnActivityResult receives GET_CATALYST_LOGFILE. It is static because
        /// that handler is static.
        /// </summary>
        static Action<string> getCatalystServiceLogfileCallback;

        public void GetCatalystServiceLogfile(Action<string> callback)
        {
            try
            {
                // The callback is stored before launching because the result arrives later through
                // the static handler. If the launch throws, for example when the service app is
                // missing, the callback gets null straight away.
                getCatalystServiceLogfileCallback = callback;
                var intent = new Intent();
                intent.SetClassName(_catalystServicePackage, "com.brimeto.bluebottle.service.BlueBottleFileSelectActivity");
                Activity.StartActivityForResult(intent, GET_CATALYST_LOGFILE);
            }
            catch (Exception ex)
            {
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    LOG.E("GetCatalystServiceLogfile", ex);
                }
                else
                {
                    LOG.I("GetCatalystServiceLogfile: " + ex.Message);
                }
                callback(null);
            }

        }

        /// <summary>
        /// The extension is lowercased before lookup, and "text/plain" is used when the map has no
        /// entry.
        /// </summary>
        public static string GetFileType(string extension) => MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLowerInvariant()) ?? "text/plain";

        public void ShowExternalFile(string filename)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(filename);

            // Tries a view intent first and an edit intent if that fails. Both failures are only
            // logged, so the caller gets no signal.
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, GetFileType(System.IO.Path.GetExtension(filename)));
            try
            {
                Activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                LOG.E("ViewFwChanges: " + ex.Message);

                intent = new Intent(Intent.ActionEdit);
                intent.SetDataAndType(uri, GetFileType(System.IO.Path.GetExtension(filename)));
                try
                {
                    Activity.StartActivity(intent);
                }
                catch (Exception ex2)
                {
                    LOG.E("EditFwChanges: " + ex2.Message);
                }
            }
        }

        public void InitializeRgPlugin()
        {
            // Initializes the popup plugin with the current Activity, which therefore has to be
            // set first.
            Rg.Plugins.Popup.Popup.Init(Activity);
        }

    }
}
