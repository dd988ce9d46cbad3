// Stand-in for the vendor GNSS SDK: sensor properties (Brimeto.Ssi.Interfaces.SensorProperties).
using System;

namespace Brimeto.Ssi.Interfaces.SensorProperties
{
	/// <summary>
	/// Names a sensor property by the property interface that carries its value.
	/// </summary>
	public class SensorPropertyType
	{
		public static readonly SensorPropertyType Name = new SensorPropertyType(typeof(ISensorNameProperty));
		public static readonly SensorPropertyType SerialNumber = new SensorPropertyType(typeof(ISensorSerialNumberProperty));
		public static readonly SensorPropertyType Firmware = new SensorPropertyType(typeof(ISensorFirmwareProperty));
		public static readonly SensorPropertyType FirmwareExpireDate = new SensorPropertyType(typeof(ISensorFirmwareExpireDateProperty));
		public static readonly SensorPropertyType FirmwareWarrantyDate = new SensorPropertyType(typeof(ISensorFirmwareWarrantyDateProperty));

		public SensorPropertyType(Type propertyInterface)
		{
			PropertyInterface = propertyInterface;
		}

		internal Type PropertyInterface { get; }
	}

	public interface ISensorProperty
	{
	}

	public interface ISensorProperty<T> : ISensorProperty
	{
		T Value { get; }
	}

	public interface ISensorModelProperty : ISensorProperty<string>
	{
	}

	public interface ISensorSerialNumberProperty : ISensorProperty<string>
	{
	}

	public interface ISensorNameProperty : ISensorProperty<string>
	{
	}

	public interface ISensorFirmwareProperty : ISensorProperty<string>
	{
	}

	public interface ISensorFirmwareExpireDateProperty : ISensorProperty<DateTime>
	{
	}

	public interface ISensorFirmwareWarrantyDateProperty : ISensorProperty<DateTime>
	{
	}

	public class SensorModelProperty : ISensorModelProperty
	{
		public string Value { get; set; }
	}

	public class SensorSerialNumberProperty : ISensorSerialNumberProperty
	{
		public string Value { get; set; }
	}

	public class SensorNameProperty : ISensorNameProperty
	{
		public string Value { get; set; }
	}

	public class SensorFirmwareProperty : ISensorFirmwareProperty
	{
		public string Value { get; set; }
	}

	public interface ISsiSensorProperties : ISsiInterface
	{
		bool HasProperty(SensorPropertyType propertyType);
		T GetProperty<T>() where T : class, ISensorProperty;
	}
}
