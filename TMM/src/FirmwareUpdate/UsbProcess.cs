using System.Threading;
using Android.Content;
using Android.Hardware.Usb;

namespace TMM.FirmwareUpdate
{
    /// <summary>
    /// Base of the firmware update steps: opens a USB session to a device once the person has
    /// granted permission, and waits for the device to leave the bus.
    /// </summary>
    abstract class UsbProcess : UsbOtgSession.ICallback
    {
        private readonly Context context;
        private readonly string logTag;
        private readonly ManualResetEvent permissionReceived = new ManualResetEvent(false);
        private readonly ManualResetEvent detached = new ManualResetEvent(false);
        private bool permissionGranted;

        protected UsbProcess(Context context, string logTag)
        {
            this.context = context;
            this.logTag = logTag;
        }

        /// <summary>
        /// Returns null when the device has no usable interface, permission is refused or the
        /// session can't be opened.
        /// </summary>
        protected UsbOtgSession CreateUsbOtgSession(UsbDevice device, bool skipEndpoint)
        {
            var session = new UsbOtgSession(context);
            if (!session.Initialize(device, skipEndpoint))
            {
                Log.E(logTag, "Couldn't initialize USB device");
                return null;
            }

            permissionReceived.Reset();
            detached.Reset();
            session.RegisterCallback(this);
            if (!session.RequestPermission())
            {
                session.UnregisterCallback();
                return null;
            }
            permissionReceived.WaitOne();

            if (!permissionGranted || !session.OpenSession())
            {
                Log.E(logTag, permissionGranted ? "Couldn't open USB session" : "USB permission denied");
                session.CloseAll();
                return null;
            }
            return session;
        }

        protected void WaitForDetach()
        {
            detached.WaitOne();
        }

        public void OnUsbPermissionReceived(bool isPermissionGranted)
        {
            permissionGranted = isPermissionGranted;
            permissionReceived.Set();
        }

        public void OnUsbDetachedCallbackReceived()
        {
            detached.Set();
        }
    }
}
