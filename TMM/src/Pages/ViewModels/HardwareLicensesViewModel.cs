/*
 * Shows the GNSS receiver's RTX subscriptions and lets the user install a receiver option code.
 * UpdateUI runs from the constructor and again two seconds after a successful install. It rebuilds
 * the subscription list and the status texts from the ApplicationModel service.
 * ExecuteApplyOptionCommand sends OptionCode to the GNSS helper and reports the outcome through
 * the IMessage service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Subscriptions;
using TMM.Model;
using TMM.Model.Data;
using Xamarin.Forms;

namespace TMM.Pages.ViewModels
{
    public class HardwareLicensesViewModel : BaseViewModel
    {
        private bool isNonCatalystGnssConnected;
        private string hardwareLicensesNotAvailableText;
        private string licensesTitle;
        private List<ISubscription> subscriptions;

        private string _optionCode = "";

        public HardwareLicensesViewModel()
        {
            UpdateUI();
        }

        public void UpdateUI()
        {
            // Subscriptions are copied into a new list only while GNSS is running; otherwise the
            // list is empty, which also selects the no-licenses title.
            Subscriptions = DependencyService.Get<ApplicationModel>().IsGnssRunning ? 
                new List<ISubscription>(DependencyService.Get<ApplicationModel>().GnssHelper.GetRTXSubscriptions()) : 
                new List<ISubscription>();
            LicensesTitle = Subscriptions?.Count > 0 ? StringExtensions.Translate("licenses") : StringExtensions.Translate("noLicensesAvailable");

            var applicationModel = DependencyService.Get<ApplicationModel>();
            // True only when a receiver is running and it is not a Catalyst receiver.
            IsNonCatalystGnssConnected = applicationModel.IsGnssRunning && !applicationModel.GnssHelper.IsCatalystReceiver;

            // Without a running receiver, the text asks the user to connect; with one, it reports
            // that licenses are not supported.
            HardwareLicensesNotAvailableText = !DependencyService.Get<ApplicationModel>().IsGnssRunning ? 
                StringExtensions.Translate("hardwareLicenseNotAvailableConnect") : 
                StringExtensions.Translate("hardwareLicenseNotSupported");
        }

        public bool IsNonCatalystGnssConnected
        {
            // These setters notify on every assignment, even when the value is unchanged.
            set
            {
                isNonCatalystGnssConnected = value;
                OnPropertyChanged("IsNonCatalystGnssConnected");
            }
            get => isNonCatalystGnssConnected;
        }

        public string HardwareLicensesNotAvailableText
        {
            set
            {
                hardwareLicensesNotAvailableText = value;
                OnPropertyChanged("HardwareLicensesNotAvailableText");
            }
            get => hardwareLicensesNotAvailableText;
        }
        
        public string Title => StringExtensions.Translate("hardwareLicenseInstallOption");
        public string ApplyText => StringExtensions.Translate("hardwareLicenseApply");

        public string LicensesTitle
        {
            set { licensesTitle = value; OnPropertyChanged("LicensesTitle"); }
            get => licensesTitle;
        }

        public string OptionCode
        {
            set
            {
                if (_optionCode == value) return;
                _optionCode = value;
                OnPropertyChanged("OptionCode");
            }

            get => _optionCode;
        }

        public List<ISubscription> Subscriptions
        {
            set { subscriptions = value; OnPropertyChanged("Subscriptions"); }
            get => subscriptions;
        }

        /// <summary>
        /// A new command wrapping ExecuteApplyOptionCommand is created on each get.
        /// </summary>
        public RelayCommand ApplyOptionCommand => new RelayCommand(ExecuteApplyOptionCommand);

        private void ExecuteApplyOptionCommand(object obj)
        {
            try
            {
                // A false result is reported as not connected, and OptionCode is left in place for
                // another try.
                if (!DependencyService.Get<ApplicationModel>().GnssHelper.InstallSubscriptions(OptionCode))
                {
                    DependencyService.Get<IMessage>().LongAlert(StringExtensions.Translate("notConnected"));
                    return;
                }
                DependencyService.Get<IMessage>().LongAlert(string.Format(StringExtensions.Translate("HardwareLicensesSuccessApplyOption"), OptionCode));
                // The code is cleared only after success. UpdateUI runs after a 2000 ms delay in a
                // continuation, outside this try block.
                OptionCode = "";
                Task.Delay(2000).ContinueWith(t => { UpdateUI(); });
            }
            catch (Exception ex)
            {
                // Any exception from the install is logged with its message and shown as a generic
                // failure, and OptionCode is kept.
                LOG.E("Failed to apply receiver option: " + ex.Message);
                DependencyService.Get<IMessage>().LongAlert(StringExtensions.Translate("HardwareLicensesFailedApplyOption"));
            }
        }
    }
}
