using System.Globalization;

namespace TMM.Model.Data
{
    /// <summary>
    /// Class that represents Epoch value in Config pages - General - Position Epoch.
    /// </summary>
    public class Epoch
    {
        /// <summary>
        /// These texts mark current and reference epochs in saved data; numeric epochs are saved as
        /// numbers.
        /// </summary>
        public const string currentSaveText = "Current";
        public const string referenceSaveText = "Reference";

        /// <summary>
        /// Small decimals value. Do not use this value directly, instead use IsReference, IsCurrent or ToString().
        /// Using this variable directly could reset the epoch value to important reference or current value.
        /// </summary>
        public readonly float epoch;
        /// <summary>
        /// Reference epoch. See Reference Frame -> Position Epoch.
        /// </summary>
        public bool IsReference;
        /// <summary>
        /// Current epoch.
        /// </summary>
        public bool IsCurrent;

        public static Epoch BuildCurrent()
        {
            return new Epoch(isReference: false, isCurrent: true);
        }

        public static Epoch BuildReference()
        {
            return new Epoch(isReference: true, isCurrent: false);
        }

        /// <summary>
        /// Build Epoch from ConfigurationModel.SaveTexts[Settings.POSITION_EPOCH_KEY]
        /// </summary>
        public static Epoch BuildFromSavedData(string text)
        {
            return new Epoch(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Build Epoch from input from text field in the app.
        /// </summary>
        /// <param name="text">User typed input.</param>
        /// <param name="referenceEpoch">From GetReferenceEpoch with current reference frame. May be null</param>
        public static Epoch BuildfromUserInput(string text, double? referenceEpoch)
        {
            return new Epoch(text, CultureInfo.CurrentUICulture, referenceEpoch);
        }

        /// <summary>
        /// Text for saved data, read back by BuildFromSavedData.
        /// </summary>
        public string GetStringToSave()
        {
            if (IsCurrent)
            {
                return currentSaveText;
            }
            if (IsReference)
            {
                return referenceSaveText;
            }
            return epoch.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text for the epoch field, read back by BuildfromUserInput: the reference epoch shows the
        /// frame's reference epoch as a number, empty for frames without one.
        /// </summary>
        public string ToDisplayString(ReferenceFrameHelper.ReferenceFrameExt frame)
        {
            if (IsCurrent)
            {
                return currentSaveText;
            }
            if (IsReference)
            {
                return GetReferenceEpoch(frame)?.ToString(CultureInfo.CurrentUICulture) ?? string.Empty;
            }
            return epoch.ToString(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Used only by the factory methods, which set exactly one of the two flags.
        /// </summary>
        private Epoch(bool isReference, bool isCurrent)
        {
            IsCurrent = isCurrent;
            IsReference = isReference;
        }

        /// <summary>
        /// Saved text and user input share this parsing. Text that is empty or cannot be parsed
        /// becomes the reference epoch.
        /// </summary>
        private Epoch(string text, CultureInfo cultureInfo, double? referenceEpoch = null)
        {
            if (text == currentSaveText)
            {
                IsCurrent = true;
                return;
            }
            if (text == referenceSaveText)
            {
                IsReference = true;
                return;
            }

            // NumberStyles.Any allows thousands separators and currency symbols. Saved data parses
            // with the invariant culture, user input with the current UI culture.
            if (float.TryParse(text, NumberStyles.Any, cultureInfo, out float parsed))
            {
                // A value equal to the frame's reference epoch is stored as the reference flag
                // instead of a number. With a null referenceEpoch the comparison is against 0.
                if (parsed == referenceEpoch.GetValueOrDefault())
                {
                    IsReference = true;
                    return;
                }
                epoch = parsed;
                return;
            }
            IsReference = true;
        }

        /// <summary>
        /// Returns the reference epoch as a decimal year, for example 2006.632 for POSGAR07. Frames
        /// not listed return null.
        /// </summary>
        public static double? GetReferenceEpoch(ReferenceFrameHelper.ReferenceFrameExt frame)
        {
            switch (frame)
            {
                case ReferenceFrameHelper.ReferenceFrameExt.ITRF2000:
                    return 1997;
                case ReferenceFrameHelper.ReferenceFrameExt.ITRF2005:
                    return 2000;
                case ReferenceFrameHelper.ReferenceFrameExt.ITRF2008:
                    return 2005;
                case ReferenceFrameHelper.ReferenceFrameExt.JGD2000:
                    return 1997;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD83CSRS:
                    return 2002;
                case ReferenceFrameHelper.ReferenceFrameExt.ETRF2000R05:
                    return 2000;
                case ReferenceFrameHelper.ReferenceFrameExt.GDA94:
                    return 1994;
                case ReferenceFrameHelper.ReferenceFrameExt.SIRGASCON:
                    return 2005;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD832011:
                    return 2010;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD83MA11:
                    return 2010;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD83PA11:
                    return 2010;
                case ReferenceFrameHelper.ReferenceFrameExt.RGF93v2:
                    return 2009;
                case ReferenceFrameHelper.ReferenceFrameExt.CGCS2000:
                    return 2000;
                case ReferenceFrameHelper.ReferenceFrameExt.NZGD2000:
                    return 2000;
                case ReferenceFrameHelper.ReferenceFrameExt.POSGAR07:
                    return 2006.632;
                case ReferenceFrameHelper.ReferenceFrameExt.RGAF09:
                    return 2009;
                case ReferenceFrameHelper.ReferenceFrameExt.RGFG95:
                    return 1995;
                case ReferenceFrameHelper.ReferenceFrameExt.RGNC9193:
                    return 1989;
                case ReferenceFrameHelper.ReferenceFrameExt.RGR92:
                    return 1993;
                case ReferenceFrameHelper.ReferenceFrameExt.RGTAAF07:
                    return 2007.274;
                case ReferenceFrameHelper.ReferenceFrameExt.MAGNASIRGAS:
                    return 1995.4;
                case ReferenceFrameHelper.ReferenceFrameExt.EST97:
                    return 1997.56;
                case ReferenceFrameHelper.ReferenceFrameExt.ITRF2014:
                    return 2010;
                case ReferenceFrameHelper.ReferenceFrameExt.GDA2020:
                    return 2020;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD83CSRS1997:
                    return 1997;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD83CSRS2002:
                    return 2002;
                case ReferenceFrameHelper.ReferenceFrameExt.NAD83CSRS2010:
                    return 2010;
                default:
                    return null;
            }
        }
    }
}
