// Stand-in for the vendor GNSS SDK: driver bases of the simple sensor features (Brimeto.Ssi.DriverCommon.Interfaces).
namespace Brimeto.Ssi.DriverCommon.Interfaces
{
	public abstract class SsiPpmCorrectionParameterBase : ISsiInterface
	{
		public abstract double CarrierWaveLength { get; }
		public abstract double RefractiveIndex { get; }
	}

	public abstract class SsiPressureBase : ISsiInterface
	{
		public abstract double GetPressure();
	}

	public abstract class SsiTemperatureBase : ISsiInterface
	{
		public abstract double GetTemperature();
	}
}
