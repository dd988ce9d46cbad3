/*
 * Keeps two grids, one row per satellite and one per constellation with tracked satellites, in
 * step with the shared ApplicationModel taken from DependencyService. AppearingSetup subscribes to
 * the model and fills both grids. DissappearingCleanup unsubscribes and empties them, so the two
 * should be called in pairs. While shown, collection changes add or remove satellite rows one at a
 * time. Cases that the per-row path can't match fall back to a full rebuild on the main thread.
 * Both grids keep their header row and header labels, which the reset methods skip.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using TMM.Pages.ViewModels;
using System.ComponentModel;

namespace TMM.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SatelliteStatusView : ContentView
    {
        /// <summary>
        /// Parallel to the satellite rows under the header: the item at index i was added to grid
        /// row i + 1, and its five labels follow the header children in the same order.
        /// </summary>
        readonly List<SatelliteStatus> displayedStatuses = new List<SatelliteStatus>();
		readonly List<ApplicationModel.ConstellationSummary> displayedConstellations = new List<ApplicationModel.ConstellationSummary>();
        readonly ApplicationModel appModel;

        public SatelliteStatusView()
		{
			InitializeComponent();
			// Only the model is fetched here; no events are hooked until AppearingSetup runs.
			appModel = DependencyService.Get<ApplicationModel>();
		}

		/// <summary>
		/// Copies the changed model value into this view's own property and re-raises it so XAML
		/// bindings on this view refresh; other property names are ignored.
		/// </summary>
		void AppModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ApplicationModel.SatelliteCountTrackedText))
			{
				SatelliteCountTrackedText = appModel.SatelliteCountTrackedText;
				OnPropertyChanged(nameof(SatelliteCountTrackedText));
			}
			else if (e.PropertyName == nameof(ApplicationModel.SatelliteCountUsedText))
			{
				SatelliteCountUsedText = appModel.SatelliteCountUsedText;
                OnPropertyChanged(nameof(SatelliteCountUsedText));
            }
            else if (e.PropertyName == nameof(ApplicationModel.HasSatellites))
            {
				HasSatellites = appModel.HasSatellites;
				OnPropertyChanged(nameof(HasSatellites));
            }
		}

		public string SatelliteCountTrackedText 
		{
			get;
            private set;
        }

		public string SatelliteCountUsedText { 
			get;
			private set; 
		}

        public bool HasSatellites 
		{ 
			get; 
			private set; 
		}


        /// <summary>
        /// Unsubscribing a handler that was never attached does nothing, so this is harmless if
        /// AppearingSetup has not yet run.
        /// </summary>
        public void DissappearingCleanup()
		{
			appModel.Satellites.CollectionChanged -= Satellites_CollectionChanged;
			appModel.PropertyChanged -= AppModelOnPropertyChanged;
			ResetSatelliteStatuses();
			ResetConstellationSummaries();
		}

		public void AppearingSetup()
		{
			// PropertyChanged is hooked at once, while the grid work below is queued to the main
			// thread because it touches UI children.
			appModel.PropertyChanged += AppModelOnPropertyChanged;
			Device.BeginInvokeOnMainThread(() =>
			{
				// Resetting first means a repeated appear does not leave duplicate rows.
				ResetSatelliteStatuses();
				AddSatelliteStatuses(appModel.Satellites);
				// Subscribed only after the initial fill, so the items just added are not added a
				// second time by the handler.
				appModel.Satellites.CollectionChanged += Satellites_CollectionChanged;
				
				ResetConstellationSummaries();
				AddConstellationSummaries(appModel.ConstellationTable);

				SatelliteCountTrackedText = appModel.SatelliteCountTrackedText;
				SatelliteCountUsedText = appModel.SatelliteCountUsedText;
				HasSatellites = appModel.HasSatellites;

                OnPropertyChanged(nameof(SatelliteCountTrackedText));
				OnPropertyChanged(nameof(SatelliteCountUsedText));
				OnPropertyChanged(nameof(HasSatellites));
			});
		}
		
		/// <summary>
		/// Add and Remove edit rows in place; Reset only clears the grid; Replace, Move and
		/// anything else rebuild from the model.
		/// </summary>
		void Satellites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Adjust the display to accommodate additions or removals
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddSatelliteStatuses(e.NewItems.Cast<SatelliteStatus>());
					break;

				case NotifyCollectionChangedAction.Remove:
					RemoveSatelliteStatuses(e.OldItems.Cast<SatelliteStatus>());
					break;

				case NotifyCollectionChangedAction.Reset:
					// Reset the grid rows
					ResetSatelliteStatuses();
					break;

				default:
					// Replace and Move rebuild the rows.
					CleanupAndRepopulateSatelliteStatuses();
					break;
			}

			// Adjust the display of constellations in view to accommodate change
			if (displayedConstellations.Count != appModel.ConstellationTable.Count)
			{
				ResetConstellationSummaries();
				AddConstellationSummaries(appModel.ConstellationTable);
			}
			
			// More than one row definition means at least one satellite row under the header, so
			// both grids hide when the list is empty.
			ConstellationsGrid.IsVisible = SatellitesGrid.RowDefinitions.Count > 1;
			SatellitesGrid.IsVisible = SatellitesGrid.RowDefinitions.Count > 1;
		}

		void ResetSatelliteStatuses()
		{
			// Keeps the five header labels and row 0. ToArray takes a snapshot so the loop can
			// remove from the collection it reads. With 3 satellites, 15 labels and 3 rows go.
			foreach (var view in SatellitesGrid.Children.Skip(5).ToArray())
			{
				view.ClearValue(Label.TextProperty);
				SatellitesGrid.Children.Remove(view);
			}

			foreach (var view in SatellitesGrid.RowDefinitions.Skip(1).ToArray())
			{
				SatellitesGrid.RowDefinitions.Remove(view);
			}

			displayedStatuses.Clear();
		}

		void RemoveSatelliteStatuses(IEnumerable<SatelliteStatus> items)
		{
			foreach (var item in items)
			{
				// -1 means the item has no displayed row, for example when the model changed while
				// this view was not listening.
				var rowIndex = displayedStatuses.IndexOf(item);
				if (rowIndex == -1)
				{
					// You cannot remove more than count
					if (displayedStatuses.Count == 0)
						return;
					
					// Probably we have skipped some events so just do a greater rebuild
					CleanupAndRepopulateSatelliteStatuses();
					return;
				}

				// Rows are only ever removed from the end: the last five children are assumed to
				// belong to the last row, so removing any other item rebuilds the rows rather than
				// removing the wrong labels.
				if (rowIndex != displayedStatuses.Count - 1)
				{
					CleanupAndRepopulateSatelliteStatuses();
					return;
				}

				// Remove all of the views
				for (int columnIndex = 0; columnIndex < 5; columnIndex++)
				{
					// Satellite labels are appended row by row, so the last five children are the
					// five columns of the last row added.
					SatellitesGrid.Children[SatellitesGrid.Children.Count - 1].ClearValue(Label.TextProperty);
					SatellitesGrid.Children.RemoveAt(SatellitesGrid.Children.Count - 1);
				}

				SatellitesGrid.RowDefinitions.RemoveAt(rowIndex);
				displayedStatuses.RemoveAt(rowIndex);
			}
		}

		void CleanupAndRepopulateSatelliteStatuses()
		{
			// Queued to the main thread, so the rebuild runs after the current event handler
			// returns, not inside it.
			Device.BeginInvokeOnMainThread(() =>
			{
				// We don't need callbacks during this time.
				appModel.Satellites.CollectionChanged -= Satellites_CollectionChanged;
				
				// Remove any leftover views and rows.
				ResetSatelliteStatuses();
				
				// Add back one row per satellite.
				AddSatelliteStatuses(appModel.Satellites);
				appModel.Satellites.CollectionChanged += Satellites_CollectionChanged;

				// Change the display of constellations in view to accommodate this back-end change
				ResetConstellationSummaries();
				AddConstellationSummaries(appModel.ConstellationTable);

			});
		}

		void AddSatelliteStatuses(IEnumerable<SatelliteStatus> items)
		{
			// The colour is looked up once per batch rather than once per label.
			var labelTextColour = (Color)Application.Current.Resources["col_brimeto_gray"];
            // Each satellite row gets a star weight of rowHeight + 1, that is 4, so rows share the
            // grid height in equal parts.
            const int rowHeight = 3;
            foreach (var item in items)
			{
				// Create a new row, which is added under the header row
				var rowIndex = SatellitesGrid.RowDefinitions.Count;
				SatellitesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowHeight + 1, GridUnitType.Star) });
				displayedStatuses.Add(item); // Record all of the items which have a row instantiated
				// Fill up all of the columns as defined by the headers
				var uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.Start };
				// Bound with Source set to the item itself, so each label follows that item's
				// later changes without the row being rebuilt.
				uiElement.SetBinding(Label.TextProperty, new Binding("PRN") { Source = item });
				// Columns 0 to 4 are PRN, SNR, Elevation, Azimuth and Flags, which is five labels
				// per row, the count that the reset and removal code assume.
				SatellitesGrid.Children.Add(uiElement, 0, rowIndex);
				
				uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, FontFamily = "monospace" };
				uiElement.SetBinding(Label.TextProperty, new Binding("SNR") { Source = item });
				SatellitesGrid.Children.Add(uiElement, 1, rowIndex);
				
				uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.End };
				uiElement.SetBinding(Label.TextProperty, new Binding("Elevation") { Source = item });
				SatellitesGrid.Children.Add(uiElement, 2, rowIndex);
				
				uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.End };
				uiElement.SetBinding(Label.TextProperty, new Binding("Azimuth") { Source = item });
				SatellitesGrid.Children.Add(uiElement, 3, rowIndex);
				
				uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.End };
				uiElement.SetBinding(Label.TextProperty, new Binding("Flags") { Source = item });
				SatellitesGrid.Children.Add(uiElement, 4, rowIndex);
			}
		}

		void AddConstellationSummaries(List<ApplicationModel.ConstellationSummary> items)
		{
			var labelTextColour = (Color)Application.Current.Resources["col_brimeto_gray"];
			foreach (var item in items)
			{
				// The Tracked filter is checked only while building rows, so a summary whose count
				// later falls to zero keeps its row until the next rebuild.
				if (item.Tracked>0)
                {
                    // Create a new row, which is added under the header row
                    int rowIndex = ConstellationsGrid.RowDefinitions.Count;
					// Create a new row definition
					ConstellationsGrid.RowDefinitions.Add(new RowDefinition {});
                    displayedConstellations.Add(item); // Record all of the items which have a row instantiated
                    // Fill up all of the columns as defined by the headers
					var uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.Start };
                    // The constellation name is set once as plain text, while Used and Tracked
                    // below are bound and keep updating.
                    uiElement.Text = item.Type.ToString();
                    ConstellationsGrid.Children.Add(uiElement, 0, rowIndex);
                    uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.End };
                    uiElement.SetBinding(Label.TextProperty, new Binding("Used") { Source = item });
                    ConstellationsGrid.Children.Add(uiElement, 1, rowIndex);
                    uiElement = new DisplayField { TextColor = labelTextColour, HorizontalOptions = LayoutOptions.End };
                    uiElement.SetBinding(Label.TextProperty, new Binding("Tracked") { Source = item });
                    ConstellationsGrid.Children.Add(uiElement, 2, rowIndex);
                }
			}
		}

		void ResetConstellationSummaries()
		{
			// Keeps the three header labels and row 0, matching the three columns added per
			// summary.
			foreach (var view in ConstellationsGrid.Children.Skip(3).ToArray())
			{
				view.ClearValue(Label.TextProperty);
                ConstellationsGrid.Children.Remove(view);
			}

			foreach (var view in ConstellationsGrid.RowDefinitions.Skip(1).ToArray())
			{
                ConstellationsGrid.RowDefinitions.Remove(view);
			}

			displayedConstellations.Clear();
		}

		public bool NotShowingDetail 
		{
			// Derived from ShowingDetail, so it has no setter and ToggleDetail raises change
			// notifications for both.
			get { return !ShowingDetail; }
		}

		public bool ShowingDetail { 
			get;
			private set;
		}

		/// <summary>
		/// Each read returns a new command, and every command instance flips the same ShowingDetail
		/// flag.
		/// </summary>
		public RelayCommand ToggleDetail{
			get { 
				return new RelayCommand(o =>{
					ShowingDetail = !ShowingDetail;
					OnPropertyChanged(nameof(ShowingDetail));
					OnPropertyChanged(nameof(NotShowingDetail));
				});
			}
		}
	}
}
