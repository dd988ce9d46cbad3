/*
 * Wraps an ApplicationInstance for calibration requests. The helper creates a single
 * CalibrationPositionProcessor, which reports the calling application's ID as its app ID and takes
 * positions under a lock on itself. On cleanup the processor cancels the instance's activity
 * unless CancelActivityOnCleanup has been cleared.
 */
using System.ComponentModel;
using TMM;

namespace OBVIBEX
{
    public class IntentCalibrationHelper : INotifyPropertyChanged
    {
        internal CalibrationPositionProcessor PositionProcessor {get;set;}

        public IntentCalibrationHelper(ApplicationInstance instance)
        {
            this.PositionProcessor = new CalibrationPositionProcessor(instance, this);
        }

        internal class CalibrationPositionProcessor : IPositionProcessor
        {
            private readonly ApplicationInstance instance;
            private readonly IntentCalibrationHelper parent;

            /// <summary>
            /// Defaults to true, so Cleanup cancels the activity unless a caller sets this to false
            /// first.
            /// </summary>
            public bool CancelActivityOnCleanup { get; set; } = true;

            public CalibrationPositionProcessor(ApplicationInstance instance, IntentCalibrationHelper parent)
            {
                this.instance = instance;
                this.parent = parent;
            }

            /// <summary>
            /// The ID comes from the application that called the instance, not from this app.
            /// </summary>
            public string AppID()
            {
                return instance.CallingApplicationId;
            }

            public void ProcessPosition(Position Pos) {
                lock(this)
                {
                    
                }
            }

            /// <summary>
            /// Cancels the owning instance's activity only when the flag is set, and does nothing
            /// otherwise.
            /// </summary>
            public void Cleanup()
            {
                if (CancelActivityOnCleanup)
                {
                    instance.CancelActivity();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
