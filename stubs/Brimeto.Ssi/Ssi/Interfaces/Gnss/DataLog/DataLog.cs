// Stand-in for the vendor GNSS SDK: the receiver's survey data logging interface, its log parameters and settings.
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;

namespace Brimeto.Ssi.Interfaces.Gnss.DataLog
{
	public enum LogParameterType
	{
		LogAntennaHeight,
		LogFile,
		LogDiagnostic,
		LogInterval
	}

	public enum SurveyLogSessionType
	{
		Custom
	}

	public interface ILogParameter
	{
	}

	public interface ILogAntennaHeightParameter : ILogParameter
	{
		AntennaHeightConfiguration HeightConfiguration { get; set; }
	}

	public interface ILogFileParameter : ILogParameter
	{
		string FilePath { get; set; }
		string FileName { get; set; }
	}

	public interface ILogDiagnosticParameter : ILogParameter
	{
		bool Diagnostics { get; set; }
		bool Corrections { get; set; }
		int PositionInterval { get; set; }
	}

	public interface ILogIntervalParameter : ILogParameter
	{
		double Interval { get; set; }
	}

	public class LogSettings
	{
		private readonly SurveyLogSessionType sessionType;
		private readonly List<ILogParameter> parameters = new List<ILogParameter>();

		public LogSettings(SurveyLogSessionType sessionType)
		{
			this.sessionType = sessionType;
		}

		public void Add(ILogParameter parameter)
		{
			parameters.Add(parameter);
		}
	}

	public interface ISsiDataLogSurvey : ISsiInterface
	{
		T CreateLogParameter<T>(LogParameterType type) where T : class, ILogParameter;
		void StartSurvey(LogSettings settings);
		void EndSurvey();
	}
}
