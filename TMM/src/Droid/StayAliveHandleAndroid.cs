using Android.Content;
using Android.OS;
using TMM.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(StayAliveHandleAndroid))]

namespace TMM.Droid
{
    /// <summary>
    /// Android implementation of IStayAliveHandle: a wake lock keeps the device awake, with the
    /// screen on and dimmed, from Start until Stop.
    /// </summary>
    public class StayAliveHandleAndroid : IStayAliveHandle
    {
        private PowerManager.WakeLock wakeLock;

        public void Start()
        {
            if (wakeLock == null)
            {
                var pm = (PowerManager)OSSpecific_Android.Context.GetSystemService(Context.PowerService);
                wakeLock = pm.NewWakeLock(WakeLockFlags.ScreenDim, "DeviceManagerStayAlive");
            }

            if (!wakeLock.IsHeld)
            {
                wakeLock.Acquire();
            }
        }

        public void Stop()
        {
            if (wakeLock != null && wakeLock.IsHeld)
            {
                wakeLock.Release();
            }
        }
    }
}
