// Stand-in for the vendor GNSS SDK: driver base of the NMEA output interface (Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA).
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA
{
	public abstract class SsiNmeaOutputBetaBase : ISsiNmeaOutputBeta
	{
		public abstract IEnumerable<NmeaDevicePort> ListSupportedNmeaDevicePort();
		public abstract void ConfigureNmeaOutput(INmeaOutputSettings outputSettings);
		public abstract INmeaOutputSettings CreateNmeaOutputSettings(NmeaDevicePort nmeaDevicePort);

		public IAsyncResult BeginConfigureNmeaOutput(INmeaOutputSettings outputSettings, AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => ConfigureNmeaOutput(outputSettings), callback);
		}

		public void EndConfigureNmeaOutput(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}
	}
}
