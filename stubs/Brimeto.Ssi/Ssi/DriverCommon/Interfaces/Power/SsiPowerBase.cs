// Stand-in for the vendor GNSS SDK: driver base of the power interface (Brimeto.Ssi.DriverCommon.Interfaces.Power).
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Power;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Power
{
	public abstract class SsiPowerBase : ISsiPower
	{
		public IPowerSource CurrentPowerSource { get; protected set; }

		public event EventHandler<PowerSourceEventArgs> CurrentPowerSourceChanged;

		public abstract IEnumerable<TPowerSource> GetPowerSources<TPowerSource>() where TPowerSource : class, IPowerSource;

		protected void OnCurrentPowerSourceChanged(object sender, PowerSourceEventArgs e)
		{
			CurrentPowerSourceChanged?.Invoke(sender, e);
		}
	}
}
