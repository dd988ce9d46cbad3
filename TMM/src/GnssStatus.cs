/*
 * Holds the GNSS readout the UI binds to, as strings: position, height, elevation, precisions,
 * correction status, and the reference-frame and geoid names. SetLatitude and SetLongitude format
 * a coordinate and cut it into three adjacent pieces so a view can style the integer part, the
 * leading decimals and the last three characters separately, while Lat and Lon keep the whole
 * text. Every setter compares with the stored value and raises PropertyChanged only on a real
 * change. The three Is...Defined flags have no setters of their own, so the setter of the string
 * each one tests also raises it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using TMM.Annotations;
using TMM.Resx;

namespace TMM
    {
    public class GnssStatus : INotifyPropertyChanged
        {
        private string gnssCorrectionStatus;
        private string verticalPrecision;
        private string horizontalPrecision;
        private string location;
        private string lat;
        private string lon;
        private string height;
        private string elevation;
        private string sourceReferenceFrame;
        private string targeteReferenceFrame;
        private string geoidModel;

        /// <summary>
        /// Pieces of the formatted latitude and longitude; the three substrings are adjacent and
        /// cover the whole text, so joined in order they give back Lat or Lon exactly.
        /// </summary>
        private string latFirstPart;
        private string latSecondPart;
        private string latThirdPart;
        private string lonFirstPart;
        private string lonSecondPart;
        private string lonThirdPart;

        /// <summary>
        /// A null latitude means there is no value to show: both the full text and the first piece
        /// become "--" and the other two are blanked, so a split view shows the same placeholder as
        /// the full one. The precision flag is passed straight to Format.ToLatitude.
        /// </summary>
        public void SetLatitude(double? latitude, bool precision)
            {
            if (!latitude.HasValue)
                {
                Lat = "--";
                LatFirstPart = "--";
                LatSecondPart = string.Empty;
                LatThirdPart = string.Empty;
                }
            else
                {
                Lat = Format.ToLatitude(latitude.Value, precision);
                // The decimal separator depends on how the formatter renders the number, so '.' is
                // tried first and ',' otherwise. The formatted text must contain one of them with
                // at least two characters after it; otherwise IndexOf gives -1 or a negative
                // length results, and Substring throws ArgumentOutOfRangeException.
                int dotPosition = 0;
                if (Lat.Contains("."))
                    {
                    dotPosition = Lat.IndexOf('.');
                    }
                else
                    {
                    dotPosition = Lat.IndexOf(',');
                    }

                // Example: for "47.12345678" (length 11) the dot is at 2, so the first piece is
                // "47", the second starts at 2 with length 11-3-2=6 giving ".12345", and the third
                // is the last three characters, "678".
                LatFirstPart = Lat.Substring(0, dotPosition);
                LatSecondPart = Lat.Substring(dotPosition, Lat.Length - 3 - dotPosition);
                LatThirdPart = Lat.Substring(Lat.Length - 3, 3);
                }
            }

        /// <summary>
        /// Full formatted latitude; SetLatitude assigns it before cutting, because the cut reads
        /// the pieces back out of this property.
        /// </summary>
        public string Lat
            {
            get { return lat; }
            set
                {
                if (value == lat)
                    {
                    return;
                    }
                lat = value;
                OnPropertyChanged();
                }
            }

        public string LatFirstPart
            {
            get { return latFirstPart; }
            set
                {
                if (value == latFirstPart)
                    {
                    return;
                    }
                latFirstPart = value;
                OnPropertyChanged();
                }
            }


        public string LatSecondPart
            {
            get { return latSecondPart; }
            set
                {
                if (value == latSecondPart)
                    {
                    return;
                    }
                latSecondPart = value;
                OnPropertyChanged();
                }
            }

        public string LatThirdPart
            {
            get { return latThirdPart; }
            set
                {
                if (value == latThirdPart)
                    {
                    return;
                    }
                latThirdPart = value;
                OnPropertyChanged();
                }
            }

        /// <summary>
        /// Same steps as SetLatitude for longitude: the same placeholder on null, the same
        /// separator search and the same three-way cut, with Format.ToLongitude producing the text.
        /// </summary>
        public void SetLongitude(double? longitude, bool precision)
            {
            if (!longitude.HasValue)
                {
                Lon = "--";
                LonFirstPart = "--";
                LonSecondPart = string.Empty;
                LonThirdPart = string.Empty;
                }
            else
                {
                Lon = Format.ToLongitude(longitude.Value, precision);
                int dotPosition = 0;
                if (Lon.Contains("."))
                    {
                    dotPosition = Lon.IndexOf('.');
                    }
                else
                    {
                    dotPosition = Lon.IndexOf(',');
                    }

                LonFirstPart = Lon.Substring(0, dotPosition);
                LonSecondPart = Lon.Substring(dotPosition, Lon.Length - 3 - dotPosition);
                LonThirdPart = Lon.Substring(Lon.Length - 3, 3);
                }
            }

        public string Lon
            {
            get { return lon; }
            set
                {
                if (value == lon)
                    {
                    return;
                    }
                lon = value;
                OnPropertyChanged();
                }
            }

        public string LonFirstPart
            {
            get { return lonFirstPart; }
            set
                {
                if (value == lonFirstPart)
                    {
                    return;
                    }
                lonFirstPart = value;
                OnPropertyChanged();
                }
            }

        public string LonSecondPart
            {
            get { return lonSecondPart; }
            set
                {
                if (value == lonSecondPart)
                    {
                    return;
                    }
                lonSecondPart = value;
                OnPropertyChanged();
                }
            }

        public string LonThirdPart
            {
            get { return lonThirdPart; }
            set
                {
                if (value == lonThirdPart)
                    {
                    return;
                    }
                lonThirdPart = value;
                OnPropertyChanged();
                }
            }

        /// <summary>
        /// These plain readouts are set by callers as ready-made text; nothing in this class
        /// formats or checks them.
        /// </summary>
        public string Height
            {
            get { return height; }
            set
                {
                if (value == height)
                    {
                    return;
                    }
                height = value;
                OnPropertyChanged();
                }
            }

        public string Elevation
            {
            get { return elevation; }
            set
                {
                if (value == elevation)
                    {
                    return;
                    }
                elevation = value;
                OnPropertyChanged();
                }
            }

        public string Location
            {
            get { return location; }
            set
                {
                if (value == location)
                    {
                    return;
                    }
                location = value;
                OnPropertyChanged();
                }
            }

        public string HorizontalPrecision
            {
            get { return horizontalPrecision; }
            set
                {
                if (value == horizontalPrecision)
                    {
                    return;
                    }
                horizontalPrecision = value;
                OnPropertyChanged();
                }
            }


        public string VerticalPrecision
            {
            get { return verticalPrecision; }
            set
                {
                if (value == verticalPrecision)
                    {
                    return;
                    }
                verticalPrecision = value;
                OnPropertyChanged();
                }
            }

        public string GNSSCorrectionStatus
            {
            get { return gnssCorrectionStatus; }
            set
                {
                if (value == gnssCorrectionStatus)
                    {
                    return;
                    }
                gnssCorrectionStatus = value;
                OnPropertyChanged();
                }
            }


        /// <summary>
        /// Computed from SourceReferenceFrame, so its change event comes from that property's
        /// setter; null and empty both count as undefined.
        /// </summary>
        public bool IsSourceReferenceFrameDefined
            {
            get
                {
                return !string.IsNullOrEmpty(SourceReferenceFrame);
                }
            }

        public string SourceReferenceFrame
            {
            get => sourceReferenceFrame;
            set
                {
                if (value == sourceReferenceFrame) return;
                sourceReferenceFrame = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsSourceReferenceFrameDefined));
                }
            }

        public bool IsTargetReferenceFrameDefined
            {
            get
                {
                return !string.IsNullOrEmpty(TargeteReferenceFrame);
                }
            }

        /// <summary>
        /// Bindings must use this exact spelling; each change also raises
        /// IsTargetReferenceFrameDefined.
        /// </summary>
        public string TargeteReferenceFrame
            {
            get => targeteReferenceFrame;
            set
                {
                if (value == targeteReferenceFrame) return;
                targeteReferenceFrame = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsTargetReferenceFrameDefined));
                }
            }

        /// <summary>
        /// Reads the backing field rather than the property; the result is the same because
        /// GeoidModel's getter only returns that field.
        /// </summary>
        public bool IsGeoidModelDefined
            {
            get
                {
                return !string.IsNullOrEmpty(geoidModel);
                }
            }

        public string GeoidModel
            {
            get => geoidModel;
            set
                {
                if (value == geoidModel) return;
                geoidModel = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsGeoidModelDefined));
                }
            }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; the Is...Defined notifications pass their name explicitly because they are
        /// raised from another property's setter. With no subscribers, the null-conditional invoke
        /// does nothing.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
