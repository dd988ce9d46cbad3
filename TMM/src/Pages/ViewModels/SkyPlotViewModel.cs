/*
 * Feeds a satellite signal bar chart and an expandable per-constellation list from the application
 * model's shared Satellites collection. A timer fires every second and redraws the chart on the
 * main thread, creating the bar series the first time it is missing. UpdateGroups runs once in the
 * constructor and again on each UpdateSatellitesUIEvent, always on the main thread. It syncs
 * SatelliteGroups in place: one group per satellite type, kept sorted by type, with existing
 * SatelliteStatus items reused. It also writes bar colors back onto the source satellites, which
 * is where the bar series reads them.
 */
using Xamarin.Forms;
using OxyPlot;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using TMM.Infrastructure;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Timers;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace TMM.Pages.ViewModels
{
    class SkyPlotViewModel : BaseViewModel
    {
        /// <summary>
        /// Milliseconds, used as both the first delay and the period of the timer.
        /// </summary>
        const int PLOT_UPDATE_INTERVAL = 1000;
        System.Threading.Timer plotUpdateTimer;

        public ObservableCollection<SkyPlotViewModel.SatelliteGroup> SatelliteGroups { get; } = new ObservableCollection<SatelliteGroup>();
       
        public SkyPlotViewModel()
        {
            var appModel = DependencyService.Get<ApplicationModel>();
            // Holds the application model's collection itself, so the axis and the series bound to
            // it see its live contents.
            Satellites = appModel.Satellites;
            InitPlotModel();
            appModel.UpdateSatellitesUIEvent += (sender, args) =>
            {
                UpdateGroups();
            };
            UpdateGroups();
        }

        void InitPlotModel()
        {
            PlotModel = new PlotModel();
            // One category per satellite, labelled by its PRN and in collection order, matching
            // the bars from the same source.
            var xAxis = new CategoryAxis
            {
                Position = AxisPosition.Bottom,
                LabelField = "PRN",
                ItemsSource = Satellites,
            };
            PlotModel.Axes.Add(xAxis);
            // The value axis is fixed at 0 to 100 with gridlines every 20.
            var yAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Minimum = 0,
                MajorStep = 20,
                Maximum = 100
            };
            PlotModel.Axes.Add(yAxis);

            // Captured by the timer callback and used to skip ticks while a redraw is still queued
            // on the main thread. It is reset in finally, so an exception cannot leave it stuck.
            bool updating = false;
            plotUpdateTimer = new System.Threading.Timer((_) =>
            {
                if (updating)
                    return;

                updating = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // UpdateGroups clears all series when there are no satellites, so the bar
                        // series is re-created on the next tick after that.
                        if (PlotModel.Series.Count == 0)
                        {
                            var series = new BarSeries()
                            {
                                ValueField = "SNR1",
                                ColorField = "BarColor",
                                ItemsSource = Satellites,
                            };
                            PlotModel.Series.Add(series);
                        }
                        PlotModel.InvalidatePlot(true);
                    } catch (System.ObjectDisposedException)
                    {
                        // Eat it, as we dont control 
                    } finally
                    {
                        updating = false;
                    }
                });
            }, null, PLOT_UPDATE_INTERVAL, PLOT_UPDATE_INTERVAL);
        }

        public PlotModel PlotModel { get; private set; }

        void UpdateGroups()
        {
            // Event raises can arrive off the main thread; the call re-queues itself there,
            // because the bound collections must be changed on the UI thread.
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => UpdateGroups());
                return;
            }
            try
            {
                // An empty source removes every group and the chart series.
                if (Satellites.Count == 0)
                {
                    SatelliteGroups.Clear();
                    PlotModel.Series.Clear();
                    return;
                }

                // ToList takes a snapshot of the source before grouping, and groups are visited in
                // ascending order of their type value.
                foreach (var list in Satellites.ToList().GroupBy(x => x.Type).OrderBy(x => x.Key))
                {
                    if (SatelliteGroups.All(x => x.Type != list.Key))
                    {
                        // The insert position is the number of existing groups with a smaller type
                        // value, which keeps the list sorted. For example, with groups of values 0
                        // and 5, a new type 3 goes in at index 1.
                        var index = SatelliteGroups.Count(x => x.Type < list.Key);
                        var group = new SatelliteGroup()
                        {
                            Type = list.Key,
                            IsExpanded = false,
                            Color = ColorFromType(list.Key)
                        };
                        SatelliteGroups.Insert(index, group);
                    }

                    var apple = SatelliteGroups.Single(x => x.Type == list.Key);

                    int idx = 0;
                    foreach (var satellite in list)
                    {
                        // Items are matched by position: slots are added when the group grew, and
                        // any left past idx are removed below. For example, a group of 5 followed
                        // by 3 satellites keeps 3 updated items and drops 2.
                        if (idx >= apple.Count)
                        {
                            apple.Add(new SatelliteStatus());
                        }

                        var itm = apple[idx];
                        itm.Type = satellite.Type;
                        itm.Azimuth = satellite.Azimuth;
                        itm.Elevation = satellite.Elevation;
                        itm.Flags = satellite.Flags;
                        itm.PRN = satellite.PRN;
                        itm.SNR = satellite.SNR;
                        itm.SNR1 = satellite.SNR1;
                        itm.SNR2 = satellite.SNR2;
                        itm.SNR5 = satellite.SNR5;
                        var color = ColorFromType(itm.Type);
                        // Forms color channels run from 0 to 1 and are scaled to bytes, so 0.5
                        // becomes 127 after the truncating cast. The value is stored on the source
                        // satellite too, because the bar series reads BarColor from Satellites.
                        itm.BarColor = satellite.BarColor = OxyColor.FromRgb((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
                        itm.CalculatedPosition = satellite.CalculatedPosition;
                        idx++;
                    }
                    while (idx < apple.Count)
                    {
                        apple.RemoveAt(idx);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.E("UpdateGroups", ex);
            }
        }

        /// <summary>
        /// Maps each constellation to a color from the application resources; any type not listed
        /// falls back to light_grey.
        /// </summary>
        public static Xamarin.Forms.Color ColorFromType(Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType type)
        {
            switch (type)
            {
                case SatelliteType.GPS:
                    return (Xamarin.Forms.Color)Application.Current.Resources["sky_blue"];
                case SatelliteType.QZSS:
                    return (Xamarin.Forms.Color)Application.Current.Resources["pure_yellow"];
                case SatelliteType.GAGAN:
                    return (Xamarin.Forms.Color)Application.Current.Resources["light_green"];
                case SatelliteType.GLONASS:
                    return (Xamarin.Forms.Color)Application.Current.Resources["pure_red"];
                case SatelliteType.GALILEO:
                    return (Xamarin.Forms.Color)Application.Current.Resources["pure_orange"];
                case SatelliteType.BEIDOU:
                    return (Xamarin.Forms.Color)Application.Current.Resources["light_turquoise"];
                case SatelliteType.NavIC:
                    return (Xamarin.Forms.Color)Application.Current.Resources["light_purple"];
                default:
                    return (Xamarin.Forms.Color)Application.Current.Resources["light_grey"];
            }
        }

        public ObservableCollection<SatelliteStatus> Satellites { get; private set; }
        /// <summary>
        /// A list group that carries its own header state. IsExpanded raises PropertyChanged
        /// through the collection's protected OnPropertyChanged, on every set even when the value
        /// is unchanged.
        /// </summary>
        public class SatelliteGroup : ObservableCollection<SatelliteStatus>
        {
            public Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType Type { get; set; }
            private bool isExpanded = false;
            public bool IsExpanded
            {
                get { return isExpanded; }
                set
                {
                    isExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
                }
            }

            public Xamarin.Forms.Color Color { get; set; }

            public System.Windows.Input.ICommand ClickItemCommand
            {
                get
                {
                    // Each read returns a new command that flips IsExpanded.
                    return new Command(() =>
                    {
                        IsExpanded = !IsExpanded;
                    });
                }
            }
        }
    }
}
