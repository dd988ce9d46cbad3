/*
 * Launcher activity, shown with the splash theme, that starts MainActivity at once. NoHistory
 * keeps it off the back stack, so Back from MainActivity does not return here.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;

namespace TMM.Droid
{
    [Activity(
        Label = "Brimeto Mobile Manager",
        Icon = "@drawable/icon_launcher",
        RoundIcon = "@drawable/icon_launcher_round",
        Theme = "@style/MainTheme.Splash",
        MainLauncher = true, NoHistory = true)]

    public class SplashActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            
            this.StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }
    }
}
