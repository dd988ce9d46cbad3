/*
 * Coordinates starting and stopping one foreground service of type TService, so that a stop
 * requested while a start is pending waits for OnServiceCreated and is then done with StopSelf.
 * Each method is synchronized on the launcher instance, so the three flags always change together.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using System.Runtime.CompilerServices;

namespace OBVIBEX
{
    internal class ForegroundServiceLauncher<TService>
    {
        private bool _isStarting;
        private bool _shouldStop;
        private bool _isRunning;

        public ForegroundServiceLauncher()
        {
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void StartService(Context context)
        {
            // The flags are reset only when the service is not running. A repeat call on a running
            // service just sends the start intent again.
            if (!_isRunning)
            {
                _isStarting = true;
                _shouldStop = false;
                _isRunning = false;
            }

            ContextCompat.StartForegroundService(context, new Intent(context, typeof(TService)));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void StopService(Context context)
        {
            // While a start is pending, the stop is only recorded, and OnServiceCreated stops the
            // service once it exists.
            if (_isStarting)
            {
                _shouldStop = true;
                return;
            }

            context.StopService(new Intent(context, typeof(TService)));

            _isRunning = false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void OnServiceCreated(Service service)
        {
            _isStarting = false;
            _isRunning = true;

            if (_shouldStop)
            {
                _shouldStop = false;
                service.StopSelf();
                _isRunning = false;
            }
        }
    }
}
