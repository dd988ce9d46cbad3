// Stand-in for the vendor GNSS SDK: driver base of the RTK survey interface (Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk).
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk
{
	public abstract class SsiRtkBase : ISsiRtkSurvey
	{
		public SurveyState SurveyState { get; protected set; }

		public event EventHandler<ReferenceStationUpdateEventArgs> ReferenceStationUpdated;

		public event EventHandler<CorrectionDataReceivedEventArgs> DataReceived;

		public abstract SurveySettings SurveySettings { get; }
		public abstract IEnumerable<LinkParameterType> ListSupportedLinkParameterTypes();
		public abstract IEnumerable<CorrectionDataSourceType> ListSupportedCorrectionDataSourceTypes(LinkParameterType linkParameterType);
		public abstract IEnumerable<RtkFeatureType> ListSupportedRtkFeatureTypes(CorrectionDataSourceType correctionDataSourceType);
		public abstract ILinkParameter CreateLinkParameter(LinkParameterType linkParameterType);
		public abstract IRtkFeature CreateRtkFeature(RtkFeatureType rtkFeatureType);
		public abstract void StartSurvey(SurveySettings settings);
		public abstract void CancelStartSurvey();
		public abstract void EndSurvey();
		public abstract void DisconnectCorrectionSource(LinkParameterType linkParameterType);
		public abstract ICorrectionDataSource CreateCorrectionDataSource(CorrectionDataSourceType correctionDataSourceType);
		public abstract bool IsDatumTransformationSupported();
		public abstract bool IsVerticalAdjustmentSupported();

		/// <summary>
		/// A driver that supports datum transformations overrides this.
		/// </summary>
		public virtual IDatumTransformationTimeDependent CreateDatumTransformation(bool useDefaults)
		{
			throw new OperationNotSupportedException("Datum transformation is not supported.");
		}

		/// <summary>
		/// A driver that supports vertical adjustment overrides this.
		/// </summary>
		public virtual IVerticalAdjustment CreateVerticalAdjustment(bool useDefaults)
		{
			throw new OperationNotSupportedException("Vertical adjustment is not supported.");
		}

		public bool IsSupported(LinkParameterType linkParameterType)
		{
			return ListSupportedLinkParameterTypes().Contains(linkParameterType);
		}

		public IAsyncResult BeginStartSurvey(SurveySettings settings, AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => StartSurvey(settings), callback);
		}

		public void EndStartSurvey(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		public IAsyncResult BeginEndSurvey(AsyncCallback callback)
		{
			return AsyncOperation.Begin(EndSurvey, callback);
		}

		public void EndEndSurvey(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		protected void OnReferenceStationUpdate(object sender, ReferenceStationUpdateEventArgs e)
		{
			ReferenceStationUpdated?.Invoke(sender, e);
		}
	}
}
