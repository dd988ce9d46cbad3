// Stand-in for the vendor GNSS SDK: RTK correction data sources and features (Brimeto.Ssi.Interfaces.Gnss.Rtk).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Ssi.Interfaces.Gnss.Rtk
{
	public interface ICorrectionDataSource
	{
		CorrectionDataSourceType Type { get; }
	}

	public class NtripConnectionStatusChangedEventArgs : EventArgs
	{
		public NtripConnectionStatusChangedEventArgs(GPRSNtripStartStatus status)
		{
			Status = status;
		}

		public GPRSNtripStartStatus Status { get; }
	}

	public interface ICorrectionDataSourceBrimetoHubSettings : ICorrectionDataSource
	{
		bool UseLocalSettings { get; set; }
		bool UseRTXFallBack { get; set; }
		bool UseSurveyMonitor { get; set; }
		event EventHandler<NtripConnectionStatusChangedEventArgs> ConnectionStatusChanged;
	}

	public abstract class CorrectionDataSourceBase : ICorrectionDataSource
	{
		protected CorrectionDataSourceBase(CorrectionDataSourceType type)
		{
			Type = type;
		}

		public CorrectionDataSourceType Type { get; }
	}

	public class CorrectionDataSourceNTRIPSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceNTRIPSettings(IEnumerable<CorrectionDataFormat> formats)
			: this(CorrectionDataSourceType.NTRIPType)
		{
		}

		protected CorrectionDataSourceNTRIPSettings(CorrectionDataSourceType type) : base(type)
		{
		}

		public string MountPoint { get; set; }

		/// <summary>
		/// Takes the mount point from the first row (name, status, latitude, longitude) of the
		/// source table the provider returns.
		/// </summary>
		public void RequestMountPoint(Func<string[][]> sourceTableProvider)
		{
			MountPoint = sourceTableProvider().FirstOrDefault()?[0];
		}
	}

	public class CorrectionDataSourceNTRIPWithVRSPositionSettings : CorrectionDataSourceNTRIPSettings
	{
		public CorrectionDataSourceNTRIPWithVRSPositionSettings(IEnumerable<CorrectionDataFormat> formats, Coordinates approximatePosition)
			: base(CorrectionDataSourceType.NTRIPWithVRSPositionType)
		{
		}
	}

	public class CorrectionDataSourceGSMInternalSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceGSMInternalSettings(IEnumerable<CorrectionDataFormat> formats) : base(CorrectionDataSourceType.GSMInternalType) { }
	}

	public class CorrectionDataSourceGSMExternalSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceGSMExternalSettings(IEnumerable<CorrectionDataFormat> formats) : base(CorrectionDataSourceType.GSMExternalType) { }
	}

	public class CorrectionDataSourceRadioRoverSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceRadioRoverSettings(IEnumerable<CorrectionDataFormat> formats) : base(CorrectionDataSourceType.RadioRoverType) { }
	}

	public class CorrectionDataSourceRadioBaseSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceRadioBaseSettings(IEnumerable<CorrectionDataFormat> formats) : base(CorrectionDataSourceType.RadioBaseType) { }

		public Coordinates Coordinates { get; set; }
	}

	public class CorrectionDataSourceRtxViaSatelliteSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceRtxViaSatelliteSettings() : base(CorrectionDataSourceType.RTXViaSatelliteType) { }
	}

	public class CorrectionDataSourceRtxViaIpSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourceRtxViaIpSettings() : base(CorrectionDataSourceType.RTXViaIpType) { }
	}

	public class CorrectionDataSourcePPPServiceSettings : CorrectionDataSourceBase
	{
		public CorrectionDataSourcePPPServiceSettings() : base(CorrectionDataSourceType.PPPServiceType) { }
	}

	public interface IRtkFeature
	{
	}

	public class RtkFeatureXFill : IRtkFeature
	{
	}

	public class RtkFeaturePPP : IRtkFeature
	{
	}

	public class RtkFeatureUserIdentification : IRtkFeature
	{
	}
}
