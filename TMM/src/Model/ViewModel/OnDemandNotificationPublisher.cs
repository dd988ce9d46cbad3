using Android.Graphics.Drawables;
using OBVIBEX;

namespace TMM.Model.ViewModel
{
    /// <summary>
    /// Shows the remaining on-demand time in the service's notification, with a countdown icon.
    /// When five minutes or less remain, and again when the claim has run out, the full-screen
    /// notification offers to extend the session.
    /// </summary>
    internal class OnDemandNotificationPublisher
    {
        private const int WarningMinutes = 5;

        private readonly TMMService service;
        private bool warningShown;

        public OnDemandNotificationPublisher(TMMService service)
        {
            this.service = service;
        }

        public void UpdateOnDemand(int hours, int minutes, int seconds)
        {
            if (hours + minutes + seconds == 0)
            {
                service.RemoveNotification(TMMService.NotificationObject.NotificationPrioritization.OnDemand);
                service.ShowOnDemandFullScreenNotification(0, 0);
                warningShown = false;
                return;
            }

            service.AddNotification(new TMMService.NotificationObject
            {
                Text = $"{"catalystOnDemand".Translate()} {hours}h {minutes}min",
                CustomIcon = Icon.CreateWithBitmap(NotificationDrawer.CreateBitmap(hours, minutes)),
                Pioritization = TMMService.NotificationObject.NotificationPrioritization.OnDemand
            });

            bool expiresSoon = hours == 0 && minutes < WarningMinutes;
            if (expiresSoon && !warningShown)
            {
                service.ShowOnDemandFullScreenNotification(minutes, seconds);
            }
            warningShown = expiresSoon;
        }
    }
}
