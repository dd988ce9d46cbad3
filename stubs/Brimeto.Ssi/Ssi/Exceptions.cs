// Stand-in for the vendor GNSS SDK: its exceptions (Brimeto.Ssi).
namespace Brimeto.Ssi
{
	public class SsiException : System.Exception
	{
		public SsiException(string message) : base(message)
		{
		}

		public SsiException(string message, int errorCode) : base(message)
		{
			HResult = errorCode;
		}
	}

	public class LicenseException : SsiException
	{
		public LicenseException(string message) : base(message) { }
	}

	public class OperationCanceledException : SsiException
	{
		public OperationCanceledException(string message) : base(message) { }
	}

	public class NotConnectedException : SsiException
	{
		public NotConnectedException(string message) : base(message) { }
	}

	public class SensorOccupiedException : SsiException
	{
		public SensorOccupiedException(string message) : base(message) { }
	}

	public class OperationNotSupportedException : SsiException
	{
		public OperationNotSupportedException(string message) : base(message) { }
	}

	public class NotSupportedModeException : SsiException
	{
		public NotSupportedModeException(string message) : base(message) { }
	}

	public class USBConnectionException : SsiException
	{
		public USBConnectionException(string message) : base(message) { }
	}
}
