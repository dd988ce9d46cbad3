// Stand-in for the vendor GNSS SDK: the RTK survey interface and its settings (Brimeto.Ssi.Interfaces.Gnss.Rtk).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Gnss.Rtk
{
	public interface IReferenceFrameConfiguration
	{
		ReferenceFrame ReferenceFrame { get; }
		ReferenceFrameEpoch ReferenceFrameEpoch { get; }
		double UserEpoch { get; }
	}

	public interface IDatumTransformationTimeDependent
	{
		IReferenceFrameConfiguration SourceFrame { get; }
		IReferenceFrameConfiguration TargetFrame { get; }
	}

	public interface IVerticalAdjustment : IDisposable
	{
		string GeoidGridFileFullPath { get; }
	}

	public class SurveySettings
	{
		public SurveySettings(ILinkParameter linkParameter, ICorrectionDataSource correctionDataSource, IEnumerable<IRtkFeature> rtkFeatures,
			IDatumTransformationTimeDependent datumTransformation, IVerticalAdjustment verticalAdjustment)
		{
			CorrectionDataSource = correctionDataSource;
		}

		public ICorrectionDataSource CorrectionDataSource { get; }
	}

	public class ReferenceStation
	{
		public ReferenceStation(Coordinates coordinates, string name, int id, double distance, object extra)
		{
			ID = id;
		}

		public int ID { get; }
	}

	public class ReferenceStationUpdateEventArgs : EventArgs
	{
		public ReferenceStationUpdateEventArgs(ReferenceStation station)
		{
			ReferenceStation = station;
		}

		public ReferenceStation ReferenceStation { get; }
	}

	public class CorrectionDataReceivedEventArgs : EventArgs
	{
		public CorrectionDataReceivedEventArgs(long receivedBytes)
		{
			ReceivedBytes = receivedBytes;
		}

		public long ReceivedBytes { get; }
	}

	public class InternetNotConnectedException : SsiException
	{
		public InternetNotConnectedException(string message) : base(message) { }
	}

	public class NTRIPSetupException : SsiException
	{
		public NTRIPSetupException(string message) : base(message) { }

		public bool IsAuthorizationFaulty { get; set; }
		public bool HasSetupFailed { get; set; }
		public bool IsMountpointWrong { get; set; }
	}

	public interface ISsiRtkSurvey : ISsiInterface
	{
		SurveyState SurveyState { get; }
		event EventHandler<ReferenceStationUpdateEventArgs> ReferenceStationUpdated;
		event EventHandler<CorrectionDataReceivedEventArgs> DataReceived;
		IDatumTransformationTimeDependent CreateDatumTransformation(bool useDefaults);
		IVerticalAdjustment CreateVerticalAdjustment(bool useDefaults);
		bool IsSupported(LinkParameterType linkParameterType);
		ILinkParameter CreateLinkParameter(LinkParameterType linkParameterType);
		ICorrectionDataSource CreateCorrectionDataSource(CorrectionDataSourceType correctionDataSourceType);
		void CancelStartSurvey();
		IAsyncResult BeginStartSurvey(SurveySettings settings, AsyncCallback callback);
		void EndStartSurvey(IAsyncResult asyncResult);
		IAsyncResult BeginEndSurvey(AsyncCallback callback);
		void EndEndSurvey(IAsyncResult asyncResult);
	}
}
