/*
 * Downloads a firmware image to a device in DFU mode using class control requests only. Connect
 * opens a session that claims the interface without looking for bulk endpoints. DownloadFirmware
 * sends the image in numbered blocks and polls GET_STATUS after each one until the device is back
 * in download-idle. It then sends an empty block, waits for idle and detach, and closes the
 * session. Connect must succeed before DownloadFirmware, since every transfer goes through the
 * session field.
 */
using Android.Content;
using Android.Hardware.Usb;
using System;

namespace TMM.FirmwareUpdate
{
    class LpcScryptBoot : UsbProcess
    {
        private static String LOG_TAG = typeof(LpcScryptBoot).Name;

        private static readonly UsbAddressing DFU_DOWNLOAD_REQUEST_TYPE = UsbAddressing.TypeClass | UsbAddressing.RecipientInterface | UsbAddressing.DirOut;
        private static readonly int DFU_DOWNLOAD_REQUEST = 1;

        private static readonly UsbAddressing DFU_GETSTATUS_REQUEST_TYPE = UsbAddressing.TypeClass | UsbAddressing.RecipientInterface | UsbAddressing.DirIn;
        private static readonly int DFU_GETSTATUS_REQUEST = 3;

        /// <summary>
        /// These are the DFU state codes found in byte 4 of the GET_STATUS reply. dfuERROR ends any
        /// wait immediately.
        /// </summary>
        private static readonly int DFU_STATE_dfuIDLE = 2;
        private static readonly int DFU_STATE_dfuDNLOAD_IDLE = 5;
        private static readonly int DFU_STATE_dfuERROR = 10;
        private UsbOtgSession session;

        public LpcScryptBoot(Context context) : base(context, LOG_TAG) { }

        public void Connect(UsbDevice lpcScryptDevice)
        {
            session = CreateUsbOtgSession(lpcScryptDevice, true);
            if (session == null)
            {
                throw new LpcScryptException(LOG_TAG + "Couldn't create USB session");
            }

        }

        public void DownloadFirmware(byte[] firmware)
        {

            Log.D(LOG_TAG, "Will download " + firmware.Length.ToString() + " bytes");
            // The block number is sent as wValue of each download request, counting from zero.
            int transaction = 0;
            int dataSentIndex = 0;

            while (dataSentIndex < firmware.Length)
            {
                int toSend = firmware.Length - dataSentIndex;
                // Blocks hold at most 2048 bytes. A 5000-byte image goes as blocks 0, 1 and 2
                // carrying 2048, 2048 and 904 bytes, and the empty closing block is number 3.
                toSend = ((toSend < 2048) ? toSend : 2048);
                if (!DfuDownload(transaction, firmware, dataSentIndex, toSend))
                {
                    session.CloseAll();
                    throw new LpcScryptException(LOG_TAG + "dfuDownload failed at transaction " +
                            transaction.ToString());
                }

                if (!WaitForState(DFU_STATE_dfuDNLOAD_IDLE))
                {
                    session.CloseAll();
                    throw new LpcScryptException(LOG_TAG + "waiting for download to complete failed");
                }

                Log.D(LOG_TAG, "Transaction " + transaction.ToString() + " complete");
                dataSentIndex += toSend;
                transaction++;
            }
            // End of transmission.

            if (!DfuDownload(transaction, null, 0, 0))
            {
                session.CloseAll();
                throw new LpcScryptException(LOG_TAG + "Last dfuDownload failed. transaction " + transaction.ToString());
            }

            Log.D(LOG_TAG, "Transaction " + transaction.ToString() + " complete");
            Log.D(LOG_TAG, "LpcScryptBoot download complete");

            // A failure here is only logged; the detach wait and the session close still run.
            if (!WaitForState(DFU_STATE_dfuIDLE))
            {
                Log.W(LOG_TAG, "waiting for idle failed. Will continue anyway");
            }
            WaitForDetach();

            session.CloseAll();
        }

        /// <summary>
        /// Polls the device status until its state equals expectedState, with no limit on the
        /// number of polls. It sleeps 100 ms after every poll, including the one that matches. It
        /// returns false if a status read fails, if the state is dfuERROR, or if the status byte of
        /// the final reply is nonzero.
        /// </summary>
        private bool WaitForState(int expectedState)
        {
            DfuStatus status;
            do
            {
                status = GetDfuStatus();
                if ((status == null) || (status.state == DFU_STATE_dfuERROR))
                {
                    Log.E(LOG_TAG, "GetDfuStatus failed");
                    return false;
                }
                SleepMilliseconds(100);

            } while (status.state != expectedState);

            if (status.status != 0)
            {
                Log.E(LOG_TAG, "DFU status is " + status.status.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Holds the two GET_STATUS fields this class reads: the status byte and the state byte.
        /// </summary>
        private class DfuStatus
        {
            public byte status;
            public byte state;
        }

        /**
        * Writes the firmware to the device.
        * Returns true on success and false on failure. */
        private bool DfuDownload(int transaction, byte[] buffer, int offset, int length)
        {
            // Uses the offset overload, so each block is taken straight out of the firmware array.
            // Success means exactly length bytes were accepted.
            int recvd = session.UsbControlTransfer(DFU_DOWNLOAD_REQUEST_TYPE, DFU_DOWNLOAD_REQUEST,
                  transaction, 0, buffer, offset, length, /* timeout (ms) */ 5000);
            if (recvd != length)
            {
                Log.E(LOG_TAG, "Control transfer sent " + recvd.ToString() + " bytes instead of " +
                        length.ToString());
                return false;
            }
            return true;
        }

        private DfuStatus GetDfuStatus()
        {
            // The GET_STATUS reply is six bytes, with status at index 0 and state at index 4. Only
            // a negative count is treated as failure.
            byte[] buffer = new byte[6];
            int read = session.UsbControlTransfer(DFU_GETSTATUS_REQUEST_TYPE, DFU_GETSTATUS_REQUEST,
                  0, 0, buffer, buffer.Length, /* timeout (msec) */ 5000);
            if (read < 0)
            {
                Log.E(LOG_TAG, "Control transfer for get Status failed");
                return null;

            }
            var dfuStatus = new LpcScryptBoot.DfuStatus()
            {
                status = buffer[0],
                state = buffer[4],
            };
            return dfuStatus;
        }

        private void SleepMilliseconds(int milliSeconds)
        {
            System.Threading.Thread.Sleep(milliSeconds);
        }

    }
}
