// Stand-in for the vendor GNSS SDK: the receiver's firmware update interface and its progress event.
using System;

namespace Brimeto.Ssi.Interfaces.FirmwareUpdate
{
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(int progress)
		{
			Progress = progress;
		}

		public int Progress { get; }
	}

	public interface ISsiFirmwareUpdateBeta : ISsiInterface
	{
		event EventHandler<ProgressEventArgs> Progress;
		IAsyncResult BeginFirmwareUpdate(string fileName, AsyncCallback callback);
		void EndFirmwareUpdate(IAsyncResult asyncResult);
		void CancelFirmwareUpdate();
	}
}
