/*
 * Maps between an extended reference-frame enum and the receiver's ReferenceFrame enum, between
 * frames and translated display strings, and between frames and the hyphenated spellings used in
 * JSON. The extended enum matches ReferenceFrame by member name and adds ITRF2014_current, which
 * folds into ITRF2014 on the way to the receiver. A static constructor fills the one shared
 * dictionary of display strings before any member is used. The selection lists and
 * ReferenceFrameToDisplayString read that dictionary, so every member offered in a list must have
 * an entry in it. The JSON reader and writer form a pair that must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;


namespace TMM
{
    /// <summary>
    /// All state is the single display-string dictionary, and it is shared by every caller. The
    /// other members are pure conversions apart from that lookup.
    /// </summary>
    public static class ReferenceFrameHelper
    {

        /// <summary>
        /// Members are converted to and from ReferenceFrame by name, so every name except
        /// ITRF2014_current must exist there too.
        /// </summary>
        public enum ReferenceFrameExt
        {
            /// <summary>
            /// Off is the first member and so has value 0, which makes it what a default or
            /// uninitialised ReferenceFrameExt reads as. It converts to ReferenceFrame by name like
            /// the other members.
            /// </summary>
            Off,
            AutoSelection,
            CGCS2000,
            EST97,
            ETRF2000R05,
            GDA94,
            GDA2020,
            ITRF2000,
            ITRF2005,
            ITRF2008,
            ITRF2014,
            /// <summary>
            /// Placed in the middle, this member shifts the numeric value of every member after it.
            /// The name conversions, the display map and the JSON default branch all work by member
            /// or key, not by number.
            /// </summary>
            ITRF2014_current,
            JGD2000,
            MAGNASIRGAS,
            NAD832011,
            NAD83CSRS,
            NAD83CSRS1997,
            NAD83CSRS2002,
            NAD83CSRS2010,
            NAD83MA11,
            NAD83PA11,
            NZGD2000,
            POSGAR07,
            RGAF09,
            RGF93v2,
            RGFG95,
            RGNC9193,
            RGR92,
            RGTAAF07,
            SIRGASCON
            //add new entries at the end of the list always!
        }

        /// <summary>
        /// Display strings are translated once here, so a later language change is not reflected
        /// until InitLookups is called again.
        /// </summary>
        static ReferenceFrameHelper()
        {
            // C# runs this before the first use of any static member, so the map is never null
            // when ReferenceFrameToDisplayString is called. An exception from Translate here
            // surfaces as a TypeInitializationException on that first use.
            InitLookups();
        }

        /// <summary>
        /// Example: GDA94 becomes the string "GDA94" and parses to ReferenceFrame.GDA94. A round
        /// trip through both overloads turns ITRF2014_current into plain ITRF2014.
        /// </summary>
        public static ReferenceFrame ConvertReferenceFrame(ReferenceFrameExt value)
        {
            // ITRF2014_current has no same-named ReferenceFrame member and is mapped to ITRF2014;
            // the current epoch travels separately.
            if (value == ReferenceFrameExt.ITRF2014_current)
                return ReferenceFrame.ITRF2014;

            // Throws ArgumentException for any member whose name is missing from ReferenceFrame.
            return (ReferenceFrame)Enum.Parse(typeof(ReferenceFrame), value.ToString());
        }

        /// <summary>
        /// Matching is by member name only, so ReferenceFrame.ITRF2014 always maps to
        /// ReferenceFrameExt.ITRF2014.
        /// </summary>
        public static ReferenceFrameExt ConvertReferenceFrame(ReferenceFrame value)
        {
            // Throws ArgumentException if the receiver reports a frame with no same-named member
            // here; ITRF2005 always comes back as ITRF2005, never ITRF2014_current.
            return (ReferenceFrameExt)Enum.Parse(typeof(ReferenceFrameExt), value.ToString());
        }

        /// <summary>
        /// Null until the static constructor's call to InitLookups, and written only by
        /// InitLookups.
        /// </summary>
        private static System.Collections.Generic.Dictionary<ReferenceFrameExt, string> referenceFrameToDisplaystringMap;

        /// <summary>
        /// Every member must be added here, or ReferenceFrameToDisplayString throws
        /// KeyNotFoundException for it.
        /// </summary>
        public static void InitLookups()
        {
            // The map is built in a local and published in one assignment, so a reader sees either
            // the old complete map or the new one, never a half-filled one.
            Dictionary<ReferenceFrameExt, String> tmp = new Dictionary<ReferenceFrameExt, string>();
            // Dictionary.Add throws ArgumentException on a duplicate key. Listing a member twice
            // therefore makes InitLookups, and through it the static constructor, fail.
            tmp.Add(ReferenceFrameExt.Off, "referenceFrameOff".Translate());
            tmp.Add(ReferenceFrameExt.AutoSelection, "referenceFrameAutoSelect".Translate());
            tmp.Add(ReferenceFrameExt.CGCS2000, "referenceFrameCGCS2000".Translate());
            tmp.Add(ReferenceFrameExt.EST97, "referenceFrameEST97".Translate());
            tmp.Add(ReferenceFrameExt.ETRF2000R05, "referenceFrameETRF2000R05".Translate());
            tmp.Add(ReferenceFrameExt.GDA94, "referenceFrameGDA94".Translate());
            tmp.Add(ReferenceFrameExt.GDA2020, "referenceFrameGDA2020".Translate());
            tmp.Add(ReferenceFrameExt.ITRF2000, "referenceFrameITRF2000".Translate());
            tmp.Add(ReferenceFrameExt.ITRF2005, "referenceFrameITRF2005".Translate());
            tmp.Add(ReferenceFrameExt.ITRF2008, "referenceFrameITRF2008".Translate());
            tmp.Add(ReferenceFrameExt.ITRF2014, "referenceFrameITRF2014".Translate());
            tmp.Add(ReferenceFrameExt.ITRF2014_current, "referenceFrameITRF2014_current".Translate());
            tmp.Add(ReferenceFrameExt.JGD2000, "referenceFrameJGD2000".Translate());
            tmp.Add(ReferenceFrameExt.MAGNASIRGAS, "referenceFrameMAGNASIRGAS".Translate());
            tmp.Add(ReferenceFrameExt.NAD832011, "referenceFrameNAD832011".Translate());
            tmp.Add(ReferenceFrameExt.NAD83CSRS, "referenceFrameNAD83CSRS".Translate());
            tmp.Add(ReferenceFrameExt.NAD83CSRS1997, "referenceFrameNAD83CSRS1997".Translate());
            tmp.Add(ReferenceFrameExt.NAD83CSRS2002, "referenceFrameNAD83CSRS2002".Translate());
            tmp.Add(ReferenceFrameExt.NAD83CSRS2010, "referenceFrameNAD83CSRS2010".Translate());
            tmp.Add(ReferenceFrameExt.NAD83MA11, "referenceFrameNAD83MA11".Translate());
            tmp.Add(ReferenceFrameExt.NAD83PA11, "referenceFrameNAD83PA11".Translate());
            tmp.Add(ReferenceFrameExt.NZGD2000, "referenceFrameNZGD2000".Translate());
            tmp.Add(ReferenceFrameExt.POSGAR07, "referenceFramePOSGAR07".Translate());
            tmp.Add(ReferenceFrameExt.RGAF09, "referenceFrameRGAF09".Translate());
            tmp.Add(ReferenceFrameExt.RGF93v2, "referenceFrameRGF93v2".Translate());
            tmp.Add(ReferenceFrameExt.RGFG95, "referenceFrameRGFG95".Translate());
            tmp.Add(ReferenceFrameExt.RGNC9193, "referenceFrameRGNC9193".Translate());
            tmp.Add(ReferenceFrameExt.RGR92, "referenceFrameRGR92".Translate());
            tmp.Add(ReferenceFrameExt.RGTAAF07, "referenceFrameRGTAAF07".Translate());
            tmp.Add(ReferenceFrameExt.SIRGASCON, "referenceFrameSIRGASCON".Translate());
            // Replacing the reference discards the strings of the previous language all at once.
            referenceFrameToDisplaystringMap = tmp;
        }

        /// <summary>
        /// Both selectable-list methods use this as their sort key, so a member missing from the
        /// map makes the sort throw, not only a direct call.
        /// </summary>
        public static string ReferenceFrameToDisplayString(ReferenceFrameExt value)
        {
            // Throws KeyNotFoundException for a value not added in InitLookups.
            return referenceFrameToDisplaystringMap[value];
        }

        /// <summary>
        /// Source choices exclude Off and ITRF2014_current, and the list is sorted by translated
        /// name, so its order depends on the language.
        /// </summary>
        public static List<ReferenceFrameExt> GetSelectableSourceReferenceFrames()
        {
            // The 28 entries are written out by hand, so a new enum member appears here only if it
            // is added explicitly.
            List<ReferenceFrameExt> list = new List<ReferenceFrameExt>() {
                ReferenceFrameExt.AutoSelection,
                ReferenceFrameExt.CGCS2000,
                ReferenceFrameExt.EST97,
                ReferenceFrameExt.ETRF2000R05,
                ReferenceFrameExt.GDA94,
                ReferenceFrameExt.GDA2020,
                ReferenceFrameExt.ITRF2000,
                ReferenceFrameExt.ITRF2005,
                ReferenceFrameExt.ITRF2008,
                ReferenceFrameExt.ITRF2014,
                ReferenceFrameExt.JGD2000,
                ReferenceFrameExt.MAGNASIRGAS,
                ReferenceFrameExt.NAD832011,
                ReferenceFrameExt.NAD83CSRS,
                ReferenceFrameExt.NAD83CSRS1997,
                ReferenceFrameExt.NAD83CSRS2002,
                ReferenceFrameExt.NAD83CSRS2010,
                ReferenceFrameExt.NAD83MA11,
                ReferenceFrameExt.NAD83PA11,
                ReferenceFrameExt.NZGD2000,
                ReferenceFrameExt.POSGAR07,
                ReferenceFrameExt.RGAF09,
                ReferenceFrameExt.RGF93v2,
                ReferenceFrameExt.RGFG95,
                ReferenceFrameExt.RGNC9193,
                ReferenceFrameExt.RGR92,
                ReferenceFrameExt.RGTAAF07,
                ReferenceFrameExt.SIRGASCON};
            // OrderBy uses the default culture-sensitive string comparison and is stable, so
            // entries with equal display strings keep the order listed above. Each call builds and
            // returns a new list.
            return list.OrderBy(refFrame => ReferenceFrameToDisplayString(refFrame)).ToList();
        }

        /// <summary>
        /// Target choices exclude Off and AutoSelection but include ITRF2014_current.
        /// </summary>
        public static List<ReferenceFrameExt> GetSelectableTargetReferenceFrames()
        {
            // Also 28 entries written out by hand. Unlike the source list, this one has
            // ITRF2014_current and lacks AutoSelection.
            List<ReferenceFrameExt> list = new List<ReferenceFrameExt>() {
                ReferenceFrameExt.CGCS2000,
                ReferenceFrameExt.EST97,
                ReferenceFrameExt.ETRF2000R05,
                ReferenceFrameExt.GDA94,
                ReferenceFrameExt.GDA2020,
                ReferenceFrameExt.ITRF2000,
                ReferenceFrameExt.ITRF2005,
                ReferenceFrameExt.ITRF2008,
                ReferenceFrameExt.ITRF2014,
                ReferenceFrameExt.ITRF2014_current,
                ReferenceFrameExt.JGD2000,
                ReferenceFrameExt.MAGNASIRGAS,
                ReferenceFrameExt.NAD832011,
                ReferenceFrameExt.NAD83CSRS,
                ReferenceFrameExt.NAD83CSRS1997,
                ReferenceFrameExt.NAD83CSRS2002,
                ReferenceFrameExt.NAD83CSRS2010,
                ReferenceFrameExt.NAD83MA11,
                ReferenceFrameExt.NAD83PA11,
                ReferenceFrameExt.NZGD2000,
                ReferenceFrameExt.POSGAR07,
                ReferenceFrameExt.RGAF09,
                ReferenceFrameExt.RGF93v2,
                ReferenceFrameExt.RGFG95,
                ReferenceFrameExt.RGNC9193,
                ReferenceFrameExt.RGR92,
                ReferenceFrameExt.RGTAAF07,
                ReferenceFrameExt.SIRGASCON};
            // Sorted the same way as the source list, so the order here also follows the current
            // translations.
            return list.OrderBy(refFrame => ReferenceFrameToDisplayString(refFrame)).ToList();
        }

        /// <summary>
        /// Reverses ReferenceFrameToJSONString; both must list the same hyphenated spellings or a
        /// stored value will not read back.
        /// </summary>
        public static ReferenceFrameExt JSONStringToReferenceFrame(string value)
        {
            // Calling Equals on the value means a null string throws NullReferenceException. Each
            // comparison is ordinal and case-sensitive, so "auto" does not match here and falls
            // through to Enum.Parse. The twelve checks test distinct strings, so their order does
            // not change any result.
            if (value.Equals("AUTO"))
            {
                return ReferenceFrameExt.AutoSelection;
            }
            if (value.Equals("NAD83-CSRS"))
            {
                return ReferenceFrameExt.NAD83CSRS;
            }
            // Example: "NAD83-CSRS-1997" matches here and returns NAD83CSRS1997, the value that
            // ReferenceFrameToJSONString writes as that same string.
            if (value.Equals("NAD83-CSRS-1997"))
            {
                return ReferenceFrameExt.NAD83CSRS1997;
            }
            if (value.Equals("NAD83-CSRS-2002"))
            {
                return ReferenceFrameExt.NAD83CSRS2002;
            }
            if (value.Equals("NAD83-CSRS-2010"))
            {
                return ReferenceFrameExt.NAD83CSRS2010;
            }
            if (value.Equals("ETRF2000-R05"))
            {
                return ReferenceFrameExt.ETRF2000R05;
            }
            if (value.Equals("SIRGAS-CON"))
            {
                return ReferenceFrameExt.SIRGASCON;
            }
            if (value.Equals("NAD83-2011"))
            {
                return ReferenceFrameExt.NAD832011;
            }
            if (value.Equals("NAD83-MA11"))
            {
                return ReferenceFrameExt.NAD83MA11;
            }
            if (value.Equals("NAD83-PA11"))
            {
                return ReferenceFrameExt.NAD83PA11;
            }
            if (value.Equals("RGNC91-93"))
            {
                return ReferenceFrameExt.RGNC9193;
            }
            // Enum.Parse below also accepts a numeric string such as "3" and returns the member
            // with that value. Reading such input depends on the members keeping their positions.
            if (value.Equals("MAGNA-SIRGAS"))
            {
                return ReferenceFrameExt.MAGNASIRGAS;
            }
            // Other names must match a member exactly, case included; anything else throws
            // ArgumentException.
            return (ReferenceFrameExt)Enum.Parse(typeof(ReferenceFrameExt), value);
        }

        public static string ReferenceFrameToJSONString(ReferenceFrameExt value)
        {
            // The twelve special cases here mirror the twelve checks in JSONStringToReferenceFrame
            // one for one. A spelling added on one side only writes a value that reads back as the
            // wrong member or throws.
            switch (value)
            {
                // Example: AutoSelection is written as "AUTO" and read back by the first check in
                // JSONStringToReferenceFrame.
                case ReferenceFrameExt.AutoSelection:
                    return "AUTO";
                case ReferenceFrameExt.NAD83CSRS:
                    return "NAD83-CSRS";
                case ReferenceFrameExt.NAD83CSRS1997:
                    return "NAD83-CSRS-1997";
                case ReferenceFrameExt.NAD83CSRS2002:
                    return "NAD83-CSRS-2002";
                case ReferenceFrameExt.NAD83CSRS2010:
                    return "NAD83-CSRS-2010";
                case ReferenceFrameExt.ETRF2000R05:
                    return "ETRF2000-R05";
                case ReferenceFrameExt.SIRGASCON:
                    return "SIRGAS-CON";
                case ReferenceFrameExt.NAD832011:
                    return "NAD83-2011";
                case ReferenceFrameExt.NAD83MA11:
                    return "NAD83-MA11";
                case ReferenceFrameExt.NAD83PA11:
                    return "NAD83-PA11";
                case ReferenceFrameExt.RGNC9193:
                    return "RGNC91-93";
                case ReferenceFrameExt.MAGNASIRGAS:
                    return "MAGNA-SIRGAS";
                // Off and ITRF2014_current both take this path. They are written as "Off" and
                // "ITRF2014_current" and come back intact through Enum.Parse.
                default:
                    // Names with no special case are written as the member name, which
                    // JSONStringToReferenceFrame parses back.
                    return value.ToString();
            }
        }
    }
}
