/*
 * Takes a device out of its running firmware by sending it a class control request with no data
 * stage, then waiting for it to leave the bus. Run opens a session through the inherited
 * CreateUsbOtgSession, which skips the endpoint lookup. It then issues the request through
 * DfuDetachControlTransfer and waits using the inherited WaitForDetach. Any failure raises
 * LpcScryptException.
 */
using Android.Content;
using Android.Hardware.Usb;
using System;

namespace TMM.FirmwareUpdate
{
    class DfuDetach : UsbProcess
    {
        private static String LOG_TAG = typeof(DfuDetach).Name;

        private static readonly UsbAddressing REQUEST_TYPE_CLASS = UsbAddressing.TypeClass;
        private static readonly UsbAddressing RECIPIENT_INTEFRACE = UsbAddressing.RecipientInterface;

        private readonly int FIRMWARE_DOWNLOAD_VALUE = 1000;
        private readonly int FIRMWARE_DOWNLOAD_INDEX = 1;

        private static UsbAddressing DFU_REQUEST_TYPE
        {
            get
            {
                // No direction flag is added, so the direction bit stays zero, which in a USB
                // request type means host to device.
                return (UsbAddressing)0 | REQUEST_TYPE_CLASS | RECIPIENT_INTEFRACE;
            }
        }

        public DfuDetach(Context context) : base(context, LOG_TAG)
        {


        }

        public void Run(UsbDevice dfuDetachDevice)
        {

            UsbOtgSession session = CreateUsbOtgSession(dfuDetachDevice, true);
            if (session == null)
            {
                throw new LpcScryptException(LOG_TAG + "Couldn't create USB session");
            }
            // On failure, CloseAll unregisters the receiver and closes the connection before the
            // exception is thrown.
            if (!DfuDetachControlTransfer(session))
            {
                session.CloseAll();
                throw new LpcScryptException(LOG_TAG + "Dfu Detach control transfer failed");
            }

            WaitForDetach();

        Log.D(LOG_TAG, "DFU Detach succeeded");

            session.UnregisterCallback();

        }


        private bool DfuDetachControlTransfer(UsbOtgSession session)
        {
           // This is request 0 with a null buffer and zero length, so a successful transfer
           // reports 0 bytes. Any other result, including a negative error code, counts as
           // failure.
           int result = session.UsbControlTransfer(DFU_REQUEST_TYPE, 0, FIRMWARE_DOWNLOAD_VALUE,
                 FIRMWARE_DOWNLOAD_INDEX, null, 0, /* length */ 100);

            if (result != 0)
            {
                Log.E(LOG_TAG, "Control transfer failed with error: " + result.ToString());
                return false;
            }
            else
            {
                return true;
            }
        }

       


    }
}
