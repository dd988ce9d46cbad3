/*
 * Counts, for each session, how many seconds of positions fell into the good, poor or bad
 * horizontal-precision bands. Finished sessions are kept in memory, saved encrypted to a
 * per-device file and posted to a counter server. CreateNewSession starts a session and reads the
 * thresholds for the app; Record updates it for each position; CloseSession archives it and saves.
 * MaybePushToCloud saves when the save time has passed and posts when the push time has passed:
 * ten minutes by default, one minute after a failed post or when unsent data exists at startup. A
 * one-slot semaphore guards the session and the history, and the file and network work runs
 * outside it. The timers and the new-data flag are static, so every instance shares them.
 */
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using TMM;

namespace OBVIBEX
{

    class ConnectionCounter
    {
        /// <summary>
        /// Worked out once, when the type is initialized, from the platform storage location.
        /// </summary>
        private readonly static string storageLocation = Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, "Fabrikam/CorrectionHub");

        /// <summary>
        /// Measured in milliseconds of Hardware.uptimeMillis(), not wall-clock time.
        /// </summary>
        static long NextPushTime; //next time to transmit data
        private readonly long PUSH_INTERVAL_MS = 10 * 60 * 1000;
        private readonly long SHORT_PUSH_INTERVAL_MS = 1 * 60 * 1000;

        static long NextSaveTime;
        private readonly long SAVE_INTERVAL_MS = 1 * 60 * 1000;

        static bool NewDataRecorded = false;

        double GoodPoorThreshold;
        double PoorBadThreshold;

        JArray UnsavedHistory;
        Session CurrentSession;

        string _DeviceID;

        public bool _AbortSession = false;
        /// <summary>
        /// The semaphore has one slot and no thread affinity, so the push task can take and release
        /// it on a pool thread.
        /// </summary>
        Semaphore WriteLock;

        void AcquireWriteLock()
        {
            WriteLock.WaitOne();
        }

        void ReleaseWriteLock()
        {
            WriteLock.Release();
        }

        /// <summary>
        /// History is loaded before the timers are set so that HasNewData can see saved sessions.
        /// For example, at uptime 5000 with a saved history, the first push is due at 65000; with
        /// no history it is due at 605000.
        /// </summary>
        public ConnectionCounter(string DeviceID)
        {
            WriteLock = new Semaphore(1, 1);
            _DeviceID = DeviceID;
            UnsavedHistory = LoadSessions();
            long uptime = Hardware.uptimeMillis();
            NextSaveTime = uptime + SAVE_INTERVAL_MS;
            NextPushTime = uptime + (HasNewData() ? SHORT_PUSH_INTERVAL_MS : PUSH_INTERVAL_MS);
        }

        /// <summary>
        /// A current session that holds no data stays as CurrentSession. The JSON snapshot is taken
        /// under the lock, and the save and push run after the lock is released.
        /// </summary>
        public void CloseSession()
        {
            AcquireWriteLock();

            if (CurrentSession != null && CurrentSession.HasData())
            {
                UnsavedHistory.Add(CurrentSession.ToJSON(true));
                CurrentSession = null;
            }
            var dataToWrite = ToJSON();

            ReleaseWriteLock();

            LOG.I("Cloase data blob " + dataToWrite);
            SaveSessions(dataToWrite);

            MaybePushToCloud();
        }

        /// <summary>
        /// If the previous session holds data, it is archived before being replaced. User must be
        /// non-null. The thresholds are read for this AppID and are used by every Record call until
        /// the next session starts.
        /// </summary>
        public void CreateNewSession(string AppID, Account User)
        {
            LOG.I("Counter : CreateNewSession");
            AcquireWriteLock();
            _AbortSession = false;
            if (CurrentSession != null && CurrentSession.HasData())
            {
                var session = CurrentSession.ToJSON(true);
                if (session != null)
                {
                    UnsavedHistory.Add(session);
                }
            }
            CurrentSession = new Session();
            CurrentSession.AppID = AppID;
            CurrentSession.TID = User.AccountTID;
            CurrentSession.DeviceId = _DeviceID;
            CurrentSession.CatalystSubscriptionSKU = User.GetCatalystLicenseSKU(AppID);

            GoodPoorThreshold = User.GetGoodPrecisionThreshold(AppID);
            PoorBadThreshold = User.GetBadPrecisionThreshold(AppID);

            ReleaseWriteLock();
        }

        public void Record(Position NewPos, String AntennaID)
        {
            // Invalid positions are dropped without taking the lock. Positions arriving before a
            // session is created are dropped.
            if (!NewPos.IsValid())
                return;

            AcquireWriteLock();

            if (CurrentSession == null)
            {
                ReleaseWriteLock();
                LOG.I("SESSION NOT STARTED!!!!!!");
                return;
            }

            // Set before the time checks, so any valid position recorded while a session exists
            // counts as new data for the next push.
            NewDataRecorded = true;

            // Whole seconds since 1970-01-01. For example, a GPSTime of 1970-01-01 00:01:40 gives
            // 100.
            long CurrentTime = (long)((NewPos.GPSTime - new DateTime(1970, 1, 1)).TotalSeconds);
            // A GPSStartTime of 0 marks a session that has not yet seen a position, so the first
            // position sets the start, the end and the antenna.
            if (CurrentSession.GPSStartTime == 0)
            {
                CurrentSession.GPSStartTime = CurrentTime;
                CurrentSession.GPSEndTime = CurrentTime;
                CurrentSession.AntennaID = AntennaID;
            }

            //if we cross overto a new second, update the counters
            if (CurrentSession.GPSEndTime != CurrentTime)
            {
                // Each second is counted once, in the best band seen during it. A second with one
                // good position and many bad ones counts as good. A second is counted only when a
                // later second arrives, so the session's last second stays uncounted until then.
                if (CurrentSession.SeenGoodPosition)
                    CurrentSession.Counter_Seconds_Good++;
                else if (CurrentSession.SeenPoorPosition)
                    CurrentSession.Counter_Seconds_Poor++;
                else if (CurrentSession.SeenBadPosition)
                    CurrentSession.Counter_Seconds_Bad++;

                CurrentSession.SeenBadPosition = false;
                CurrentSession.SeenPoorPosition = false;
                CurrentSession.SeenGoodPosition = false;
            }
            CurrentSession.GPSEndTime = CurrentTime;

            // Once a good position has been seen in this second, later ones are not classified.
            // Both comparisons are strict: with thresholds 0.1 and 0.5, an HPrecision of 0.05 is
            // good, 0.3 is poor, and 0.5 is bad.
            if (!CurrentSession.SeenGoodPosition)
            {
                if (NewPos.HPrecision < GoodPoorThreshold)
                    CurrentSession.SeenGoodPosition = true;
                else if (NewPos.HPrecision < PoorBadThreshold)
                    CurrentSession.SeenPoorPosition = true;
                else
                    CurrentSession.SeenBadPosition = true;
            }

            ReleaseWriteLock();
        }

        //This is the object to send to the counter server
        private JArray ToJSON()
        {
            // Callers hold the lock. The result copies the archived history and appends the
            // current session, built with ToJSON(false), when that session holds data.
            JArray data = new JArray();
            try {
                for (int i = 0; i < UnsavedHistory.Count; i++)
                    data.Add(UnsavedHistory[i]);

                if (CurrentSession != null && CurrentSession.HasData())
                {
                    var session = CurrentSession.ToJSON(false);
                    if (session != null)
                    {
                        data.Add(session);
                    }
                }
            } catch (Exception e) {
                // On any failure an empty array is returned instead of partial data.
                data = new JArray();
            }

            return data;
        }

        private void SaveSessions(JArray dataToWrite)
        {
            // The next save is pushed back even when no file name can be made.
            NextSaveTime = Hardware.uptimeMillis() + SAVE_INTERVAL_MS;

            string counterDataFileName = GetCounterSessionFileName();
            // A null name means the directory or hash step threw, and nothing is written.
            if (counterDataFileName == null)
            {
                return;
            }

            try
            {
                string json = dataToWrite?.ToString();
                // An empty array serializes to "[]", length 2. It is written too, so the previous
                // file does not keep entries that are no longer held.
                if (!string.IsNullOrEmpty(json))
                {
                    // The encrypted text goes to a .tmp file first, and the real file is replaced
                    // only after that write succeeds.
                    FileInfo counterDataFile = new FileInfo(counterDataFileName + ".tmp");
                    if (counterDataFile.Exists)
                        counterDataFile.Delete();

                    using (var file = new StreamWriter(counterDataFile.FullName))
                    {
                        file.Write(Crypto.Encrypt(json));
                    }

                    counterDataFile = new FileInfo(counterDataFileName);
                    if (counterDataFile.Exists)
                        counterDataFile.Delete();

                    File.Move(counterDataFile.FullName + ".tmp", counterDataFile.FullName);
                }
            }
            catch (Exception e)
            {
                LOG.E("Failed to save session. Exception: ", e);
            }
        }

        /// <summary>
        /// Returns the HTTP status code, or 0 when the token is empty or any exception occurs. It
        /// blocks on the request through .Result, so it is meant for a background thread.
        /// </summary>
        private int PostCounterData(string AccessToken, JArray JSON)
        {
            if (AccessToken == "") //not logged in
                return 0;

            try
            {
                HttpClient client = new HttpClient();

                string url = Constants.CatalystCounterUrl();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);

                var postData = new StringContent(JSON.ToString(), Encoding.UTF8, "application/json");
                var response = client.PostAsync(url, postData).Result;
                return (int)(response.StatusCode);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// True when positions were recorded since the last push or archived sessions exist.
        /// </summary>
        private bool HasNewData()
        {
            return NewDataRecorded || (UnsavedHistory != null && UnsavedHistory.Count != 0);
        }

        /// <summary>
        /// For example, with Now 700000, NextPushTime 605000 and NextSaveTime 660000, both saving
        /// and pushing are due. The decisions and the snapshot are made under the lock; the file
        /// write and the post happen outside it.
        /// </summary>
        public void MaybePushToCloud()
        {
            JArray havedata = null;
            JArray dataToSend = null;
                
            AcquireWriteLock();
            long Now = Hardware.uptimeMillis();
            bool PushToCloudNow = Now > NextPushTime;
            bool SaveToFileNow = Now > NextSaveTime;
            // With nothing new, the push is put off a full interval even if it was due.
            if (!HasNewData())
            {
                PushToCloudNow = false;
                NextPushTime = Now + PUSH_INTERVAL_MS;
            }

            //Get the data if we need it
            if (SaveToFileNow || PushToCloudNow)
            {
                havedata = ToJSON();
            }
            ReleaseWriteLock();

            //save it to a file so we don't lose it
            if (SaveToFileNow)
            {
                SaveSessions(havedata);
            }

            if (PushToCloudNow)
            {
                // The push time is moved on and the flag is cleared before the task starts, so
                // later calls within the interval start no second post.
                NextPushTime = Now + PUSH_INTERVAL_MS;
                NewDataRecorded = false;
                dataToSend = havedata;
                Task.Run(() =>
                {
                    string customErrorMessage;
                    Account acc = DependencyService.Get<ApplicationModel>().CurrentUserAccount;
                    // If the token refresh fails, the task returns without changing NextPushTime,
                    // so the next try comes a full interval later.
                    if (!DependencyService.Get<ApplicationModel>().RefreshUserToken("YOUR_CLIENT_ID", out customErrorMessage))
                    {
                        LOG.D($"ConnectionCounter - {customErrorMessage}");
                        return;
                    }
                    int responseCode = PostCounterData(acc.AccessToken, dataToSend);
                    if (responseCode >= 200 && responseCode <= 299)
                    {
                        LOG.I("Counter : Posted " + dataToSend?.ToString());
                        // The largest gps_end_time among the posted entries becomes the cutoff.
                        // For example, posted ends of 100 and 250 keep only history entries ending
                        // after 250. Entries with no gps_end_time, or ones that throw, are dropped
                        // as well.
                        long poststartTime = 0;
                        JArray newHistory = new JArray();
                        //
                        //Delete the posted data from History to prevent duplicates locally.
                        //
                        AcquireWriteLock();
                        try
                        {
                            for (int i = 0; i < dataToSend.Count; i++)
                            {
                                JToken endToken;
                                if (((JObject)dataToSend[i]).TryGetValue("gps_end_time", out endToken))
                                {
                                    if (endToken.ToObject<long>() > poststartTime)
                                    {
                                        poststartTime = endToken.ToObject<long>();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                        for (int i = 0; i < UnsavedHistory.Count; i++)
                        {
                            try
                            {
                                JToken endToken;
                                JObject nextData = ((JObject)UnsavedHistory[i]);
                                if (nextData.TryGetValue("gps_end_time", out endToken))
                                {
                                    if (endToken.ToObject<long>() > poststartTime)
                                    {
                                        newHistory.Add(nextData);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                            }
                        }
                        UnsavedHistory = newHistory;
                        // Any 2xx status other than 201 sets the abort flag.
                        _AbortSession = responseCode != 201;
                        ReleaseWriteLock();
                    }
                    else
                    {
                        //if we just failed to post make try again after a short interval
                        NextPushTime = Now + SHORT_PUSH_INTERVAL_MS;
                    }
                });

            }
        }

        /// <summary>
        /// A missing file, a read or decrypt error, or unparsable JSON each give an empty history.
        /// Only the last of these is logged at info level.
        /// </summary>
        private JArray LoadSessions()
        {
            string jsonData = "";
            try
            {
                string filename = GetCounterSessionFileName();
                if (!File.Exists(filename))
                {
                    return new JArray();
                }

                jsonData = File.ReadAllText(filename);
                jsonData = Crypto.Decrypt(jsonData);
            }
            catch (Exception e)
            {
                LOG.E("Load session Source", e);
                return new JArray();
            }

            try
            {
                var arr = JArray.Parse(jsonData);
                return arr;
            }
            catch (Exception e)
            {
                LOG.I("LoadSessions failed");
                return new JArray();
            }
        }

        /// <summary>
        /// A failure to create the directory is logged and not thrown; a later file access then
        /// fails on its own.
        /// </summary>
        private static void EnsureDirectoryExists(string directoryName)
        {
            DirectoryInfo dir = new DirectoryInfo(directoryName);
            if (!dir.Exists)
            {
                try
                {
                    dir.Create();
                }
                catch (Exception ex)
                {
                    LOG.E("Failed to create directory: " + directoryName);
                }
            }
        }

        private string GetCounterSessionFileName()
        {
            try
            {
                EnsureDirectoryExists(storageLocation);

                //Make a string unlikely to change and hash it;
                //this will make it hard to find our file in the user's directory
                string StringToHash = $"ABC4{_DeviceID}kkljkp";

                // Base64 of the SHA-256 hash, with padding trimmed and '/' changed to '_' so it
                // can be used as a file name. The same device ID gives the same name on every run.
                string hashedFilename = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(StringToHash)))
                  .TrimEnd('=')
                  .Replace('/', '_');

                return Path.Combine(storageLocation, hashedFilename);
            }
            catch (Exception e)
            {
                LOG.E("Exception", e);
            }

            return null;
        }
    }
}
