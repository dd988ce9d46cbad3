/*
 * Bindable model of one satellite's state for list and sky-plot views. Each setter ignores
 * unchanged values and raises PropertyChanged. Changing Type also notifies the derived
 * DisplayColor, and changing PRN also notifies IsPRNLong. CalculateXY turns azimuth and elevation
 * into a relative position on the plot.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TMM.Annotations;
using TMM.Pages.ViewModels;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using OxyPlot;
using Xamarin.Forms;

namespace TMM
{
    public class SatelliteStatus : INotifyPropertyChanged
    {
        private SatelliteType type;
        public SatelliteType Type
        {
            get => type;
            set
            {
                if (value == type) return;
                type = value;
                OnPropertyChanged();
                OnPropertyChanged("DisplayColor");
            }
        }

        private bool isUsed;
        public bool IsUsed
        {
            get => isUsed;
            set
            {
                if (isUsed == value) return;
                isUsed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The colour comes from the sky-plot view model's mapping of the satellite type.
        /// </summary>
        public Color DisplayColor => SkyPlotViewModel.ColorFromType(Type);

        private string prn;
        public string PRN
        {
            get => prn;
            set
            {
                if (value == prn) return;
                prn = value;
                OnPropertyChanged();
                OnPropertyChanged("IsPRNLong");
            }
        }

        /// <summary>
        /// True for PRN strings longer than three characters; for example, "G12" is short and
        /// "G123" is long.
        /// </summary>
        public bool IsPRNLong => PRN.Length > 3;

        private string snr;
        public string SNR
        {
            get => snr;
            set
            {
                if (value == snr) return;
                snr = value;
                OnPropertyChanged();
            }
        }

        private double snr1;
        public double SNR1
        {
            get => snr1;
            set
            {
                if (value == snr1) return;
                snr1 = value;
                OnPropertyChanged();
            }
        }

        private double snr2;
        public double SNR2
        {
            get => snr2;
            set
            {
                if (value == snr2) return;
                snr2 = value;
                OnPropertyChanged();
            }
        }

        private double snr5;
        public double SNR5
        {
            get => snr5;
            set
            {
                if (value == snr5) return;
                snr5 = value;
                OnPropertyChanged();
            }
        }

        private string elevation;
        public string Elevation
        {
            get => elevation;
            set
            {
                if (value == elevation) return;
                elevation = value;
                OnPropertyChanged();
            }
        }

        private string azimuth;
        public string Azimuth
        {
            get => azimuth;
            set
            {
                if (value == azimuth) return;
                azimuth = value;
                OnPropertyChanged();
            }
        }

        private string flags;
        public string Flags
        {
            get => flags;
            set
            {
                if (value == flags) return;
                flags = value;
                OnPropertyChanged();
            }
        }

        private OxyColor barColor;
        public OxyColor BarColor
        {
            get => barColor;
            set
            {
                if (value == barColor) return;
                barColor = value;
                OnPropertyChanged();
            }
        }

        private Rectangle calculatedPosition;
        public Rectangle CalculatedPosition
        {
            get => calculatedPosition;
            set
            {
                // Rectangle is compared by value, so recalculating the same position raises no
                // notification.
                if (value == calculatedPosition) return;
                calculatedPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Angles are in radians. The zenith distance, pi/2 minus elevation, becomes the radius,
        /// scaled by 0.8/pi so the horizon lands 0.4 from the centre. Azimuth becomes an angle from
        /// the x axis, so north points up and east points right. For example, azimuth 0 and
        /// elevation 0 give x 0 and y 0.4, so the rectangle starts at (0.5, 0.1); at elevation pi/2
        /// it starts at the centre.
        /// </summary>
        public void CalculateXY(double azimuth, double elevation)
        {
            var Y = System.Math.PI / 2 - elevation;
            var X = System.Math.PI / 2 - azimuth;

            var scale = 0.8 * (1 / System.Math.PI);
            var x = scale * Y * System.Math.Cos(X);
            var y = scale * Y * System.Math.Sin(X);

            // The first two values are fractions of the plot, with 0.5 at the centre, and the size
            // is a fixed 30 by 30.
            CalculatedPosition =  new Rectangle(.5 + x, .5 - y, 30, 30);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
