/*
 * Builds a scrollable side menu whose entries are MenuItem view models bound to MenuEntryView
 * rows, each holding an Execute delegate that creates its target page. Selection runs through
 * MenuItem.IsSelected: a tap or one of the Show/Select methods sets it true, and the page's
 * handler clears the other items and raises ItemSelected. Two entries change at runtime. The
 * account entry follows app model flags and the Bluetooth state, and the calibration entry is
 * visible only when the GNSS helper reports calibration support. These updates run from the
 * constructor, from GNSS helper property changes and from IsPresentedChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TMM.Annotations;
using Xamarin.Forms;

namespace TMM
{
	public class MenuPage : ContentPage
	{
		/// <summary>
		/// Menu order comes from the CreateMenuEntry calls in the constructor, not from these
		/// values.
		/// </summary>
		public enum ItemId
		{
			Connect = 0,
			Status,
			SkyPlot,
			Calibration,
			Configuration,
			Corrections,
			PositionSource,
			Account,
			NMEA,
			HardwareLicenses,
			Licenses,
			System,
			HelpFeedback,
			Summary,
			Settings,
			About
		}

		public class SelectedItemEventArgs
		{
			public object SelectedItem { get; set; }
		}

		/// <summary>
		/// Raised whenever an item's IsSelected becomes true, including when the item was already
		/// the current selection.
		/// </summary>
		public event EventHandler<SelectedItemEventArgs> ItemSelected;
		public MenuItem SelectedItem { get; private set; }

		public MenuPage(ApplicationInstance instance)
		{
			this.instance = instance;
			Title = "menu";
			IconImageSource = "menu_icon";

			StackLayout layout = new StackLayout {Spacing = 0};

			MenuCaptionView view = new MenuCaptionView {
				BindingContext = new MenuCaptionVM(instance)
			};

			layout.Children.Add(view);

			// The order of these calls is the order of the rows on screen; the caption view added
			// above stays first.
			CreateMenuEntry(layout, ItemId.Connect, "home".Translate(), "home_black",
				() => new ConnectAndSharePage());
			CreateMenuEntry(layout, ItemId.PositionSource, "PositionSource".Translate(), "positionsource",
				() => new PositionSourcePage());
			CreateMenuEntry(layout, ItemId.Status, "status".Translate(), "status_black",
				() => new StatusPage());
			CreateMenuEntry(layout, ItemId.SkyPlot, "skyplot".Translate(), "skyplot",
				() => new Pages.Views.Skyplot());
			// The returned item is kept so UpdateCalibrationEntry can toggle its visibility later.
			calibrationMenuEntry = CreateMenuEntry(layout, ItemId.Calibration, "calibration".Translate(), "calibration",
				() => new Pages.CalibrationPage());
			CreateMenuEntry(layout, ItemId.Corrections, "GNSSConfiguration".Translate(), "corrections",
				() => new GnssSettingsPage(instance));
			CreateMenuEntry(layout, ItemId.NMEA, "NMEAsettings".Translate(), "corrections",
				() => new NmeaSettingsPage());
			catalystMenuEntry = CreateMenuEntry(layout, ItemId.Account, "catalystAccount".Translate(), "catalyst_gray",
				() => new AccountAndSubscriptionsPage(instance));
			CreateMenuEntry(layout, ItemId.HardwareLicenses, "HardwareLicenses".Translate(), "licenses",
					() => new HardwareLicensesPage());
			CreateMenuEntry(layout, ItemId.Licenses, "licenses".Translate(), "subscriptions",
				() => new Pages.LicensesPage());
			CreateMenuEntry(layout, ItemId.Configuration, "ApplicationSettings".Translate(), "preferences",
				() => new AppSettingsPage(instance));

			// separator
			layout.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = (Color)Application.Current.Resources["col_gray_0"], Margin = new Thickness(0, 16, 0, 16) });

			CreateMenuEntry(layout, ItemId.HelpFeedback, "about".Translate(), "info_black",
				() => new Pages.HelpPage());

			var scrollView = new ScrollView {
				Content = layout,
			};

			Content = scrollView;

			// Must run after the entries exist, because both methods write to catalystMenuEntry
			// and calibrationMenuEntry, which are null until then.
			UpdateCatalystEntry();
			UpdateCalibrationEntry();

			instance.AppModel.GnssHelper.PropertyChanged += GnssHelperOnPropertyChanged;
		}

		void GnssHelperOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only these two property names trigger a refresh; any other change from the helper is
			// ignored.
			if (e.PropertyName == nameof(TPSDKHelper.IsCatalystReceiver)) {
				UpdateCatalystEntry();
			}
			else if (e.PropertyName == nameof(TPSDKHelper.IsConnected)) {
				UpdateCalibrationEntry();
			}
		}

		/// <summary>
		/// Bluetooth state and the settings flag are read only when UpdateCatalystEntry runs, so
		/// this call is what picks up changes to them.
		/// </summary>
		public void IsPresentedChanged()
		{
			UpdateCatalystEntry();
		}

		void UpdateCatalystEntry()
		{
			var catalystInRange = instance.AppModel.HardwareSupportsCatalystDA1;
			// The entry is visible if either the hardware flag or Bluetooth being enabled is true.
			catalystInRange |= DependencyService.Get<IOsSpecific>().IsBluetoothIsEnabled();
			var instrumentSupportsL1only = instance.AppModel.Settings.InstrumentUsesCatalystLicense;

			catalystMenuEntry.IsVisible = catalystInRange;
			// With InstrumentUsesCatalystLicense true the row uses the normal gray and opens the
			// account page; with it false the row is Silver and Execute returns null.
			catalystMenuEntry.TextColor = instrumentSupportsL1only
				? (Color)Application.Current.Resources["col_brimeto_gray"]
				: Color.Silver;
			// The cast gives both branches of the conditional the type Func<Page>.
			catalystMenuEntry.Execute = instrumentSupportsL1only ? (Func<Page>)(() => new AccountAndSubscriptionsPage(instance)) : () => null;
		}

		void UpdateCalibrationEntry()
		{
			var tiltSupported = instance.AppModel.GnssHelper.IsTiltCalibrationSupported();
			var biasSupported = instance.AppModel.GnssHelper.IsBiasCalibrationSupported();
			var poleBiasSupported = instance.AppModel.GnssHelper.IsPoleBiasCalibrationSupported();
			// The non-short-circuit | means all three support queries always run; a single true
			// result is enough to show the entry.
			calibrationMenuEntry.IsVisible = tiltSupported | biasSupported | poleBiasSupported;
		}

		MenuItem CreateMenuEntry(StackLayout container, ItemId id, string title, string iconSource, Func<Page> executeFunc)
		{
			var menuItem = new MenuItem {
				IsSelected = false,
				Id = id,
				Title = title,
				IconSource = iconSource,
				Execute = executeFunc,
				TextColor = (Color)Application.Current.Resources["col_brimeto_gray"]
			};
			// The handler is attached before the item is stored, so any later IsSelected change
			// reaches the selection logic.
			menuItem.PropertyChanged += MenuItemContentOnPropertyChanged;
			menuItems.Add(menuItem);
			var view = new MenuEntryView { BindingContext = menuItem };
			container.Children.Add(view);
			return menuItem;
		}

		private void MenuItemContentOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == nameof(MenuItem.IsSelected))
			{
				var item = sender as MenuItem;

				if (item != null && item.IsSelected)
				{
					// This is a reference comparison against the last reported item.
					bool isNewSelection = SelectedItem != item;
					bool requestedClose = false;

					// de-select all other items to be selected afterwards
					foreach (var otherItem in menuItems.Where(x => x.Id != item.Id))
					{
						requestedClose |= otherItem.IsSelected;
						otherItem.IsSelected = false;
					}


					// if another item was selected earlier, or this is a new selection, remember and report it
					if (requestedClose || isNewSelection)
					{
						SelectedItem = item;
						ItemSelected?.Invoke(this, new SelectedItemEventArgs { SelectedItem = item });
					}
					else
					{
						ItemSelected?.Invoke(this, new SelectedItemEventArgs { SelectedItem = item });
					}
				}
			}
		}

		public void SelectConnectPage()
		{
			// Single throws unless exactly one entry has this Id. The setter always notifies, so
			// this raises ItemSelected even when Connect is already selected.
			menuItems.Single(x => x.Id == ItemId.Connect).IsSelected = true;
		}

		public void ShowGNSSDetailsPage()
		{
			menuItems.Single(x => x.Id == ItemId.Status).IsSelected = true;
		}

		public void ShowPositionSourcePage()
		{
			menuItems.Single(x => x.Id == ItemId.PositionSource).IsSelected = true;
		}

		public void ShowAccountsPage()
		{
			var menuItem = menuItems.Single(x => x.Id == ItemId.Account);
			// The guard keeps an already selected account entry from raising ItemSelected again.
			if (!menuItem.IsSelected)
			{
				menuItem.IsSelected = true;
			}
		}

		#region VM
		public class MenuCaptionVM
		{
			public MenuCaptionVM(ApplicationInstance instance)
			{
				this.instance = instance;
			}

			/// <summary>
			/// Resolved from DependencyService on each read, not from the instance passed to the
			/// constructor.
			/// </summary>
			public ApplicationModel AppModel => DependencyService.Get<ApplicationModel>();
			public RelayCommand OnSignoutTappedCommand => new RelayCommand(ExecuteSignout); void ExecuteSignout(object obj)
			{
				// When offline the user gets a short alert and the instance flags stay unchanged.
				if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity) {
					DependencyService.Get<IMessage>().ShortAlert("canNotLogoutWhileOffline".Translate());
					return;
				}

				instance.CallerLogout = true;
				instance.CallerNoInstall = true;
				// The callback ignores all three results and restarts the instance.
				new LoginManager(instance, (ActivityResultCode a, IEnumerable<Tuple<string, object>> b, bool c) => instance.Start());
			}

			readonly ApplicationInstance instance;
		}

		#endregion


		public class MenuItem : INotifyPropertyChanged
		{
			bool isSelected = false;
			/// <summary>
			/// The setter notifies even when the value does not change, which the page's selection
			/// handler relies on for repeated taps.
			/// </summary>
			public bool IsSelected
			{
				get { return isSelected; }
				set
				{
					isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
				}
			}
			public ItemId Id { get; set; }
			public string Title { get; set; }
			Color textColor;
			public Color TextColor {
				get { return textColor; }
				set {
					textColor = value;
					OnPropertyChanged(nameof(TextColor));
				}
			}
			public string IconSource { get; set; }
			public Func<Page> Execute { get; set; }
			/// <summary>
			/// Each read returns a new command; running it only sets IsSelected, and the page's
			/// handler does the rest.
			/// </summary>
			public RelayCommand OnTappedCommand => new RelayCommand( o => this.IsSelected = true );
			public bool IsVisible {
				get { return isVisible; }
				set {
					isVisible = value;
					OnPropertyChanged(nameof(IsVisible));
				}
			}

			public Dictionary<string, object> MenuParameters;

			public event PropertyChangedEventHandler PropertyChanged;
			[NotifyPropertyChangedInvocator]
			protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			/// <summary>
			/// Entries start out visible until an update method hides them.
			/// </summary>
			bool isVisible = true;
		}

		readonly ApplicationInstance instance;
		List<MenuItem> menuItems = new List<MenuItem>();
		MenuItem catalystMenuEntry;
		MenuItem calibrationMenuEntry;
	}
}
