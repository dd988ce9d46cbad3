/*
 * Turns the text reply of a flash query into a map from device name to that device's key/value
 * settings. ParseQueryFlashResult skips the first two lines and starts a new FlashDevice at each
 * line whose key contains "Name". Every key=value line after that is filed under the most recent
 * device. LpcScryptDownload reads the SPIFI entry's settings from deviceList.
 */
using System.Collections.Generic;

namespace TMM.FirmwareUpdate
{
    class FlashDevices
    {
        /// <summary>
        /// A fresh dictionary replaces this on every parse. After a parse that returns false, it
        /// keeps whatever was added before the failing line.
        /// </summary>
        internal Dictionary<string, FlashDevice> deviceList;
        private static string LOG_TAG = typeof(FlashDevices).Name;
        internal class FlashDevice
        {
            public Dictionary<string, string> keyValuePairs;
        }



        /// <summary>
        /// Parses the query flash result.
        /// </summary>
        /// <param name="QueryFlashResult">The query flash result.</param>
        /// <returns></returns>
        public bool ParseQueryFlashResult(string QueryFlashResult)
        {
            // Later Trim calls on keys and values also remove a trailing '\r' when lines end in
            // CRLF.
            string[] readLineFormatted = QueryFlashResult.Split('\n');

            Log.D(LOG_TAG, "Parsed Number Of Lines=" + readLineFormatted.Length.ToString());
            if (readLineFormatted.Length < 2)
            {
                return false;
            }

            // Ignore the first two lines - {0 and 1}.
            Log.D(LOG_TAG, "Parsed " + readLineFormatted[1]);

            string deviceName = "";

            deviceList = new Dictionary<string, FlashDevice>();

            // Process the devices
            for (int lineIndex = 2; lineIndex < readLineFormatted.Length; lineIndex++)
            {
                // Example: "Page = 0x100" splits into "Page " and " 0x100" and is stored trimmed
                // as Page → 0x100 under the current device. A line with no '=' gives one part and
                // is skipped.
                string[] keyVal = readLineFormatted[lineIndex].Split('=');
                if (keyVal.Length > 2)
                {
                    // We don't parse more than 1 equal to as of now.
                    return false;
                }
                else if (keyVal.Length == 1)
                {
                    // Don't bother, happens when there are empty lines.
                }
                else
                {
                    Log.D(LOG_TAG, "Parsed key=" + keyVal[0].Trim());
                    Log.D(LOG_TAG, "Parsed value=" + keyVal[1].Trim());

                    // The match is a case-sensitive substring test. A repeated device name makes
                    // Dictionary.Add throw ArgumentException rather than return false.
                    if (keyVal[0].Contains("Name"))
                    {
                        // Create a new device.
                        deviceList.Add(keyVal[1].Trim(), 
                                        new FlashDevice());
                        deviceList[keyVal[1].Trim()].keyValuePairs = new Dictionary<string, string>();
                        deviceName = keyVal[1].Trim();

                    } else
                    {
                        // All other keys
                        if (!deviceList.ContainsKey(deviceName) || deviceList[deviceName] == null)
                        {
                            // Bad key-values.
                            return false;
                        }
                        else
                        {
                            // A key/value line that comes before any Name line returns false,
                            // because no device is current yet. A repeated key within one device
                            // throws ArgumentException from Add.
                            deviceList[deviceName].keyValuePairs.Add(keyVal[0].Trim(),
                                                                     keyVal[1].Trim());
                        }
                    }
                }
            }
            return true;
        }
    }
}
