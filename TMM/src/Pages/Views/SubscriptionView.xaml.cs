/*
 * Keeps a notes field's visibility in step with a bindable boolean that defaults to false; the
 * change callback updates the field later, and the constructor sets its first state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubscriptionView : ContentView
	{
		public static readonly BindableProperty ShowNotesProperty =
			BindableProperty.Create("ShowNotesProperty", typeof(bool), typeof(bool), false, BindingMode.OneWay, null, OnShowNotesChanged);

		static void OnShowNotesChanged(BindableObject bindable, object oldValue, object newValue)
		{
			SubscriptionView view = ((SubscriptionView)bindable);
			view.NotesField.IsVisible = (bool)newValue;
		}

		public bool ShowNotes
		{
			get { return (bool)GetValue(ShowNotesProperty); }
			set { SetValue(ShowNotesProperty, value); }
		}

		public SubscriptionView()
		{
			InitializeComponent();
			// No change callback runs for the default value, so the first state is set here, after
			// InitializeComponent creates NotesField.
			NotesField.IsVisible = ShowNotes;
		}
	}
}
