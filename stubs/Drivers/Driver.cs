// Stand-in for the vendor's receiver drivers the app loads by assembly name (Catalyst, R-series/EM100, SP80): each hands on to the simulated GNSS receiver.
using System;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.Driver.MockGnss;

namespace Brimeto.Ssi.Driver.StandIn
{
	[SensorDriver(typeof(DriverInformation))]
	public class Driver : MockDriverBase
	{
		Driver(IApplicationLicense license) : base(license)
		{
		}

		protected override IDriverInformation CreateDriverInformation()
		{
			return new DriverInformation();
		}

		protected override ISensor CreateSensorInternal()
		{
			return new MockSensor(this, new MockSimulator());
		}
	}

	class DriverInformation : IDriverInformation
	{
		public Guid UniqueId => typeof(Driver).GUID;
		public string DisplayName => typeof(Driver).Assembly.GetName().Name;
		public string Version => typeof(Driver).Assembly.GetName().Version.ToString();
		public string Copyright => "";
#if CATALYST
		public string LicenseName => "BrimetoCatalyst";
#elif RSERIES
		public string LicenseName => "BrimetoRSeries";
#else
		public string LicenseName => "SpectraPrecisionGNSS";
#endif
	}
}
