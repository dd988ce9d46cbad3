// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity holds the Forms application and passes the activity's lifecycle and Back on to it.
using System;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		Application application;
		bool started;

		public static int ToolbarResource { get; set; }

		protected void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (started)
				application?.SendResume();
			else
				application?.SendStart();
			started = true;
		}

		protected override void OnStop()
		{
			application?.SendSleep();
			base.OnStop();
		}

		public override void OnBackPressed()
		{
			if (application?.MainPage?.SendBackButtonPressed() == true)
				return;
			base.OnBackPressed();
		}
	}
}
