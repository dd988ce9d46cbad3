/*
 * Base for view models that raises PropertyChanged at once while the UI is active. When the UI is
 * not active, it hands the notification to the platform service to run later, keyed by this
 * instance's id plus the property name.
 */
using Xamarin.Forms;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TMM.Annotations;
using TMM.Infrastructure;

namespace TMM.Pages.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A random id per instance, prefixed to the property name so that two view models
        /// deferring the same property name get distinct keys.
        /// </summary>
        private Guid InternalId = System.Guid.NewGuid();

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A null or blank name skips deferral and is raised immediately, even while the UI is
            // inactive.
            if (!string.IsNullOrWhiteSpace(propertyName) && !DependencyService.Get<IOsSpecific>().IsUIActive())
            {
                DependencyService.Get<IOsSpecific>().UpdateWhenUIIsActive(InternalId + propertyName, () =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
