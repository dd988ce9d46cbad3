/*
 * Stores one account's Internet correction stream settings (server, port, mount point,
 * credentials, source and target reference frames, geoid and SBAS options) as encrypted JSON in a
 * per-account file under the app storage directory. Save(Account) derives the file name from a
 * SHA-256 hash of the account TID. SerializeData builds the JSON text, which is encrypted before
 * it is written. Load(Account) reverses this through Crypto.Decrypt and DeserializeData, and falls
 * back to the Reset defaults when the file is missing or loading fails. IsValid checks fields only
 * while the stream is enabled, and the mount point is checked only for the NTRIP protocol.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMM.Model.BusinessLogic;
using TMM.Model.Data;
using Xamarin.Forms;

namespace TMM
{
    // This class holds a set of parameters that define an Internet correction stream.
    //
    // For instance, when used with an NTRIP protocol, this may hold... 
    //          the URL, Port, MountPoint, account & password.
    //
    // When used with a Direct protocol, the parameters may be... 
    //          the URL, port, site-name, the epoch time (gGPST).
    internal class InternetCorrectionDefn
    {
        /// <summary>
        /// When false, IsValid accepts the definition whatever the other fields hold.
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// Compared by value with PROTOCOL_NTRIP in MountPointIsValid; any other value, such as
        /// PROTOCOL_DIRECT, skips the mount point check.
        /// </summary>
        public string Protocol;
        public string URL;
        public ushort Port;
        /// <summary>
        /// May be null; it is then saved as an empty table entry and counts as invalid for NTRIP.
        /// </summary>
        public MountPointRecord MountPoint;
        public string Account;
        /// <summary>
        /// Although internal, it is written into the JSON beside Account, so it ends up in the
        /// encrypted file.
        /// </summary>
        internal string Password;
        public bool IsSbasEnabled;
        public string GeoidGridfilePath;
        public bool IsGeoidUsed;

        public const string StoragePath = "Brimeto/CorrectionHub";
        /// <summary>
        /// Resolved once, when the class is first used, so the platform storage service must be
        /// registered before then.
        /// </summary>
        private static readonly string storageLocation = Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, StoragePath);
        internal static string PROTOCOL_NTRIP = "NTRIP";
        internal static string PROTOCOL_DIRECT = "Direct";

        /// <summary>
        /// Source frame defaults to AutoSelection and target frame to ITRF2014, both with a
        /// reference epoch, until Load replaces them from a Generic section.
        /// </summary>
        public ReferenceFrameHelper.ReferenceFrameExt SourceReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.AutoSelection;
        public Epoch SourceReferenceFrameEpoch = Epoch.BuildReference(); // RTK/Internet  Source related
        public ReferenceFrameHelper.ReferenceFrameExt TargetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.ITRF2014;
        public Epoch TargetReferenceFrameEpoch = Epoch.BuildReference(); // RTK Target related
        

        //-------------------------------------

        public bool IsValid()
        {
            // A disabled stream needs no server, so it is valid regardless of URL, port or mount
            // point.
            if (!Enabled)
            {
                return true;
            }

            if(string.IsNullOrEmpty(URL))
            {
                return false;
            }

            // Port 0 is rejected; Reset uses 2101 instead.
            if(Port == 0)
            {
                return false;
            }

            if (!MountPointIsValid())
            {
                return false;
            }

            return true;
        }

        public bool MountPointIsValid()
        {
            // For NTRIP a null MountPoint yields false through the ?? fallback; for example, a
            // Direct stream with no mount point still passes.
            if (Protocol.Equals(PROTOCOL_NTRIP))
            {
                return MountPoint?.IsValid() ?? false;
            }
            else
            {
                return true;
            }
        } 

        //-------------------------------------
        public void Save(Account user)
        {
            // Any failure in naming, serializing or writing is logged and shown as a translated
            // alert, and it is not rethrown to the caller.
            try
            {
                string filename = GetCorrectionHubParametersFileName(user.AccountTID);
                this.Save(filename);
            }
            catch (Exception e)
            {
                LOG.E("Failed to save user. Exception: ", e);
                DependencyService.Get<IMessage>().LongAlert("saveSharedUserSettingsError".Translate());
            }
        }

        internal void Save(string filename)
        {
            // The whole JSON document is built in memory first, so only complete text is encrypted
            // and written; disposing the JsonTextWriter at the end of the using block finishes the
            // output.
            StringBuilder sb = new StringBuilder();

            using (JsonTextWriter writer = new JsonTextWriter(new StringWriter(sb)))
            {
                SerializeData(writer);
            }

            // StreamWriter with only a path replaces any existing file rather than appending to
            // it.
            using (StreamWriter writer = new StreamWriter(filename))
            {
                writer.Write(Crypto.Encrypt(sb.ToString()));
            }
        }

        private void SerializeData(JsonTextWriter writer)
        {
            // For every target frame other than ITRF2014_current, the saved epoch is a freshly
            // built reference epoch, not TargetReferenceFrameEpoch.
            var targetReferenceFrameEpoch = Epoch.BuildReference();
            // ITRF2014_current is written as ITRF2014 with the current epoch. Load
            // turns it back into ITRF2014_current when the epoch is current.
            var targetReferenceFrame = TargetReferenceFrame;
            if (TargetReferenceFrame == ReferenceFrameHelper.ReferenceFrameExt.ITRF2014_current)
            {
                targetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.ITRF2014;
                targetReferenceFrameEpoch = Epoch.BuildCurrent();
            }

            // Layout: a root object with "Internet" (Enabled, server_parameters, server_account)
            // and a sibling "Generic" section; DeserializeData reads the same keys.
            writer.WriteStartObject();
            writer.WritePropertyName("Internet");
            writer.WriteStartObject();

            writer.WritePropertyName("Enabled");
            writer.WriteValue(Enabled);

            writer.WritePropertyName("server_parameters");
            writer.WriteStartObject();

            writer.WritePropertyName("Protocol");
            writer.WriteValue(Protocol);

            writer.WritePropertyName("URL");
            writer.WriteValue(URL);

            writer.WritePropertyName("Port");
            writer.WriteValue(Port);

            writer.WritePropertyName("MountPoint");
            // An empty string here is what MountPointRecord.ParseTableString receives back on
            // load.
            writer.WriteValue(MountPoint?.TableEntry ?? "");

            writer.WritePropertyName("ReferenceFrame");
            writer.WriteValue(ReferenceFrameHelper.ReferenceFrameToJSONString(SourceReferenceFrame));

            writer.WritePropertyName("ReferenceFrameEpoch");
            writer.WriteValue(SourceReferenceFrameEpoch.GetStringToSave());

            writer.WriteEndObject();

            writer.WritePropertyName("server_account");
            writer.WriteStartObject();

            writer.WritePropertyName("Account");
            writer.WriteValue(Account);

            writer.WritePropertyName("Password");
            writer.WriteValue(Password);

            writer.WriteEndObject();
            // This closes "Internet", so "Generic" is written at the top level beside it.
            writer.WriteEndObject();


            writer.WritePropertyName("Generic");
            writer.WriteStartObject();

            writer.WritePropertyName("GeoidGridfilePath");
            writer.WriteValue(GeoidGridfilePath);

            writer.WritePropertyName("IsGeoidUsed");
            writer.WriteValue(IsGeoidUsed);

            writer.WritePropertyName("IsSbasEnabled");
            writer.WriteValue(IsSbasEnabled);

            writer.WritePropertyName("TargetReferenceFrame");
            writer.WriteValue(ReferenceFrameHelper.ReferenceFrameToJSONString(targetReferenceFrame));

            writer.WritePropertyName("TargetReferenceFrameEpoch");
            writer.WriteValue(targetReferenceFrameEpoch.GetStringToSave());

            writer.WriteEndObject();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Sets the defaults used when no file exists or loading fails; the source and target
        /// reference frame fields are left as they are.
        /// </summary>
        private void Reset()
        {
            Enabled = false;
            Protocol = PROTOCOL_NTRIP;
            URL = "";
            Port = 2101;
            MountPoint = null;
            Account = "";
            Password = "";
            IsSbasEnabled = true;
            IsGeoidUsed = true;
            GeoidGridfilePath = GeoData.DefaultGeoidFullFilePath;
        }

        /// <summary>
        /// Returns the file text as stored, which is still encrypted, or null when no file exists
        /// for that TID.
        /// </summary>
        public static string GetCorrectionHubConfig(string tid)
        {
            string filename = GetCorrectionHubParametersFileName(tid);
            if (!File.Exists(filename))
            {
                return null;
            }

            return File.ReadAllText(filename);
        }

        //-------------------------------------

        public void Load(Account user)
        {
            try
            {
                string filename = GetCorrectionHubParametersFileName(user.AccountTID);
                if (!File.Exists(filename))
                {
                    Reset();
                    return;
                }

                // Exceptions from decrypting or parsing propagate out of Load(string) and are
                // handled by the catch below.
                this.Load(filename);
            }
            catch (Exception e)
            {
                LOG.E("Load shared usersettings", e);
                Reset();
                DependencyService.Get<IMessage>().LongAlert("loadSharedUserSettingsError".Translate());
            }

            // Runs after both a successful load and a reset; it pairs with SerializeData, turning
            // a saved ITRF2014 with a current epoch back into ITRF2014_current.
            if (TargetReferenceFrame == ReferenceFrameHelper.ReferenceFrameExt.ITRF2014 && TargetReferenceFrameEpoch != null && TargetReferenceFrameEpoch.IsCurrent)
            {
                TargetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.ITRF2014_current;
            }
        }

        /// <summary>
        /// Throws on unreadable, undecryptable or malformed files; callers are expected to catch.
        /// </summary>
        internal void Load(string filename)
        {
            // Decrypt contents
            string fileContent = Crypto.Decrypt(File.ReadAllText(filename));
            DeserializeData(fileContent);
        }

        private void DeserializeData(string fileContent)
        {
            // Files with a root "NTRIP" object are read as NTRIP definitions; otherwise the
            // "Internet" object is used.
            JObject json = JObject.Parse(fileContent);

            JToken internetCorrection;

            // legacy
            var nTrip = json.SelectToken("NTRIP", false);
            if (nTrip != null)
            {
                internetCorrection = json["NTRIP"];
                Protocol = PROTOCOL_NTRIP;
            }
            else
            {
                internetCorrection = json["Internet"];
            }

            var serverParameters = internetCorrection["server_parameters"];
            var serverAccount = internetCorrection["server_account"];

            // Enabled, URL, Port, MountPoint, ReferenceFrame, Account and Password are read
            // without a presence check, unlike the optional keys tested with SelectToken.
            Enabled = (bool) internetCorrection["Enabled"];

            // When Protocol is absent, the field keeps the value it had before, which for the
            // "NTRIP" root is PROTOCOL_NTRIP.
            if (serverParameters.SelectToken("Protocol", false) != null)
            {
                Protocol = (string)serverParameters["Protocol"];
            }
           
            URL = (string)serverParameters["URL"];
            Port = (ushort)serverParameters["Port"];
            MountPoint = MountPointRecord.ParseTableString((string)serverParameters["MountPoint"]);
            SourceReferenceFrame = ReferenceFrameHelper.JSONStringToReferenceFrame((string)serverParameters["ReferenceFrame"]);
            if (serverParameters.SelectToken("ReferenceFrameEpoch", false) != null)
            {
                SourceReferenceFrameEpoch = Epoch.BuildFromSavedData((string)serverParameters["ReferenceFrameEpoch"]);
            }

            Account = (string)serverAccount["Account"];
            Password = (string)serverAccount["Password"];

            // Without a Generic section, the SBAS, geoid and target frame fields keep their
            // current values.
            var genericSettings = json.SelectToken("Generic", false);
            if (genericSettings != null)
            {
                var generic = json["Generic"];

                // Within Generic, IsSbasEnabled is the only key read without a presence check.
                IsSbasEnabled = (bool) generic["IsSbasEnabled"];
                GeoidGridfilePath = generic.SelectToken("GeoidGridfilePath", false) != null
                        ? (string) generic["GeoidGridfilePath"]
                        : GeoData.DefaultGeoidFullFilePath;
                
                // A missing flag gives true, the same default as Reset.
                IsGeoidUsed = generic.SelectToken("IsGeoidUsed", false) != null ? (bool) generic["IsGeoidUsed"] : true; //not defaulting to false,

                if (generic.SelectToken("TargetReferenceFrame", false) != null)
                {
                    TargetReferenceFrame = ReferenceFrameHelper.JSONStringToReferenceFrame((string)generic["TargetReferenceFrame"]);
                }

                if (generic.SelectToken("TargetReferenceFrameEpoch", false) != null)
                {
                    TargetReferenceFrameEpoch = Epoch.BuildFromSavedData((string)generic["TargetReferenceFrameEpoch"]);
                }
            }
        }

        //-------------------------------------

        private static void EnsureDirectoryExists(string directoryName)
        {
            // A failed create is only logged; the write or read that follows then fails and is
            // handled by its caller.
            var directory = new DirectoryInfo(directoryName);
            if (!directory.Exists)
            {
                try
                {
                    directory.Create();
                }
                catch (Exception)
                {
                    LOG.E("Failed to create directory: " + directoryName);
                }
            }
        }

        /// <summary>
        /// Returns null if building the path throws, and then File.Exists in callers sees no file.
        /// </summary>
        private static string GetCorrectionHubParametersFileName(string TID)
        {
            try
            {
                EnsureDirectoryExists(storageLocation);

                return storageLocation + "/" + GetCorrectionHubFileName(TID);
            }
            catch (Exception e)
            {
                LOG.E("NoSuchAlgorithmException", e);
            }

            return null;
        }

        public static string GetCorrectionHubFileName(string TID)
        {
            // The TID is wrapped in a fixed prefix and suffix before hashing, so the same TID
            // always maps to the same name. The 32-byte SHA-256 digest Base64-encodes to 44
            // characters with one '=' pad, which gives 43 characters after trimming; '/' becomes
            // '_' so the result is a single path segment.
            var s = "AB3" + TID + "kkl";

            return Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(s)))
                .TrimEnd('=')
                .Replace('/', '_');
        }
    }
}
