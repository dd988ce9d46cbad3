// Stand-in for the vendor GNSS SDK: driver base of the antenna interface (Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna).
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna
{
	public abstract class SsiAntennaBase : ISsiAntenna
	{
		public abstract IAntenna GetAntenna(AntennaType type);
		public abstract IEnumerable<AntennaType> ListSupportedAntennaTypes();
		public abstract void SetAntenna(IAntenna antenna);

		public bool IsSupported(AntennaType type)
		{
			return ListSupportedAntennaTypes().Contains(type);
		}

		public IAsyncResult BeginGetAntenna(AntennaType type, AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => GetAntenna(type), callback);
		}

		public IAntenna EndGetAntenna(IAsyncResult asyncResult)
		{
			return AsyncOperation.End<IAntenna>(asyncResult);
		}

		public IAsyncResult BeginSetAntenna(IAntenna antenna, AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => SetAntenna(antenna), callback);
		}

		public void EndSetAntenna(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}
	}
}
