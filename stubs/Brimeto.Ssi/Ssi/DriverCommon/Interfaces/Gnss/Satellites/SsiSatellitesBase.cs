// Stand-in for the vendor GNSS SDK: driver base of the satellites interface and its satellite (Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites).
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites
{
	public abstract class SsiSatellitesBase : ISsiSatellites
	{
		public StreamingState CurrentStreamingState { get; protected set; }

		public event EventHandler<SatelliteUpdateEventArgs> SatellitesUpdate;

		public abstract IEnumerable<SatelliteMaskParameterType> ListSupportedSatelliteMaskParameterTypes();
		public abstract ISatelliteMaskParameter CreateSatelliteMaskParameter(SatelliteMaskParameterType satelliteMaskParameterType);
		public abstract SatelliteMask GetSatelliteMask();
		public abstract void SetSatelliteMask(SatelliteMask satelliteMask);
		public abstract void StartSatelliteStreaming();
		public abstract void SetSatelliteEnabled(ISatellite satellite, bool enabled);
		public abstract void ResetSatelliteTracking();
		public abstract IEnumerable<SatelliteType> ListSupportedSatelliteTypes();

		public bool IsSupported(SatelliteMaskParameterType type)
		{
			return ListSupportedSatelliteMaskParameterTypes().Contains(type);
		}

		public IAsyncResult BeginStartSatelliteStreaming(AsyncCallback callback)
		{
			return AsyncOperation.Begin(StartSatelliteStreaming, callback);
		}

		public void EndStartSatelliteStreaming(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		protected void OnSatellitesUpdate(ISatelliteContainer container)
		{
			SatellitesUpdate?.Invoke(this, new SatelliteUpdateEventArgs(container));
		}
	}

	public class Satellite : ISatellite
	{
		public double Azimuth { get; set; }
		public double Elevation { get; set; }
		public int Number { get; set; }
		public bool Enabled { get; set; }
		public bool Used { get; set; }
		public SatelliteType SatelliteType { get; set; }
		public char SatelliteTypeChar { get; set; }
		public double SNR1 { get; set; }
		public double SNR2 { get; set; }
		public double SNR2C { get; set; }
		public double SNR5 { get; set; }
	}
}
