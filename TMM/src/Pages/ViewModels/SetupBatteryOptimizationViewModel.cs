/*
 * Tells the view whether to show the battery optimization panel, and opens the OS battery settings
 * on command, both through the IOsSpecific service.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace TMM.Pages.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself instead of deriving from BaseViewModel.
    /// </summary>
    public class SetupBatteryOptimizationViewModel : INotifyPropertyChanged
    {
        private bool showBatteryOptimizationView;

        public SetupBatteryOptimizationViewModel()
        {
            UpdateDisplayedBatterySettings();
        }

        public void UpdateDisplayedBatterySettings()
        {
            // Re-queries the platform; the setter raises a change only when the answer differs.
            ShowBatteryOptimizationView = DependencyService.Get<IOsSpecific>().ShouldShowBatteryOptimizationView();
        }
        
        public bool ShowBatteryOptimizationView
        {
            get => showBatteryOptimizationView;
            set
            {
                if (value == showBatteryOptimizationView)
                    return;
                showBatteryOptimizationView = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void NotifyPropertyChanged(string propertyName = null)
        {
            // With no argument, the event carries a null name, which INotifyPropertyChanged
            // listeners read as all properties changed. ShowBatteryOptimizationView calls it this
            // way.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public RelayCommand BatteryOptimizationSettingsCommand => new RelayCommand(ExecuteBatteryOptimizationSettingsCommand);
        private void ExecuteBatteryOptimizationSettingsCommand(object obj)
        {
            DependencyService.Get<IOsSpecific>().OpenBatteryOptimizationSettings();
        }

    }
}
