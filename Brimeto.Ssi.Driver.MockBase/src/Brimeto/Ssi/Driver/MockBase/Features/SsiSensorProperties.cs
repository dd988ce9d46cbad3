using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces.SensorProperties;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
	/// <summary>
	/// Sensor property feature implementation for MockSensorBase.
	/// </summary>
	public class SsiSensorProperties : SsiSensorPropertiesBase
	{
		private readonly MockSensorBase _sensor;

		/// <summary>
		/// Constructector
		/// </summary>
		public SsiSensorProperties(MockSensorBase sensor)
		{
			this._sensor = sensor;
		}

		/// <summary>
		/// List all extended sensor properties.
		/// </summary>
		protected override IEnumerable<ISensorProperty> Properties
		{
			get
			{
				// Runs only when enumeration begins, because the getter is an iterator; a sensor
				// error surfaces at the first MoveNext, not on property access.
				this._sensor.ThrowSensorErrors(true);

				// Fixed identity values, so every mock sensor reports the same model, serial,
				// firmware and name.
				yield return new SensorModelProperty { Value = "001" };
				yield return new SensorSerialNumberProperty { Value = "0815" };
				yield return new SensorFirmwareProperty { Value = "4711" };
				yield return new SensorNameProperty { Value = "Mock" };
			}
		}
	}
}
