/*
 * Presents the application model's receiver state to the connect-receiver view, mostly as
 * pass-through getters. It listens to PropertyChanged on both the application model and its GNSS
 * helper. It re-raises the view-facing properties that depend on each change, including derived
 * ones such as ShouldDisplayExternalBatteryPanel.
 */
using Xamarin.Forms;
using System.ComponentModel;
using TMM.Infrastructure;
using TMM.Model.BusinessLogic;
using TMM.Pages.Views;

namespace TMM.Pages.ViewModels
{
    public class ConnectReceiverViewModel : BaseViewModel
    {
        private readonly ApplicationModel _appModel;

        public ConnectReceiverViewModel()
        {
            _appModel = DependencyService.Get<ApplicationModel>();

            _appModel.PropertyChanged += OnAppModelPropertyChanged;
            _appModel.GnssHelper.PropertyChanged += OnGnssHelperPropertyChanged;

            // Built once from the instrument type current at construction. The property is
            // get-only, so the text does not follow a later instrument change.
            SelectedReceiverNotSupported = string.Format("selectedReceiverNotSupported".Translate(), _appModel.Settings.CurrentInstrumentType.DisplayName());
            OnPropertyChanged(nameof(SelectedReceiverNotSupported));
        }

        private void OnAppModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_appModel.IsGnssRunning))
            {
                OnPropertyChanged(nameof(IsGnssRunning));
            }
        }

        void OnGnssHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A battery level change also raises the panel flag, because
            // ShouldDisplayExternalBatteryPanel is derived from the battery flag.
            if (e.PropertyName == nameof(TPSDKHelper.ReceiverBatteryLevel))
            {
                OnPropertyChanged(nameof(BatteryLevel));
                OnPropertyChanged(nameof(IsExternalReceiverBatteryLow));
                OnPropertyChanged(nameof(ShouldDisplayExternalReceiverBattery));
                OnPropertyChanged(nameof(ShouldDisplayExternalBatteryPanel));
            }

            // The same applies to charging: the panel flag ORs both display flags and must be
            // refreshed with either one.
            if (e.PropertyName == nameof(TPSDKHelper.ReceiverBatteryChargingLevel))
            {
                OnPropertyChanged(nameof(BatteryChargingLevel));
                OnPropertyChanged(nameof(ShouldDisplayExternalReceiverCharging));
                OnPropertyChanged(nameof(ShouldDisplayExternalBatteryPanel));
            }
        }

        public bool InstrumentIsSelected
        {
            get
            {
                return _appModel.InstrumentIsSelected;
            }
        }

        public bool AllowConnectToInstrument
        {
            get
            {
                return _appModel.AllowConnectToInstrument;
            }
        }

        public bool InstrumentSupported
        {
            get
            {
                return _appModel.InstrumentSupported;
            }
        }

        public bool IsGnssRunning
        {
            get
            {
                return _appModel.IsGnssRunning;
            }

            set
            {
                // The write goes straight to the application model. The view learns of the change
                // only if the model raises IsGnssRunning, which OnAppModelPropertyChanged
                // forwards.
                _appModel.IsGnssRunning = value;
            }
        }

        public bool ShouldDisplayExternalBatteryPanel
        {
            get
            {
                // True if either the battery reading or the charging reading is to be shown.
                return ShouldDisplayExternalReceiverBattery || ShouldDisplayExternalReceiverCharging;
            }
        }

        public bool ShouldDisplayExternalReceiverBattery
        {
            get
            {
                return _appModel.GnssHelper.ShouldDisplayExternalReceiverBattery;
            }
        }

        public bool ShouldDisplayExternalReceiverCharging
        {
            get
            {
                return _appModel.GnssHelper.ShouldDisplayExternalReceiverCharging;
            }
        }

        public bool IsExternalReceiverBatteryLow
        {
            get
            {
                return _appModel.GnssHelper.IsExternalReceiverBatteryLow();
            }
        }

        public string BatteryLevel
        {
            get
            {
                // For example, a level of 57 formats to "57%", which is then brought to at least 8
                // characters.
                return Format.EnsureStringHasMinLength(string.Format("{0}%", _appModel.GnssHelper.ReceiverBatteryLevel), 8);
            }
        }

        public string BatteryChargingLevel
        {
            get
            {
                return Format.EnsureStringHasMinLength(string.Format("{0}%", _appModel.GnssHelper.ReceiverBatteryChargingLevel), 8);
            }
        }

        public string ConnectWithTitle
        {
            get
            {
                return _appModel.ConnectWithTitle;
            }
        }

        public string BatteryStatusText { get { return "ExternalReceiverBatteryStatusText".Translate(); } }
        public string BatteryChargingText { get { return "ExternalReceiverBatteryChargingText".Translate(); } }

        public string SelectedReceiverNotSupported { get; }

        public RelayCommand SelectReceiverCommand
        {
            get
            {
                // A new command instance is created on every read of the property.
                return new RelayCommand(ExecuteSelectReceiverCommand);
            }
        }

        private void ExecuteSelectReceiverCommand(object obj)
        {
            ((MainPage)Application.Current.MainPage).ShowPositionSourcePage();
        }
    }
}
