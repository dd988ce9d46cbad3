// Stand-in for the vendor GNSS SDK: antennas and the antenna interface (Brimeto.Ssi.Interfaces.Gnss.Antenna).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Gnss.Antenna
{
	public enum AntennaType
	{
		Internal,
		External
	}

	public enum MeasurementMethod
	{
		VerticalToAntennaPhaseCenterL1,
		VerticalToBottomOfAntennaMount,
		SlantToBottomOfQuickRelease,
		VerticalToBottomOfQuickRelease
	}

	public class AntennaHeightConfiguration
	{
		public AntennaHeightConfiguration(double antennaHeight, MeasurementMethod measurementMethod)
		{
			AntennaHeight = antennaHeight;
		}

		public double AntennaHeight { get; }
	}

	public interface IAntenna
	{
		AntennaType Type { get; }
		AntennaHeightConfiguration HeightConfiguration { get; set; }
	}

	public abstract class AntennaBase : IAntenna
	{
		protected AntennaBase(AntennaType type, int id, string serialNumber, AntennaHeightConfiguration height)
		{
			Type = type;
			ID = id;
			SerialNumber = serialNumber;
			HeightConfiguration = height;
		}

		public AntennaType Type { get; }
		public int ID { get; }
		public string SerialNumber { get; }
		public AntennaHeightConfiguration HeightConfiguration { get; set; }
	}

	public class AntennaInternal : AntennaBase
	{
		public AntennaInternal(int id, string serialNumber, AntennaHeightConfiguration height, IEnumerable<MeasurementMethod> methods)
			: base(AntennaType.Internal, id, serialNumber, height)
		{
		}
	}

	public class AntennaExternal : AntennaBase
	{
		public AntennaExternal(int id, string serialNumber, AntennaHeightConfiguration height, IEnumerable<MeasurementMethod> methods)
			: base(AntennaType.External, id, serialNumber, height)
		{
		}
	}

	public interface ISsiAntenna : ISsiInterface
	{
		IAntenna GetAntenna(AntennaType type);
		void SetAntenna(IAntenna antenna);
		IAsyncResult BeginGetAntenna(AntennaType type, AsyncCallback callback);
		IAntenna EndGetAntenna(IAsyncResult asyncResult);
		IAsyncResult BeginSetAntenna(IAntenna antenna, AsyncCallback callback);
		void EndSetAntenna(IAsyncResult asyncResult);
	}
}
