/*
 * Converts between metres, the internal distance unit, and display units chosen by short unit
 * codes, and builds display strings for coordinates, distances, accuracies and GNSS solution
 * types. ToFeet and FromFeet use the US survey factor only for "DUSF" and the international factor
 * for every other code. ToDistance then splits by code into yards, decimal feet, feet with decimal
 * inches, feet with quarter inches, and a metre fallback for any unlisted code. ToAccuracy reuses
 * ToDistance for small values. The unit helpers call Equals on the code, so a null code throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;

namespace TMM
{
    class Format
    {
        // CONSTANTS
        private const double InternationalFeetPerMetre = 3.280839895013123;
        /// <summary>
        /// Each factor is feet per metre for its own foot: multiply to get feet, divide to get
        /// metres back.
        /// </summary>
        private const double USSurveyFeetPerMetre = 3.2808333333333333;

        private static double ToFeet(double metres, string unit)
        {

            if (unit.Equals("DUSF"))
            {
                return metres * USSurveyFeetPerMetre;
            }
            else
            {
                return metres * InternationalFeetPerMetre;
            }
        }
        private static double FromFeet(double feet, string unit)
        {
            if (unit.Equals("DUSF"))
            {
                return feet / USSurveyFeetPerMetre;
            }
            else
            {
                return feet / InternationalFeetPerMetre;
            }
        }
        private static bool UsingMetricDistances(string unit)
        {
            return unit.Equals("M");
        }

        /// <summary>
        /// Every unlisted code gets "m", matching the metre fallback in ToDistance.
        /// </summary>
        public static string DistanceUnitStr(string unit)
        {
            if (unit.Equals("M"))
            {
                return "m";
            }
            else if (unit.Equals("DIF"))
            {
                return "ft";
            }
            else if (unit.Equals("DUSF"))
            {
                return "ft";
            }
            else if (unit.Equals("FD"))
            {
                return "ft";
            }
            else if (unit.Equals("FDI"))
            {
                return "ft";
            }
            else if (unit.Equals("FFI"))
            {
                return "ft";
            }
            else if (unit.Equals("Y"))
            {
                return ("yrds");
            }
            else
            {
                return "m";
            }
        }

        // Text formatting routines

        public static string ToLatitude(double latitude, bool precision)
        {
            // Degrees are the whole part; minutes come from the arc-seconds left after whole
            // degrees, divided by 60; seconds are arc-seconds modulo 60. For 45.5125: 163845
            // arc-seconds, 163845 mod 3600 = 1845, /60 = 30 minutes, 163845 mod 60 = 45, giving
            // "45°30'45.000" N" without precision.
            long d = (long)Math.Abs(latitude);
            long m = ((long)Math.Floor(Math.Abs(latitude) * 3600) % 3600) / 60;
            double s = (Math.Abs(latitude) * 3600) % 60;
            string result = String.Format("{0:d2}°", d);
            result += String.Format("{0:d2}'", m);
            if (precision)
                result += String.Format("{0:#0.0000}\"", s);
            else
                result += String.Format("{0:#0.000}\"", s);
            // The sign only picks the hemisphere letter, since the digits come from the absolute
            // value; zero shows N.
            result += latitude < 0 ? " S" : " N";
            return result;
        }
        /// <summary>
        /// Same arithmetic as ToLatitude; negative values are west and zero is east.
        /// </summary>
        public static string ToLongitude(double longitude, bool precision)
        {
            long d = (long)Math.Abs(longitude);
            long m = ((long)Math.Floor(Math.Abs(longitude) * 3600) % 3600) / 60;
            double s = (Math.Abs(longitude) * 3600) % 60;
            string result = String.Format("{0:d2}°", d);
            result += String.Format("{0:d2}'", m);
            if (precision)
                result += String.Format("{0:#0.0000}\"", s);
            else
                result += String.Format("{0:#0.000}\"", s);
            result += longitude < 0 ? " W" : " E";
            return result;
        }

        public static double FromDistance(string value, string unit)
        {
            // Unparsable text becomes 0 metres instead of an error; parsing uses the current
            // culture.
            if (!double.TryParse(value, out double dist))
            {
                dist = 0.0;
            }
            return FromDistance(dist, unit);
        }

        public static double FromDistance(double value, string unit)
        {
            if (unit.Equals("DIF") || unit.Equals("DUSF"))
            {
                return FromFeet(value, unit);
            }
            else if (unit.Equals("FD") || unit.Equals("FFI") || unit.Equals("FDI"))
            {
                return FromFeet(value, unit);
            }
            else if (unit.Equals("Y"))
            {
                // Yards go through international feet first: 10 yd becomes 30 ft, and 30 / 3.28084
                // ≈ 9.144 m.
                return FromFeet(value * 3, unit);
            }
            // Any other code, "M" included, is taken as metres unchanged.
            return value; //metres
        }

        public static string ToDistance(double dist, bool precision, bool showUnits, string unit)
        {
            // The culture's decimal separator plus "0", used by the FDI branch to strip a trailing
            // ".0" before the inch mark.
            string decimalPoint = Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator + "0";
            // NaN yields a dash placeholder, a different one for FFI, with no unit text.
            if (double.IsNaN(dist))
                return (unit.Equals("FFI"))
                    ? "- -"
                    : "-.--";

            string units = showUnits ? " " + DistanceUnitStr(unit) : "";

            if (unit.Equals("Y"))
            {
                // Yards use international feet divided by 3, printed with two or one decimals.
                double yards = ToFeet(dist, unit) / 3;
                if (precision)
                    return String.Format("{0:f2}", yards) + units;
                else
                    return String.Format("{0:f1}", yards) + units;
            }
            else if (unit.Equals("DIF") || unit.Equals("DUSF") || unit.Equals("FD"))
            {
                double feet = ToFeet(dist, unit);

                string strVal = "";
                if (precision)
                {
                    const double precisionFactor = 60; // Sixtieths of a foot
                    // Rounds to the nearest sixtieth of a foot before printing two decimals: 1 m
                    // in DIF is 3.28084 ft, ×60 = 196.85, rounds to 197, /60 = 3.2833, shown "3.28
                    // ft".
                    feet = Math.Round(feet * precisionFactor) / precisionFactor;
                    strVal = String.Format("{0:f2}", feet) + units;
                }
                else
                {
                    strVal = String.Format("{0:f1}", feet) + units;
                }


                return strVal;
            }
            else if (unit.Equals("FDI"))
            {
                // Works on the magnitude and adds the minus sign at the end, so negative values
                // round the same way as positive ones.
                double feet = ToFeet(Math.Abs(dist), unit);
                if (feet == 0)
                {
                    return "0" + units;
                }

                int wholeFeet = (int)Math.Floor(feet);
                feet -= wholeFeet;

                double inchPrecision = (precision) ? 10 : 1;
                // Inches are rounded to tenths with precision and to whole inches without: 1 m
                // gives 3 ft plus 0.28084 ft = 3.37 in, shown "3' 3.4"" or "3' 3"".
                double fraction = Math.Round(feet * 12 * inchPrecision) / inchPrecision;
                // Handle word boundary case if fraction=11.9995 then display 12 inches (1')
                if (fraction >= 12)
                {
                    wholeFeet++;
                    fraction = 0;
                }

                // A tiny nonzero distance whose inches round to zero still returns plain "0".
                if ((wholeFeet + fraction) == 0)
                {
                    return "0" + units;
                }

                // Since fraction is already a multiple of 0.1 or 1 inch, this threshold of 0.06 or
                // 0.6 only excludes a fraction of zero.
                double epsilon = (0.6 / inchPrecision);
                string strVal = "";
                if (wholeFeet != 0)
                {
                    strVal = wholeFeet.ToString() + "' ";
                }
                if (fraction >= epsilon)
                {
                    strVal += precision
                        ? String.Format("{0:f1}", fraction)
                        : String.Format("{0:f0}", fraction);
                    strVal += "\""; // inches symbol
                    if (precision)
                    {
                        // Drops a ".0" tenth so whole inches read "3"" rather than "3.0"" with
                        // precision.
                        strVal = strVal.Replace(decimalPoint + "\"", "\"");
                    }
                }
                else
                {
                    // With no inches the foot mark becomes the unit text: "3' " turns into "3 ft "
                    // when units are shown, or "3  " when not.
                    strVal = strVal.Replace("'", units);
                }

                if (dist < 0)
                {
                    strVal = "-" + strVal;
                }
                return strVal;
            }
            else if (unit.Equals("FFI"))
            {
                const double quarterPrecision = 4;
                const double sixteenthPrecision = 16;
                double feet = ToFeet(Math.Abs(dist), unit);

                // Rounds the distance to 1/48 ft, a quarter inch, with precision and to 1/12 ft, a
                // whole inch, without, before splitting into feet, inches and quarters.
                double fractionPrecision = (precision) ? (3 * sixteenthPrecision) : (3 * quarterPrecision);
                // Handle word boundary case if precision=48 and fraction=11.9995 then display 12 inches (1')
                feet = Math.Round(feet * fractionPrecision) / fractionPrecision;

                if (feet == 0)
                {
                    return "0" + units;
                }

                // For 1 m with precision: 3.28084 ft ×48 = 157.48, rounds to 157, /48 = 3.2708 ft,
                // giving 3 ft, then 3.25 in, so 3 inches and 1 quarter.
                int wholeFeet = (int)Math.Floor(feet);
                feet -= wholeFeet;
                feet *= 12; // inch
                int wholeInch = (int)Math.Floor(feet);
                feet -= wholeInch;
                feet *= 4; // quarter inch
                int wholeQuarters = (int)Math.Round(feet);
                // These carries absorb floating-point leftovers that round a remainder up to a
                // full inch or a full foot.
                if (wholeQuarters > 3)
                {
                    wholeInch++;
                    wholeQuarters = 0;
                }
                if (wholeInch > 11)
                {
                    wholeFeet++;
                    wholeInch = 0;
                }
                string strVal = "";

                if (wholeFeet != 0)
                {
                    strVal = wholeFeet.ToString() + "' ";
                }

                // Quarters are printed only with precision; without it the earlier rounding to
                // whole inches leaves none anyway.
                if (wholeInch != 0 || (wholeQuarters != 0 & precision))
                {
                    if (wholeInch != 0)
                    {
                        strVal += wholeInch.ToString();
                    }

                    if (wholeQuarters != 0 & precision)
                    {
                        // Index 0 is empty and indexes 1 to 3 give the single-character fraction
                        // for that many quarters.
                        string[] fractions = { "", char.ConvertFromUtf32(188), char.ConvertFromUtf32(189), char.ConvertFromUtf32(190) };
                        strVal += fractions[wholeQuarters];
                    }
                    strVal += "\""; // inches symbol
                }
                else
                {
                    // As in the FDI branch, feet-only output swaps the foot mark for the unit
                    // text.
                    strVal = strVal.Replace("'", units);
                }

                if (dist < 0)
                {
                    strVal = "-" + strVal;
                }
                return strVal;
            }
            else//metres
            {
                // Metres, and any unlisted code, print with two or one decimals.
                string result = "";
                if (precision)
                {
                    result = String.Format("{0:f2}", dist) + units;
                }
                else
                {
                    result = String.Format("{0:f1}", dist) + units;
                }
                return result;
            }
        }
        /// <summary>
        /// Above 2.9 m the value is rounded up to a whole unit with a compact suffix: 3.2 m gives
        /// "4m" for "M", and 10.50 ft gives "11ft" for every other code, yards included. At or
        /// below 2.9 m it defers to ToDistance with units, using the finer precision only under 1
        /// m.
        /// </summary>
        public static string ToAccuracy(double Accuracy, string Units)
        {
            if (double.IsNaN(Accuracy))
                return "_.__";
            else if (Accuracy > 2.9)
            {
                if (UsingMetricDistances(Units))
                {
                    double units = Math.Ceiling(Accuracy);
                    return String.Format("{0:D}m", (int)units);
                }
                else
                {
                    double units = Math.Ceiling(ToFeet(Accuracy, Units));
                    return String.Format("{0:D}ft", (int)units);
                }
            }
            else
            {
                return Format.ToDistance(Accuracy, (Accuracy < 1), true, Units);
            }
        }
        public static string DayCount(int Count)
        {
            return String.Format("{0} days", Count);
        }

        public static string SolutionType(Position pos)
        {
            // A null position yields an empty string.
            if (pos == null) return "";
            else
                return Format.SolutionType(pos.SolutionType);
        }

        /// <summary>
        /// Maps each listed solution type to its display label; any other value yields an empty
        /// string.
        /// </summary>
        public static string SolutionType(Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType solution)
        {
            switch (solution)
            {
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.AUTONOMOUS: return "Autonomous";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.RTK: return "RTK Float";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.RTK_FIXED: return "RTK Fixed";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.RTK_HD: return "HDRTK";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.DIFFERENTIAL: return "Differential";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.RTX_METROPOLIS: return "RTX";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.XFILL: return "xFill";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.SBAS: return "SBAS";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.XFILL_RTX: return "xFill RTX";
                case Brimeto.Ssi.Interfaces.Gnss.Positioning.SolutionType.RTX_CODE: return "RTX Code";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Logs ToDistance output for 400 values from 399/199 ≈ 2.005 m down to 0 in steps of 1/199
        /// m, for international and survey feet, each with and without precision.
        /// </summary>
        public static void Exercise_DistanceFormatting()
        {
            for (int i=399; i>=0; i--)
            {
                string result = ToDistance(i/199.00, true, true, "DIF");
                LOG.D(String.Format("{0:f3}m -> ", i/199.00) + result);
            }

            for (int i = 399; i >= 0; i--)
            {
                string result = ToDistance(i / 199.00, true, true, "DUSF");
                LOG.D(String.Format("{0:f3}m -> ", i / 199.00) + result);
            }

            for (int i = 399; i >= 0; i--)
            {
                string result = ToDistance(i / 199.00, false, true, "DIF");
                LOG.D(String.Format("{0:f3}m -> ", i / 199.00) + result);
            }

            for (int i = 399; i >= 0; i--)
            {
                string result = ToDistance(i / 199.00, false, true, "DUSF");
                LOG.D(String.Format("{0:f3}m -> ", i / 199.00) + result);
            }
        }

        /// <summary>
        /// Pads on the right with spaces up to minLength; null counts as empty and longer text is
        /// returned unchanged.
        /// </summary>
        public static string EnsureStringHasMinLength(string text, int minLength)
        {
            StringBuilder stringBuilder = new StringBuilder(text ?? string.Empty);

            while (stringBuilder.Length < minLength)
                stringBuilder.Append(" ");

            return stringBuilder.ToString();
        }
    }
}
