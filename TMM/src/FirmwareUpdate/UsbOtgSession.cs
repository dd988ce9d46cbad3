/*
 * Wraps one Android USB device for the firmware update steps. It picks an interface and, when
 * asked, a bulk IN/OUT endpoint pair. It gets user permission through a broadcast, opens and
 * claims the connection, and forwards control and bulk transfers. A nested BroadcastReceiver turns
 * permission and detach broadcasts into calls on the registered ICallback. A permission reply
 * wakes the background wait in RequestPermissionAsync through an AutoResetEvent. Initialize must
 * come before RequestPermission or OpenSession, RegisterCallback before RequestPermission, and
 * CloseAll unregisters and closes at the end.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using System;
using System.Threading;

namespace TMM.FirmwareUpdate
{
    class UsbOtgSession
    {
        private static readonly String TAG = typeof(UsbOtgSession).Name;

        /// <summary>
        /// UnregisterCallback clears this; the receiver and the permission task both check it for
        /// null before calling it.
        /// </summary>
        protected ICallback callback;

        /// <summary>
        /// The same action string is used for the PendingIntent and the IntentFilter, so the
        /// permission reply reaches the receiver registered here.
        /// </summary>
        private static string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";
        private static string ACTION_USB_DETACHED = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        protected UsbManager usbManager;
        protected Context context;

        /// <summary>
        /// Starts unsignalled. UsbPermissionReceived sets it, and it resets itself after releasing
        /// one waiting thread.
        /// </summary>
        private readonly AutoResetEvent permissionWaithandle = new AutoResetEvent(false);

        private UsbDevice usbDevice;
        private UsbDeviceConnection usbDeviceCnxn;
        private UsbInterface usbInterface;


        /// <summary>
        /// Only SetUsbInterfaceAndEndPoints sets these, and only when endpoints are looked up.
        /// LpcScryptDownload uses them directly for its bulk transfers.
        /// </summary>
        public UsbEndpoint endpointIN;
        public UsbEndpoint endpointOUT;

        private UsbBroadcastReceiver broadcastReceiver;

        /// <summary>
        /// Written before the wait handle is set, so the thread released from WaitOne reads the
        /// value from the reply.
        /// </summary>
        private bool isPermissionGranted;

        public UsbOtgSession(Context context)
        {
            this.context = context;
            usbManager = (UsbManager)context.GetSystemService(Context.UsbService);
        }

        /// <summary>
        /// Unregisters first, then releases the interface and closes the connection.
        /// </summary>
        public void CloseAll()
        {
            Log.D(TAG, "closeAll");

            UnregisterCallback();
            CloseSession();
        }

        public void RegisterCallback(ICallback callback)
        {
            Log.D(TAG, "registerCallback");
            if (callback != null)
            {
                this.callback = callback;
            }
            else
            {
                // A null callback throws Java NullPointerException, and no receiver is registered.
                throw new Java.Lang.NullPointerException("callback is null");
            }
            RegisterBroadcastReceiver();
        }

        public void UnregisterCallback()
        {
            Log.D(TAG, "unregisterCallback");
            UnregisterBroadcastReceiver();
            if (callback != null)
            {
                callback = null;
            }
        }

        /**
         * Initializes USB OTG device.
         */
        public bool Initialize(UsbDevice usbDevice, bool skipEndpoint)
        {
            // Stores the device first, so permission and open can use it even when no interface is
            // found. With skipEndpoint true, the first interface is taken and no endpoints are
            // looked up.
            Log.D(TAG, "InitializeUsbOtgDevice");

            this.usbDevice = usbDevice;

            if (SetUsbInterfaceAndEndPoints(usbDevice, skipEndpoint) == false)
            {
                Log.E(TAG, "No endpoint");
                return false;
            }

            return true;
        }

        public void RegisterBroadcastReceiver()
        {
            Log.D(TAG, "registerReceiver");
            // Registering a second time does nothing. The receiver listens for both the permission
            // action and device detach.
            if (broadcastReceiver != null)
            {
                return;
            }
            broadcastReceiver = new UsbBroadcastReceiver(this);
            IntentFilter filter = new IntentFilter(ACTION_USB_PERMISSION);
            filter.AddAction(ACTION_USB_DETACHED);
            context.RegisterReceiver(broadcastReceiver, filter);
        }


        public bool RequestPermission()
        {
            Log.D(TAG, "requestPermission");
            // Returns true as soon as the task starts; false here only means no callback was
            // registered. The permission answer arrives later, on the thread-pool thread, through
            // OnUsbPermissionReceived.
            if (callback == null)
            {
                Log.E(TAG, "callback is null");
                return false;
            }

            System.Threading.Tasks.Task.Run(() =>
            {

                bool result = RequestPermissionAsync();
                // Checked again because UnregisterCallback may have cleared the callback while the
                // task was waiting.
                if (callback == null)
                {
                    Log.E(TAG, "callback is null");
                    return;
                }
                callback.OnUsbPermissionReceived(result);

            });

            return true;
        }

        private bool RequestPermissionAsync()
        {
            Log.D(TAG, "requestPermissionAsync");
            // Without a registered receiver the reply broadcast would not be seen and WaitOne
            // would not return, so this returns false early.
            if (broadcastReceiver == null)
            {
                Log.E(TAG, "usb receiver not regitstered");
                return false;
            }

            if (usbDevice == null)
            {
                Log.E(TAG, "usbdevice is null");
                return false;
            }

            try
            {
                // lock(this) uses the same monitor that CloseSession and ReopenSession take.
                lock (this)
                {
                    RequestUsbDevPermission();

                    Log.D(TAG, "Wait till we receive permission");
                }

                // Waits with no timeout until the receiver reports a permission broadcast.
                permissionWaithandle.WaitOne();
                Log.D(TAG, "Permission received " + isPermissionGranted.ToString());
                return isPermissionGranted;

            }
            catch (Java.Lang.InterruptedException e)
            {
                LOG.E("Request permission failed", e);
            }


            return false;
        }



        private void RequestUsbDevPermission()
        {
            Log.D(TAG, "requestPermission");
            // The system answers the request by broadcasting this action, with the device and the
            // granted flag as extras.
            PendingIntent _permissionIntent = PendingIntent.GetBroadcast(context, 0, new Intent(ACTION_USB_PERMISSION), 0);
            usbManager.RequestPermission(usbDevice, _permissionIntent);
        }

        private void UsbPermissionReceived(bool isPermissionGranted)
        {
            Log.D(TAG, "onUSBPermissionReceived");
            this.isPermissionGranted = isPermissionGranted;
            permissionWaithandle.Set();
        }


        public bool OpenSession()
        {
            Log.D(TAG, "openSession");
            // Requires Initialize to have set usbDevice.
            if (usbManager == null || usbDevice == null)
            {
                Log.E(TAG, "openSession failed");
                return false;
            }
            usbDeviceCnxn = usbManager.OpenDevice(usbDevice);
            if (usbDeviceCnxn == null)
            {
                Log.D(TAG, "Unable to open device");
                return false;
            }
            Log.D(TAG, "Opened device and got connection");

            // With no interface chosen, the open connection counts as success and nothing is
            // claimed.
            if (usbInterface == null)
            {
                return true;
            }
            // Passing true for force lets Android disconnect a kernel driver bound to the
            // interface.
            if (usbDeviceCnxn.ClaimInterface(usbInterface, true) == false)
            {
                Log.D(TAG, "Couldn't claim interface");
                return false;
            }
            return true;
        }

        public void CloseSession()
        {
            lock (this)
            {
                Log.D(TAG, "closeSession");
                if (usbDeviceCnxn == null)
                {
                    Log.E(TAG, "usbDeviceCnxn is null");
                    return;
                }
                if (usbInterface == null)
                {
                    Log.E(TAG, "usbInterface is null");
                    return;
                }
                // A failed release is only logged. The connection is still closed and cleared,
                // after which transfers return -1.
                if (usbDeviceCnxn.ReleaseInterface(usbInterface) == false)
                {
                    Log.E(TAG, "Failed to release interface");
                }
                usbDeviceCnxn.Close();
                usbDeviceCnxn = null;
            }
        }


        public int ReopenSession()
        {
            lock (this)
            {

                // Nothing is reopened. It returns the current connection's file descriptor, or -1
                // if there is no connection.
                Log.E(TAG, "reopenSession -- not supported");
                return GetFileDescriptor();
            }
        }

        public int GetFileDescriptor()
        {
            Log.D(TAG, "getFileDescriptor");
            if (usbDeviceCnxn != null)
            {
                return usbDeviceCnxn.FileDescriptor;
            }
            return -1;
        }

        public void UnregisterBroadcastReceiver()
        {
            Log.D(TAG, "unregisterReceiver");
            if (broadcastReceiver != null)
            {
                context.UnregisterReceiver(broadcastReceiver);
                broadcastReceiver = null;
            }
        }

        public int UsbControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length, int timeout)
        {
            // Short form of the control transfer, with offset 0.
            return UsbControlTransfer(requestType, request, value, index, buffer, 0, length, timeout);
        }

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            Log.D(TAG, "bulkTransfer");
            // Both bulk forms return -1 without a connection, the same value ReadTillNoMoreData
            // treats as a timeout.
            if (usbDeviceCnxn == null)
            {
                Log.E(TAG, "usbDeviceCnxn is null");
                return -1;
            }
            return usbDeviceCnxn.BulkTransfer(endpoint, buffer, offset, length, timeout);
        }

        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            if (usbDeviceCnxn == null)
            {
                Log.E(TAG, "usbDeviceCnxn is null");
                return -1;
            }
            return usbDeviceCnxn.BulkTransfer(endpoint, buffer, length, timeout);
        }

        public int UsbControlTransfer(UsbAddressing requestType, int request, int value, int index,
                              byte[] buffer, int offset, int length, int timeout)
        {
            Log.D(TAG, "usbControlTransfer");

            if (usbDeviceCnxn == null)
            {
                Log.E(TAG, "usbDeviceCnxn is null");
                return -1;
            }
            // Returns the byte count from ControlTransfer, which is negative on failure.
            return usbDeviceCnxn.ControlTransfer(requestType, request, value, index, buffer, offset, length, timeout);
        }

        /**
         * Sets the usbInterface & usbEndpointIN & usbEndpointOUT.
         */
        private bool SetUsbInterfaceAndEndPoints(UsbDevice usbDevice, bool skipEndpoint)
        {
            // With skipEndpoint true, picks the first non-null interface; otherwise, picks the
            // first interface that offers both an IN and an OUT endpoint. endpointIN and
            // endpointOUT are overwritten for each interface tried. The result is whether
            // usbInterface holds an interface.
            Log.D(TAG, "setUsbInterfaceAndEndPoint");

            if (usbDevice == null)
            {
                Log.E(TAG, "usbDevice is null");
                return false;
            }

            int nIfaces = usbDevice.InterfaceCount;
            Log.D(TAG, "nIfaces = " + nIfaces.ToString());
            for (int iface = 0; iface < nIfaces; iface++)
            {
                UsbInterface currentIface = usbDevice.GetInterface(iface);
                if (currentIface == null)
                {
                    continue;
                }
                if (skipEndpoint == true)
                {
                    // Save interface for download and detach.
                    usbInterface = currentIface;
                    break;
                }
                Log.D(TAG, "Interface " + iface.ToString());

                endpointIN = GetUsbEndpoint(currentIface, UsbAddressing.DirIn);
                endpointOUT = GetUsbEndpoint(currentIface, UsbAddressing.DirOut);

                // We need both an EP_IN and EP_OUT.
                if ((endpointIN != null) && (endpointOUT != null))
                {
                    usbInterface = currentIface;
                    Log.D(TAG, "Endpoint out " + endpointOUT.EndpointNumber.ToString() +
                                    ", Direction " + endpointOUT.Direction.ToString() + " maxPacketSize" +
                                     endpointOUT.MaxPacketSize.ToString());

                    Log.D(TAG, "Endpoint IN " + endpointIN.EndpointNumber.ToString() +
                                    ", Direction " + endpointIN.Direction.ToString() + " maxPacketSize" +
                                     endpointIN.MaxPacketSize.ToString());
                    return true;
                }
            }
            return (usbInterface != null);
        }

        private UsbEndpoint GetUsbEndpoint(UsbInterface currentIface, UsbAddressing direction)
        {

            // Returns the first endpoint whose direction matches, whatever its transfer type, or
            // null if none matches.
            int nEps = currentIface.EndpointCount;
            for (int ep = 0; ep < nEps; ep++)
            {
                UsbEndpoint currentEp = currentIface.GetEndpoint(ep);
                if (currentEp == null)
                {
                    continue;
                }
                if (currentEp.Direction == direction)
                {
                    return currentEp;
                }
            }
            Log.E(TAG, "Couldn't find endpoint ");
            return null;
        }

        /// <summary>
        /// Forwards broadcasts to the owning session, reaching its private members as a nested
        /// class.
        /// </summary>
        private class UsbBroadcastReceiver : BroadcastReceiver
        {
            private readonly UsbOtgSession parent;

            public UsbBroadcastReceiver(UsbOtgSession parent)
            {
                this.parent = parent;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                Log.D(TAG, "OnReceive");
                String action = intent.Action;
                if (action == null)
                {
                    return;
                }
                // Detach.
                if (ACTION_USB_DETACHED.Equals(action))
                {
                    // Every detach broadcast is forwarded without checking which device left.
                    Log.D(TAG, "USB disconnected");
                    if (parent.callback == null)
                    {
                        Log.E(TAG, "callback is null");
                        return;
                    }
                    parent.callback.OnUsbDetachedCallbackReceived();
                    return;
                }
                // Request permission.
                if (ACTION_USB_PERMISSION.Equals(action))
                {
                    // Replaces the session's device with the one named in the reply. Permission
                    // counts as granted only if the granted extra is true and the device is
                    // present.
                    parent.usbDevice = intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice;
                    bool isPermissionGranted = true;
                    if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false) == false)
                    {
                        isPermissionGranted = false;
                        Log.D(TAG, "Permission denied.\n");
                    }
                    if (parent.usbDevice == null)
                    {
                        Log.D(TAG, "device == null\n");
                        isPermissionGranted = false;
                    }
                    // Signals the wait in RequestPermissionAsync with the result.
                    parent.UsbPermissionReceived(isPermissionGranted);
                }
            }
        }

        /// <summary>
        /// OnUsbPermissionReceived runs on the thread-pool thread started by RequestPermission.
        /// OnUsbDetachedCallbackReceived runs inside the receiver's OnReceive.
        /// </summary>
        public interface ICallback
        {
            void OnUsbPermissionReceived(bool isPermissionGranted);

            void OnUsbDetachedCallbackReceived();
        }
    }
}
