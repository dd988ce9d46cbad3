/*
 * Copies one satellite's position, type and signal strengths into a display record with a short
 * name such as "G5" and a one-letter status. SNR readings of zero are treated as absent and stored
 * as NaN. The getters turn NaN back into 0, and GetSnrList formats the three bands as a
 * colon-separated string.
 */
using System;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace TMM
{
	public class TrackingState
	{
		public double Azimuth;
		public double Elevation;
		public bool IsUsed;
		public bool IsTracked;
		public bool ValidPosition;
		public int PRN;
		public string Name;
		public string Attribute;
		public SatelliteType Type;
		public double SNR1;
		public double SNR2;
		public double SNR2C;
		public double SNR5;

		public TrackingState(ISatellite sat)
		{
			Azimuth = sat.Azimuth;
			Elevation = sat.Elevation;
			IsUsed = sat.Used;
			// This first value is overwritten once the SNRs are checked, so IsTracked ends up
			// depending only on whether any SNR is non-zero.
			IsTracked = sat.Used;
			// A satellite at or below the horizon, or with a NaN angle, has no plottable position.
			ValidPosition = (!Double.IsNaN(Azimuth) && !Double.IsNaN(Elevation) && Elevation > 0);
			PRN = sat.Number;
			// The letter for the constellation is joined to the number, so a GPS satellite with
			// number 5 is named "G5".
			Name = GetSatChar(sat.SatelliteType) + PRN;
			Type = sat.SatelliteType;
			SNR1 = Double.NaN;
			SNR2 = Double.NaN;
			SNR2C = Double.NaN;
			SNR5 = Double.NaN;
			Attribute = "";
			bool snrs = false;
			if (sat.SNR1 != 0)
			{
				SNR1 = sat.SNR1;
				snrs = true;
			}
			if (sat.SNR2 != 0)
			{
				SNR2 = sat.SNR2;
				snrs = true;
			}
			if (sat.SNR2C != 0)
			{
				SNR2C = sat.SNR2C;
				snrs = true;
            }
			if (sat.SNR5 != 0)
			{
				SNR5 = sat.SNR5;
				snrs = true;
			}
			IsTracked = snrs;
			Attribute = GetAttribute();
		}

		private string GetSatChar(SatelliteType type)
		{
			switch (type)
			{
				case SatelliteType.SatelliteTypeGps:     return "G"; // GPS
				case SatelliteType.SatelliteTypeSbas:    return "S"; // SBAS
				case SatelliteType.SatelliteTypeGlonass: return "R"; // GLONASS
				case SatelliteType.SatelliteTypeQzss:    return "O"; // QZSS
				case SatelliteType.SatelliteTypeGalileo: return "E"; // Galileo
				case SatelliteType.SatelliteTypeBeidou:  return "C"; // BeiDou
				case SatelliteType.SatelliteTypeAqsneo:  return "J"; // Aqsneo
				case SatelliteType.SatelliteTypeNavIC:   return "I"; // NavIC
				default:                                 return "?";
			}
		}

		private string GetAttribute()
		{
			// Used takes precedence over tracked, giving "U", then "T", otherwise "-".
			if (IsUsed)
				return "U";
			if (IsTracked)
				return "T";
			return "-";
		}

        public double GetL1Snr()
        {
			return (!Double.IsNaN(SNR1)) ? SNR1 : 0.0;
        }

		public double GetL2Snr()
		{
			if (!Double.IsNaN(SNR2))
				return SNR2;
			// SNR2 is preferred; SNR2C is the fallback, and 0.0 means neither band has a reading.
			return (!Double.IsNaN(SNR2C)) ? SNR2C : 0.0;
		}

		public double GetL5Snr()
		{
			return (!Double.IsNaN(SNR5)) ? SNR5 : 0.0;
		}

		private string GetSat(double snr)
		{
			if (!Double.IsNaN(snr))
				return snr.ToString("F0") + ":";
			return "   :";
        }

		public string GetSnrList()
		{
			string snrs;
			// The L2 column shows SNR2C whenever it is present, even if SNR2 is present too.
			if (Double.IsNaN(SNR2C))
				snrs = GetSat(SNR1) + GetSat(SNR2) + GetSat(SNR5);
			else
				snrs = GetSat(SNR1) + GetSat(SNR2C) + GetSat(SNR5);
			if (string.IsNullOrEmpty(snrs))
				snrs = "-.-";
			// Trailing colons and spaces are trimmed. For example, 45.4, missing and 40 gives "45:
			// :40", and three missing values give an empty string.
			return snrs.TrimEnd(':', ' ');
		}
	}
}
