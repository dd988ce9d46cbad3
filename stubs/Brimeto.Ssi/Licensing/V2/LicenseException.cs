// Stand-in for the vendor GNSS SDK: the licensing service's error and its exception.
using System;

namespace Brimeto.Licensing.V2
{
	public interface ILicenseError
	{
		string TrackingId { get; }
		string Message { get; }
	}

	public class LicenseException : Exception
	{
		public LicenseException(string message) : base(message)
		{
			LicenseError = new Error(Guid.NewGuid().ToString(), message);
		}

		public ILicenseError LicenseError { get; }

		private class Error : ILicenseError
		{
			public Error(string trackingId, string message)
			{
				TrackingId = trackingId;
				Message = message;
			}

			public string TrackingId { get; }
			public string Message { get; }
		}
	}
}
