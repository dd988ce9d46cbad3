using System.Threading;
using Android.App;
using Xamarin.Forms;

namespace TMM
{
    /// <summary>
    /// The app's process. It registers the app-wide services once, before any activity starts,
    /// and, while a user is signed in, refreshes the on-demand claim on a timer.
    /// </summary>
    public class TMMApp : Android.App.Application
    {
        private Timer onDemandTimer;

        public override void OnCreate()
        {
            base.OnCreate();
            OSSpecific_Android.Context = ApplicationContext;
            DependencyService.Register<AppController>();
            DependencyService.Register<InstallHelper>();
            DependencyService.Register<ApplicationModel>();
            RegisterReceiver(new TMMInternalBroadcastReceiver(), TMMInternalBroadcastReceiver.CreateIntentFilter());
        }

        public void StartOnDemandTimer()
        {
            StopOnDemandTimer();
            var paygVM = DependencyService.Get<ApplicationModel>().PaygVM;
            onDemandTimer = new Timer(paygVM.UpdatePaygVM, null, PaygVM.INITIAL_PAYG_UPDATE_TIME, PaygVM.PAYG_UPDATE_TIME);
        }

        public void StopOnDemandTimer()
        {
            onDemandTimer?.Dispose();
            onDemandTimer = null;
        }
    }
}
