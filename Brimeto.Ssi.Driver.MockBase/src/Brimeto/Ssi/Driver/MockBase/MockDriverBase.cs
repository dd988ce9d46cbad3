using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Driver.MockBase
{
	/// <summary>
	/// Base class of a driver for simulated instruments.
	/// </summary>
	public abstract class MockDriverBase : IDriver
	{
		readonly List<ISensor> sensors = new List<ISensor>();
		IDriverInformation information;

		/// <summary>
		/// Initializes a new instance of the <see cref="MockDriverBase"/> class.
		/// </summary>
		/// <param name="license">The license used to open this driver.</param>
		protected MockDriverBase(IApplicationLicense license)
		{
			License = license;
		}

		/// <summary>
		/// Gets the license the driver was opened with.
		/// </summary>
		public IApplicationLicense License { get; }

		/// <summary>
		/// Gets the information of the driver, created on first use.
		/// </summary>
		public IDriverInformation Information
		{
			get
			{
				return information ?? (information = CreateDriverInformation());
			}
		}

		/// <summary>
		/// Creates a sensor the driver keeps until it is removed.
		/// </summary>
		public ISensor CreateSensor()
		{
			var sensor = CreateSensorInternal();
			lock (sensors)
			{
				sensors.Add(sensor);
			}
			return sensor;
		}

		/// <summary>
		/// Removes a sensor and ends its simulator.
		/// </summary>
		public void RemoveSensor(ISensor sensor)
		{
			lock (sensors)
			{
				if (!sensors.Remove(sensor))
				{
					return;
				}
			}
			((MockSensorBase)sensor).Simulator.Dispose();
		}

		/// <summary>
		/// Removes every sensor still held.
		/// </summary>
		public void Dispose()
		{
			ISensor[] remaining;
			lock (sensors)
			{
				remaining = sensors.ToArray();
			}
			foreach (var sensor in remaining)
			{
				RemoveSensor(sensor);
			}
		}

		/// <summary>
		/// Creates the information describing the driver.
		/// </summary>
		protected abstract IDriverInformation CreateDriverInformation();

		/// <summary>
		/// Creates a new sensor with its own simulator.
		/// </summary>
		protected abstract ISensor CreateSensorInternal();
	}
}
