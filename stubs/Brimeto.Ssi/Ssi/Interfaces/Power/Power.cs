// Stand-in for the vendor GNSS SDK: power sources and the power interface (Brimeto.Ssi.Interfaces.Power).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Power
{
	public enum BatteryState
	{
		Unknown,
		InUse,
		Low,
		Critical,
		Discharged
	}

	public enum BatteryChargingState
	{
		Stopped,
		Charging
	}

	public enum ExternalPowerState
	{
		Unknown,
		Ok,
		Error
	}

	public interface IPowerSource
	{
	}

	public interface IBattery : IPowerSource
	{
		int Level { get; }
		BatteryState State { get; }
		BatteryChargingState ChargingState { get; }
	}

	/// <summary>
	/// A battery inside the sensor; its state follows from the level unless a subclass says otherwise.
	/// </summary>
	public class InternalBattery : IBattery
	{
		readonly BatteryState initialState;

		public InternalBattery(string name, int level, BatteryChargingState chargingState, BatteryState state)
		{
			Level = level;
			ChargingState = chargingState;
			initialState = state;
		}

		public int Level { get; set; }
		public BatteryChargingState ChargingState { get; set; }
		public BatteryState State => GetStateInternal();

		protected virtual BatteryState GetStateInternal()
		{
			return initialState;
		}
	}

	public class ExternalPower : IPowerSource
	{
		public ExternalPower(string name, ExternalPowerState state)
		{
		}
	}

	public class PowerSourceEventArgs : EventArgs
	{
		public PowerSourceEventArgs(IPowerSource powerSource)
		{
			PowerSource = powerSource;
		}

		public IPowerSource PowerSource { get; }
	}

	public interface ISsiPower : ISsiInterface
	{
		IPowerSource CurrentPowerSource { get; }
		IEnumerable<TPowerSource> GetPowerSources<TPowerSource>() where TPowerSource : class, IPowerSource;
	}
}
