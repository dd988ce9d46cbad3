/*
 * Selects one license from a license group and reports on it through extension methods. The chosen
 * license is unexpired, belongs to an unexpired group, and carries a "Receiver.Catalyst" feature
 * whose JSON data has the lowest "Accuracy" value. Every public method re-runs the selection on
 * its own, so nothing is cached between calls. When no license qualifies, the string getters
 * return "", the numeric getters return NaN or 0, and the expiry getter returns the current UTC
 * time.
 */
using System;
using System.Linq;
using Brimeto.Licensing.V2;
using Newtonsoft.Json.Linq;

namespace TMM
{
    internal static class SharedBusinessLogic
    {
        /// <summary>
        /// The NaN sentinel lets the first readable license win, and later ones replace it only
        /// when strictly lower. For accuracies 0.05, 0.02 and 0.02, the second license is chosen.
        /// Feature data that fails to parse or lacks "Accuracy" throws inside the try and is
        /// skipped.
        /// </summary>
        private static ILicenseInfo GetBestLicense(ILicenseGroup data)
        {
            if (data == null || data.HasExpired)
                return null;

            double bestAccuracy = double.NaN;
            ILicenseInfo bestLicense = null;

            foreach (var l in data.Licenses)
            {
                if (l.HasExpired)
                    continue;

                ILicenseFeatureInfo lf = l.GetLicenseFeature("Receiver.Catalyst");
                if (lf is null)
                    continue;
                string result = lf.Data;
                try
                {
                    double acc = JObject.Parse(result)[@"Accuracy"].ToObject<double>();
                    if (double.IsNaN(bestAccuracy) || acc < bestAccuracy)
                    {
                        //better accuracy
                        bestAccuracy = acc;
                        bestLicense = l;
                    }
                }
                catch (Exception)
                {
                }
            }

            return bestLicense;
        }
        /// <summary>
        /// Returns NaN when no license qualifies, or when the key is absent or its value cannot be
        /// converted to a double.
        /// </summary>
        private static double GetCatalystAccuracyValue(ILicenseGroup data, string key, double Default)
        {
            ILicenseInfo bestLicense = GetBestLicense(data);
            if (bestLicense is null)
                return double.NaN;

            ILicenseFeatureInfo lf = bestLicense.GetLicenseFeature("Receiver.Catalyst");
            string jsonStr = lf.Data;
            try
            {
                return JObject.Parse(jsonStr)[key].ToObject<double>();
            }
            catch (Exception)
            {
            }
            return double.NaN;
        }

        /// <summary>
        /// The sku comes from the license's Source property.
        /// </summary>
        public static string GetCalalystLicenseSku(this ILicenseGroup data)
        {
            ILicenseInfo bestLicense = GetBestLicense(data);
            if (bestLicense is null)
                return "";

            return bestLicense.Source;
        }

        public static string GetCalalystLicenseShortName(this ILicenseGroup data)
        {
            ILicenseInfo bestLicense = GetBestLicense(data);
            if (bestLicense is null)
                return "";
            return bestLicense.ShortName;
        }

        public static string GetCalalystLicenseName(this ILicenseGroup data)
        {
            ILicenseInfo bestLicense = GetBestLicense(data);
            if (bestLicense is null)
                return "";
            return bestLicense.Name;
        }

        /// <summary>
        /// The result equals the minimum "Accuracy" that GetBestLicense used to make its choice.
        /// </summary>
        public static double GetCatalystAccuracyLimit(this ILicenseGroup data)
        {
            return GetCatalystAccuracyValue(data, "Accuracy", double.NaN);
        }

        public static double GetCatalystBadAccuracyThreshold(this ILicenseGroup data)
        {
            return GetCatalystAccuracyValue(data, "BadAccuracyThreshold", 0.01);
        }

        public static double GetCatalystGoodAccuracyThreshold(this ILicenseGroup data)
        {
            return GetCatalystAccuracyValue(data, "GoodAccuracyThreshold", 0.001);
        }

        /// <summary>
        /// This is not an extension method. It reports whichever runs out first: a group with 30
        /// days left and a license with 12 days left gives 12.
        /// </summary>
        public static int DaysUntilExpired(ILicenseGroup data)
        {
            ILicenseInfo bestLicense = GetBestLicense(data);
            if (bestLicense is null)
                return 0; 
            return Math.Min(data.DaysUntilExpired(), bestLicense.DaysUntilExpired());
        }

        /// <summary>
        /// DateTime.Parse reads the license's expiry string using the current culture's parsing
        /// rules.
        /// </summary>
        public static DateTime GetExpiry(this ILicenseGroup data)
        {
            ILicenseInfo bestLicense = GetBestLicense(data);
            if (bestLicense is null)
                return DateTime.UtcNow;

            return DateTime.Parse(bestLicense.UTCExpiryDateTime);
        }
    }
}
