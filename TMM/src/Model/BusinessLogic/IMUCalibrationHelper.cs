/*
 * Backs a tilt-calibration screen. Bindable step, tilt and support properties raise
 * PropertyChanged only when their value actually changes, and the confirm and cancel commands run
 * actions supplied by derived classes. The constructor subscribes to the GNSS helper so that
 * IsCalibrationSupported follows the receiver's connection. Start/Stop pairs register EvaluateTilt
 * or EvaluateImuTilt as the helper's sensor callback. While ShowEBubble is true, each reading
 * becomes a bubble position, a within-limit flag and a raw-angle text.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Brimeto.Ssi.Interfaces.Calibration;
using TMM.Annotations;
using Brimeto.Ssi.Interfaces.Gnss.Calibration;
using Brimeto.Ssi.Interfaces.Gnss.InertialNavigation;
using Xamarin.Forms;
using GnssRectangle = Brimeto.Ssi.Interfaces.Gnss.Calibration.CalibrationTypeGNSS;
using GnssMotionSensorState = Brimeto.Ssi.Interfaces.Gnss.MotionSensorState;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;
using Rectangle = Xamarin.Forms.Rectangle;
using ImageSource = Xamarin.Forms.ImageSource;

namespace TMM.Model.BusinessLogic
{
    /// <summary>
    /// Derived classes fill confirmAction and cancelAction and set Succeeded; this base only
    /// invokes the actions and publishes the state.
    /// </summary>
    internal class IMUCalibrationHelper : INotifyPropertyChanged
    {
        private CalibrationType calibrationType;
        private string stepInstruction;
        private ImageSource stepImage;
        private bool stepConfirmCommandEnabled;
        private string stepFeedback;
        private double? stepProgress;
        private Rectangle tiltBounds;
        private bool tiltIsOk;
        private bool isCalibrationSupported;
        /// <summary>
        /// Starts false, so tilt readings change nothing until this is switched on.
        /// </summary>
        private bool showEBubble = false;
        /// <summary>
        /// While null, the matching command does nothing when executed.
        /// </summary>
        protected Action confirmAction;
        protected Action cancelAction;
        private string tiltInfo;
        private string imuState;
        private string confirmButtonText;
        #region Properties
        public CalibrationType CalibrationType
        {
            get => calibrationType;
            set
            {
                // Each setter returns early on an equal value, so bindings are notified only on a
                // real change.
                if (value == calibrationType) return;
                calibrationType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Property StepInstruction
        /// </summary>
        public string StepInstruction
        {
            get => stepInstruction;
            set
            {
                if (value == stepInstruction) return;
                stepInstruction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Property Image
        /// </summary>
        public ImageSource StepImage
        {
            get => stepImage;
            set
            {
                // The static Equals handles null on either side, so clearing the image with null
                // does not throw.
                if (Equals(value, stepImage)) return;
                stepImage = value;
                OnPropertyChanged();
            }
        }

        public bool StepConfirmCommandEnabled
        {
            get => stepConfirmCommandEnabled;
            set
            {
                if (value == stepConfirmCommandEnabled) return;
                stepConfirmCommandEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new RelayCommand is created on each read; all of them forward to the same
        /// confirmAction.
        /// </summary>
        public ICommand StepConfirmCommand => new RelayCommand(ExecuteStepConfirmCommand);

        public string ConfirmButtonText
        {
            get => confirmButtonText;
            set
            {
                if (confirmButtonText == value) return;
                confirmButtonText = value;
                OnPropertyChanged();
            }
        }

        private void ExecuteStepConfirmCommand(object obj)
        {
            confirmAction?.Invoke();
        }

        public ICommand CancelCommand => new RelayCommand(ExecuteCancelCommand);

        private void ExecuteCancelCommand(object obj)
        {
            cancelAction?.Invoke();
        }

        public string StepFeedback
        {
            get => stepFeedback;
            set
            {
                if (value == stepFeedback) return;
                stepFeedback = value;
                OnPropertyChanged();
            }
        }

        public double? StepProgress
        {
            get => stepProgress;
            set
            {
                // Nullable Equals treats null as equal to null, so going from null to null raises
                // nothing.
                if (value.Equals(stepProgress)) return;
                stepProgress = value;
                OnPropertyChanged();
            }
        }

        public Rectangle TiltBounds
        {
            get => tiltBounds;
            set
            {
                // Rectangle compares by value, so a reading that yields the same bounds raises no
                // event.
                if (value.Equals(tiltBounds)) return;
                tiltBounds = value;
                OnPropertyChanged();
            }
        }

        public string TiltInfo
        {
            get => tiltInfo;
            set
            {
                if (tiltInfo == value) return;
                tiltInfo = value;
                OnPropertyChanged();
            }
        }

        public bool TiltIsOk
        {
            get => tiltIsOk;
            set
            {
                if (tiltIsOk == value) return;
                tiltIsOk = value;
                OnPropertyChanged();
                // TiltIsExcess is derived from TiltIsOk, so its change has to be announced here as
                // well.
                OnPropertyChanged(nameof(TiltIsExcess));
            }
        }

        public bool TiltIsExcess => !TiltIsOk;

        public bool IsCalibrationSupported
        {
            get => isCalibrationSupported;
            set
            {
                if (value == isCalibrationSupported) return;
                isCalibrationSupported = value;
                OnPropertyChanged();
            }
        }

        public bool ShowEBubble
        {
            get => showEBubble;
            set
            {
                if (showEBubble == value) return;
                showEBubble = value;
                OnPropertyChanged();
            }
        }

        public string IMUState
        {
            get => imuState;
            set
            {
                if (imuState == value) return;
                imuState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Action called when moving past the last step
        /// </summary>
        public Action FinishAction { get; set; }

        /// <summary>
        /// Whether the calibration ended successfully; set before FinishAction runs.
        /// </summary>
        public bool Succeeded { get; protected set; }
        #endregion

        public IMUCalibrationHelper()
        {
            var applicationModel = DependencyService.Get<ApplicationModel>();
            // GnssHelper reports connection changes through PropertyChanged; the handler below
            // acts only on IsConnected.
            applicationModel.GnssHelper.PropertyChanged += GnssHelperOnPropertyChanged;
        }

        private void GnssHelperOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tpsdkHelper = sender as TPSDKHelper;
            if (e.PropertyName == "IsConnected")
            {
                // Supported means connected and offering at least one of the tilt, bias or
                // pole-bias calibrations.
                IsCalibrationSupported = tpsdkHelper.IsConnected && (tpsdkHelper.IsTiltCalibrationSupported() || tpsdkHelper.IsBiasCalibrationSupported() || tpsdkHelper.IsPoleBiasCalibrationSupported());
            }
        }
        
        public void StartListeningForEBubbleTilt()
        {
            var applicationModel = DependencyService.Get<ApplicationModel>();
            // For each e-bubble reading, the helper calls EvaluateTilt with the x and y tilt in
            // radians.
            applicationModel.GnssHelper.StartEBubble(EvaluateTilt);
        }

        public void StartListeningForIMUTilt()
        {
            var applicationModel = DependencyService.Get<ApplicationModel>();
            // The IMU callback also gets the motion-sensor state, which EvaluateImuTilt turns into
            // text.
            applicationModel.GnssHelper.StartIMU(EvaluateImuTilt);
        }

        public void StopListeningForEBubbleTilt()
        {
            var applicationModel = DependencyService.Get<ApplicationModel>();
            applicationModel.GnssHelper.StopEBubble();
        }
        public void StopListeningForIMUTilt()
        {
            var applicationModel = DependencyService.Get<ApplicationModel>();
            applicationModel.GnssHelper.StopIMU();
        }

        protected virtual void EvaluateImuTilt(ImuData data, GnssMotionSensorState state)
        {
            EvaluateTilt(data.TiltX, data.TiltY);
            // The resource key is the state enum member's name prefixed with "MotionSensorState_".
            IMUState = StringExtensions.Translate($"MotionSensorState_{state}");
        }

        /// <summary>
        /// Maps the radian tilt to a bubble position in a 0..1 square, with the level point at
        /// 0.5/0.5, and flags whether it lies inside a radius of 0.22.
        /// </summary>
        private void EvaluateTilt(double xRad, double yRad)
        {
            if (ShowEBubble)
            {
                // Mechanical-misalignment calibration scales the tilt by 19 instead of 8, so the
                // same tilt moves the bubble further and hits the limit sooner.
                var degreePerMeter = calibrationType == GnssRectangle.MechanicalMisalignmentCalibration ? 19 : 8;
                var x = -xRad * degreePerMeter;
                var y = yRad * degreePerMeter;
                // The sine keeps each offset within ±0.5, so after adding 0.5 the bubble never
                // leaves the 0..1 square.
                var xTrig = Math.Sin(x) * 0.5;
                var yTrig = Math.Sin(y) * 0.5;
                //Normalizing the centre to 0.5 / 0.5 and size to 50 / 50 for UI purposes
                TiltBounds = new Rectangle(xTrig + 0.5, yTrig + 0.5, 50d, 50d);
                // Example: xRad 0.03 with factor 19 gives sin(-0.57) × 0.5 ≈ -0.27, and 0.27 is
                // not below 0.22, so the tilt is excess; with factor 8 it gives about -0.12, which
                // is OK.
                TiltIsOk = Math.Sqrt(xTrig * xTrig + yTrig * yTrig) < 0.22;
                // Shows the unscaled angles in degrees with two decimals, e.g. 0.03 rad becomes
                // 1.72°.
                TiltInfo = string.Format("Raw x: {0:F}°, y: {1:F}°", (xRad * 180.0) / Math.PI, (yRad * 180.0) / Math.PI);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
