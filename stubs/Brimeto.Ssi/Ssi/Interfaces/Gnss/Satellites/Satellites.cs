// Stand-in for the vendor GNSS SDK: satellites and the satellites interface (Brimeto.Ssi.Interfaces.Gnss.Satellites).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Gnss.Satellites
{
	/// <summary>
	/// Satellite systems. The app and the simulated receiver spell them in several ways; aliases
	/// share one value so that every switch stays valid, and GPS..SBAS are 0..7 in the order the
	/// app indexes its constellation table by.
	/// </summary>
	public enum SatelliteType
	{
		GPS = 0,
		GLONASS = 1,
		Galileo = 2,
		BeiDou = 3,
		QZSS = 4,
		IRNSS = 5,
		NAVIC = 6,
		SBAS = 7,
		OmniSTAR = 8,
		GAGAN = 9,
		Aqsneo = 10,
		Unknown = 99,
		Gps = GPS,
		Glonass = GLONASS,
		GALILEO = Galileo,
		BEIDOU = BeiDou,
		NavIC = NAVIC,
		Sbas = SBAS,
		SatelliteTypeGps = GPS,
		SatelliteTypeGlonass = GLONASS,
		SatelliteTypeGalileo = Galileo,
		SatelliteTypeBeidou = BeiDou,
		SatelliteTypeQzss = QZSS,
		SatelliteTypeNavIC = NAVIC,
		SatelliteTypeSbas = SBAS,
		SatelliteTypeAqsneo = Aqsneo
	}

	/// <summary>
	/// A tracked satellite; angles in radians, signal-to-noise ratios in dB-Hz.
	/// </summary>
	public interface ISatellite
	{
		double Azimuth { get; }
		double Elevation { get; }
		int Number { get; }
		bool Enabled { get; }
		bool Used { get; }
		SatelliteType SatelliteType { get; }
		double SNR1 { get; }
		double SNR2 { get; }
		double SNR2C { get; }
		double SNR5 { get; }
	}

	public interface ISatelliteContainer
	{
		IEnumerable<ISatellite> Satellites { get; }
	}

	public class SatelliteUpdateEventArgs : EventArgs
	{
		public SatelliteUpdateEventArgs(ISatelliteContainer container)
		{
			SatelliteContainer = container;
		}

		public ISatelliteContainer SatelliteContainer { get; }
	}

	public interface ISsiSatellites : ISsiInterface
	{
		event EventHandler<SatelliteUpdateEventArgs> SatellitesUpdate;
		IAsyncResult BeginStartSatelliteStreaming(AsyncCallback callback);
		void EndStartSatelliteStreaming(IAsyncResult asyncResult);
	}
}
