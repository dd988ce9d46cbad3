/*
 * Static logger that writes each message both to a text file under the platform storage location
 * and to the platform's native log, using an IOsSpecific service fetched from DependencyService on
 * first use. Each level method appends to the file first and then forwards to the native logger.
 * Any exception escaping either step is swallowed, so logging never throws to callers. After a
 * write pushes the file past the size limit, the file is renamed to the old-log name, replacing
 * any earlier one, and the platform is notified. A timer can also log used memory repeatedly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;

namespace TMM
{
    internal class LOG
    {
        private const string TAG = "MobileManager";
        private const string HOME_DIR = "";
        private const string LOG_FILE_NAME = "TMM_Log.txt";
        private const string LOG_FILE_NAME_OLD = "TMM_Log.old.txt";
        /// <summary>
        /// 1024*1024 = 1,048,576 bytes. The size is checked after each append, so the file can
        /// exceed this by one message before it is rotated.
        /// </summary>
        private const int MAX_LOG_SIZE = 1024*1024;

        /// <summary>
        /// Cached after the first lookup and shared by every logging call and the memory timer.
        /// </summary>
        private static IOsSpecific osSpecific;

        private static void EnsureOsSpecificIsSet()
        {
            if (osSpecific == null)
            {
                osSpecific = DependencyService.Get<IOsSpecific>();
            }
        }

        public static void I(string msg)
        {
            try
            {
                // The file write comes before the native call, and the empty catch below hides a
                // failure in either one.
                LogToFile("Info", msg);
                EnsureOsSpecificIsSet();
                osSpecific.LogInfo(TAG, msg);
            }
            catch (Exception) { }
        }

        public static void D(string msg)
        {
            try
            {
                LogToFile("Debug", msg);
                EnsureOsSpecificIsSet();
                osSpecific.LogDebug(TAG, msg);
            }
            catch (Exception) { }
        }

        public static void E(string msg)
        {
            try
            {
                LogToFile("Error", msg);
                EnsureOsSpecificIsSet();
                osSpecific.LogError(TAG, msg);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Logs at Error level with the exception's string form (type, message and stack trace)
        /// after a space.
        /// </summary>
        public static void E(string msg, Exception ex)
        {
            E($"{msg} {ex}");
        }

        /// <summary>
        /// Synchronized locks the method on the type, so callers on different threads, such as the
        /// memory timer and the UI thread, append and rotate one at a time.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        private static void LogToFile(string logMessageTag, string logMessage)
        {
            try
            {
                EnsureOsSpecificIsSet();
                var mStorageLocation = osSpecific.StorageLocation;
                var now = DateTime.UtcNow;
                var path = Path.Combine(mStorageLocation, HOME_DIR);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var fullName = Path.Combine(path, LOG_FILE_NAME);
                // The file is opened, written and closed for each message, so the length read
                // below includes this entry.
                var writer = File.AppendText(fullName);

                writer.Write($"{now:yyyyMMdd HH:mm:ss.fff} -- [{logMessageTag}]:{logMessage}\r\n");
                writer.Close();

                var fileInfo = new FileInfo(fullName);
                // Example: a 1,048,570-byte file that gets a 40-byte line grows to 1,048,610 bytes
                // and is rotated.
                if (fileInfo.Length > MAX_LOG_SIZE)
                {
                    var oldFullName = Path.Combine(path, LOG_FILE_NAME_OLD);
                    // File.Move throws if the target exists, so the previous old log is deleted
                    // first, which keeps at most one old file.
                    if (File.Exists(oldFullName))
                    {
                        File.Delete(oldFullName);
                    }

                    File.Move(fullName, oldFullName);
                    osSpecific.NotifyOldLogfile(new FileInfo(oldFullName));
                }
            }
            catch (IOException)
            {
                // Only IOException is handled here; other exceptions reach the public caller,
                // whose catch discards them.
                osSpecific.LogError(TAG, "Unable to log exception to file.");
            }
        }

        private static Timer mTimer;

        /// <summary>
        /// Replaces any running timer with one that first fires immediately and then every interval
        /// milliseconds; each tick logs used memory in MB.
        /// </summary>
        internal static void StartMemoryLogger(int interval)
        {
            I("StartMemoryLogger");
            mTimer?.Dispose();
            // Captured by the callback, so it persists across ticks of this timer and starts at 0
            // for each new timer, which lets the first tick log. Later ticks log only after 10,000
            // ms have passed since the last logged one.
            long m_LastTime = 0;
            mTimer = new Timer((state) =>
            {
                long currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (currentTime - m_LastTime < 10000)
                {
                    return;
                }

                m_LastTime = currentTime;
                // Bytes to MB, for example 52,428,800 / 1,048,576 = 50.0.
                double memUsed = osSpecific.UsedMemory / (1024.0 * 1024.0);
                I($"Memory : {memUsed:F1}MB");
            }, null, 0, interval);
        }
    }
}
