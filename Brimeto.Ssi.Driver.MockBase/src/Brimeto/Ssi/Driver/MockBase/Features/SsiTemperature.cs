using System;
using Brimeto.Ssi.DriverCommon.Interfaces;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
	/// <summary>
	/// Temperature feature implementation.
	/// </summary>
	public class SsiTemperature : SsiTemperatureBase
	{
		private readonly MockSensorBase _sensor;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SsiTemperature(MockSensorBase sensor)
		{
			this._sensor = sensor;
		}

		/// <summary>
		/// Get the current temperature.
		/// </summary>
		/// <returns>The temperature.</returns>
		public override double GetTemperature()
		{
			this._sensor.ThrowSensorErrors(true);
			// NextDouble is in [0,1), so the result is in [19,21); for example 0.75 gives
			// (0.25)*2+20 = 20.5.
			return (new Random().NextDouble() - 0.5)*2 + 20;
		}
	}
}
