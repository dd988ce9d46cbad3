// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity holds the Forms application and passes the activity's lifecycle, its pages' appearing and Back on to it.
using System;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		static readonly ConditionalWeakTable<BindableObject, string> watched = new ConditionalWeakTable<BindableObject, string>();
		Application application;
		bool started;

		public static int ToolbarResource { get; set; }

		protected void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
			Watch(application, nameof(Application.MainPage));
			Show(application.MainPage, true);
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

		// The activity in front shows its own Forms application, also after one started over it finished at once.
		protected override void OnResume()
		{
			base.OnResume();
			if (application != null)
				Application.SetCurrentApplication(application);
		}

		protected override void OnStop()
		{
			application?.SendSleep();
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			Show(application?.MainPage, false);
			base.OnDestroy();
		}

		// Like the platform's page renderers: a page appears while it is on screen (the main page, the menu's detail page,
		// the top page of a navigation, the open tab) and disappears when it goes.
		static void Show(Page page, bool shown)
		{
			if (page == null)
				return;
			if (shown)
				page.SendAppearing();
			else
				page.SendDisappearing();
			var property = page is FlyoutPage ? nameof(FlyoutPage.Detail) : page is IPageContainer<Page> ? nameof(NavigationPage.CurrentPage) : null;
			if (property == null)
				return;
			Watch(page, property);
			Show(Child(page, property), shown);
		}

		static Page Child(BindableObject owner, string property) => (Page)owner.GetType().GetProperty(property).GetValue(owner);

		static void Watch(BindableObject owner, string property)
		{
			if (watched.TryGetValue(owner, out _))
				return;
			watched.Add(owner, property);
			owner.PropertyChanging += (sender, e) =>
			{
				if (e.PropertyName == property)
					Show(Child(owner, property), false);
			};
			owner.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == property)
					Show(Child(owner, property), true);
			};
		}

		public override void OnBackPressed()
		{
			if (application?.MainPage?.SendBackButtonPressed() == true)
				return;
			base.OnBackPressed();
		}
	}
}
