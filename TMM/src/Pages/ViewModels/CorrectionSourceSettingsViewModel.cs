/*
 * Backs the correction source settings page. It reads a shared CorrectionSettings object from
 * DependencyService, exposes its values as bindable properties, and writes many changes straight
 * back with settings.SaveSettings. Server URL, port, account name and password are also cached in
 * private fields, so setters compare new input against the cache while getters read settings; the
 * matching _OnUnfocused handlers copy the cache back when the two differ. Changes to protocol, URL
 * or port raise AvailableMountPointListRequiresUpdate so a subscriber can reload
 * AvailableMountPoints. The source-frame epoch is edited as text, checked by CheckEpochValidity on
 * every change, normalised and stored on unfocus, and reset to the frame's reference epoch when
 * custom epochs are switched off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss;
using TMM.Model;
using TMM.Model.Data;
using Xamarin.Forms;
using OBVIBEX;

namespace TMM.Pages.ViewModels
{
    public class CorrectionSourceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared settings object from the Settings service. Getters such as Protocol, ServerURL
        /// and MountPoint read it directly, so a value changed elsewhere shows up on the next get.
        /// </summary>
        private readonly CorrectionSettings settings;
        /// <summary>
        /// Set as the constructor's last step. EpochSwitchToggled stores the epoch only once this
        /// is true.
        /// </summary>
        private readonly bool initialized;
        /// <summary>
        /// Cached copies of the server URL and port. Setters compare new input against these rather
        /// than against settings, and UpdateMountPointList checks them before it asks for a mount
        /// point refresh.
        /// </summary>
        private string serverURL;
        private ushort serverPort;

        /// <summary>
        /// Raised with empty arguments when the mount point list should be reloaded. This class
        /// only signals it and never fills AvailableMountPoints itself.
        /// </summary>
        public EventHandler AvailableMountPointListRequiresUpdate;

        /// <summary>
        /// When true, the MountPoint setter returns at once, leaving settings.MountPoint and its
        /// change notification untouched.
        /// </summary>
        public bool LockMountPoint;
        private string mountPointStatusText;
        
        /// <summary>
        /// Epoch text as edited. Besides numbers, CheckEpochValidity also accepts the words
        /// Reference and Current here.
        /// </summary>
        private string sourceFrameEpoch;    
        private bool sourceFrameEpochEnabled;
        private string epochErrorLabel;
        private Color epochErrorLabelColor;

        private string serverAccountName;
        private string serverAccountPassword;

        public CorrectionSourceSettingsViewModel()
        {
            // LoadSettings runs before any field is cached, so the cached server values match the
            // stored ones.
            settings = DependencyService.Get<Settings>().CorrectionSettings;
            settings.LoadSettings();
            serverURL = settings.ServerURL;
            serverPort = settings.ServerPort;
            serverAccountName = settings.ServerAccountName;
            serverAccountPassword = settings.ServerAccountPassword;

            AvailableProtocols = new List<string>
            {
                InternetCorrectionDefn.PROTOCOL_NTRIP,
                InternetCorrectionDefn.PROTOCOL_DIRECT,
            };

            // Going through the Protocol setter stores and saves the default. No handler can be
            // attached to the update event before the constructor returns, so the event raised
            // there has no effect.
            if (string.IsNullOrWhiteSpace(settings.Protocol))
            {
                Protocol = AvailableProtocols[0];
            }

            AvailableMountPoints = new ObservableCollection<MountPointRecord>();
            // HasValidMountpoints and MountPoint are re-announced on every list change, so
            // bindings re-read the count and the stored mount point whenever the list is rebuilt.
            AvailableMountPoints.CollectionChanged += (sender, args) =>
            {
                OnPropertyChanged("HasValidMountpoints");
                OnPropertyChanged("MountPoint");
            };

            AvailableSourceReferenceFrames = ReferenceFrameHelper.GetSelectableSourceReferenceFrames();
            // A stored frame that is not selectable is replaced by the first entry, which requires
            // the list to be non-empty. The constructor does not call SaveSettings for this
            // change.
            if (!AvailableSourceReferenceFrames.Contains(settings.GNSSSourceReferenceFrame))
            {
                settings.GNSSSourceReferenceFrame = AvailableSourceReferenceFrames[0];
            }

            // The property setter is used so the initial value raises SourceFrameEpoch. Validation
            // does not run here, so EpochErrorLabel starts unset and hidden.
            SourceFrameEpoch = settings.GNSSSourceReferenceFrameEpoch;

            initialized = true;
        }

        /// <summary>
        /// Writes the four cached server values back and persists them in one call. The individual
        /// setters already save, so this call changes the store only when the cache and settings
        /// differ.
        /// </summary>
        internal void SaveSettings()
        {
            settings.ServerURL = serverURL;
            settings.ServerPort = serverPort;
            settings.ServerAccountName = serverAccountName;
            settings.ServerAccountPassword = serverAccountPassword;
            settings.SaveSettings();
        }

        /// <summary>
        /// Index 0 is the automatic source and index 1 the custom local source, matching the order
        /// of PrimarySources. Any value other than 1 selects automatic. The change is saved at once
        /// and announced as UseLocalCorrections.
        /// </summary>
        public int SelectedPrimarySourceIndex
        {
            set
            {
                settings.UseLocalCorrections = value == 1;
                settings.SaveSettings();
                OnPropertyChanged("UseLocalCorrections");
            }
            get => settings.UseLocalCorrections ? 1 : 0;
        }
        public bool UseLocalCorrections => settings.UseLocalCorrections;

        /// <summary>
        /// Built anew on each get, so the first entry's name follows the current
        /// InstrumentUsesCatalystLicense flag.
        /// </summary>
        public List<CorrectionSourceType> PrimarySources => new List<CorrectionSourceType>
        {
            new CorrectionSourceType
            {
                Name = settings.Settings.InstrumentUsesCatalystLicense ? StringExtensions.Translate("correctionSourceAutoNotCatalyst") : StringExtensions.Translate("correctionSourceAuto"),
                Description = StringExtensions.Translate("correctionSourceAutoDescription")
            },
            new CorrectionSourceType
            {
                Name = StringExtensions.Translate("correctionSourceCustomLocal"),
                Description = StringExtensions.Translate("correctionSourceCustomLocalDescription"),
            }
        };

        public List<string> AvailableProtocols { get; set; }

        public string Protocol
        {
            // Equal values return early. Otherwise the protocol is saved, and
            // MountPointConfigurable is re-announced because it is read from settings. A refresh
            // is then requested without the URL and port checks that UpdateMountPointList applies.
            set
            {
                if (settings.Protocol == value) return;

                settings.Protocol = value;
                settings.SaveSettings();
                OnPropertyChanged("Protocol");
                OnPropertyChanged("MountPointConfigurable");

                AvailableMountPointListRequiresUpdate?.Invoke(this, EventArgs.Empty);
            }
            get => settings.Protocol;
        }

        public string ServerURL
        {
            set
            {
                // Whitespace is trimmed before comparing, so a trailing space does not trigger a
                // resave; a null value stays null. No change notification is raised here;
                // ServerURL_OnUnfocused raises it.
                string trimURL = value?.Trim();
                if (trimURL == serverURL) return;

                serverURL = trimURL;
                settings.ServerURL = serverURL;
                settings.SaveSettings();

                UpdateMountPointList();
            }
            get => settings.ServerURL;
        }

        /// <summary>
        /// Requests a refresh only when a non-empty URL and a non-zero port are both cached. For
        /// example, a URL with port 0 raises nothing.
        /// </summary>
        private void UpdateMountPointList()
        {
            if(!string.IsNullOrEmpty(serverURL) && serverPort != 0)
            { 
                AvailableMountPointListRequiresUpdate?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Copies the cached URL into settings only when the two differ. It then announces
        /// ServerURL and requests a refresh without checking the port.
        /// </summary>
        public void ServerURL_OnUnfocused(object sender, FocusEventArgs focusEventArgs)
        {
            if (settings.ServerURL == serverURL)
            {
                return;
            }

            settings.ServerURL = serverURL;
            settings.SaveSettings();
            OnPropertyChanged("ServerURL");
            AvailableMountPointListRequiresUpdate?.Invoke(this, EventArgs.Empty);
        }

        public ushort ServerPort
        {
            // A port of 0 is stored like any other value, but it keeps UpdateMountPointList from
            // requesting a refresh.
            set
            {
                if (value == serverPort)
                    return;
                serverPort = value;
                settings.ServerPort = serverPort;
                settings.SaveSettings();
                UpdateMountPointList();
            }
            get => settings.ServerPort;
        }
        
        /// <summary>
        /// Same pattern as ServerURL_OnUnfocused, applied to the cached port.
        /// </summary>
        public void ServerPort_OnUnfocused(object sender, FocusEventArgs focusEventArgs)
        {
            if (settings.ServerPort == serverPort)
            {
                return;
            }

            settings.ServerPort = serverPort;
            settings.SaveSettings();
            OnPropertyChanged("ServerPort");
            AvailableMountPointListRequiresUpdate?.Invoke(this, EventArgs.Empty);
        }

        public bool MountPointConfigurable => settings.MountPointConfigurable;

        public bool HasValidMountpoints => AvailableMountPoints.Count > 0;

        public ObservableCollection<MountPointRecord> AvailableMountPoints { get; set; }

        public MountPointRecord MountPoint        
        {
            set
            {
                if (LockMountPoint)
                {
                    return;
                }
                // Saves only when the value changes: null to non-null, or a stored record whose
                // Equals rejects the new value. Setting null over null stores nothing.
                if ((settings.MountPoint == null && value != null) || (settings.MountPoint != null && !settings.MountPoint.Equals(value)))
                {
                    settings.MountPoint = value;
                    settings.SaveSettings();
                }
                // Raised even when nothing was saved, so bound views read settings.MountPoint
                // again.
                OnPropertyChanged("MountPoint");
            }
            get => settings.MountPoint;
        }

        public string MountPointStatusText
        {
            set
            {
                if (mountPointStatusText == value)
                {
                    return;
                }
                mountPointStatusText = value;
                OnPropertyChanged("MountPointStatusText");
            }
            get => mountPointStatusText;
        }

        public List<ReferenceFrameHelper.ReferenceFrameExt> AvailableSourceReferenceFrames { get; set; }

        public bool ShowGNSSSourceReferenceFrameEpoch => settings.ShowGNSSSourceReferenceFrameEpoch;

        public bool IsReferenceFrameCustomEpochUsed
        {
            // Unlike GNSSSourceReferenceFrame, this setter changes settings without calling
            // SaveSettings itself.
            set
            {
                if (settings.IsReferenceFrameCustomEpochUsed == value)
                {
                    return;
                }
                settings.IsReferenceFrameCustomEpochUsed = value;
                OnPropertyChanged("IsReferenceFrameCustomEpochUsed");
            }
            get => settings.IsReferenceFrameCustomEpochUsed;
        }

        public ReferenceFrameHelper.ReferenceFrameExt GNSSSourceReferenceFrame
        {
            set
            {
                // Compared through the getter, that is, against the stored frame. The change is
                // announced before it is saved.
                if (GNSSSourceReferenceFrame == value)
                {
                    return;
                }
                settings.GNSSSourceReferenceFrame = value;
                OnPropertyChanged("GNSSSourceReferenceFrame");
                settings.SaveSettings();
            }
            get => settings.GNSSSourceReferenceFrame;
        }

        /// <summary>
        /// Clears the custom flag when the frame shows no epoch, and resets the text to the
        /// reference epoch whenever no custom epoch is in use. ShowGNSSSourceReferenceFrameEpoch is
        /// then re-announced because it is read from settings.
        /// </summary>
        public void GnssSourceIndexChanged()
        {
            if(!ShowGNSSSourceReferenceFrameEpoch)
            {
                IsReferenceFrameCustomEpochUsed = false;
            }

            if (!IsReferenceFrameCustomEpochUsed)
            {
                ResetSourceFrameEpoch();
            }

            OnPropertyChanged("ShowGNSSSourceReferenceFrameEpoch");
        }

        private void ResetSourceFrameEpoch()
        {
            // Returns early when the text already parses to the frame's reference epoch; a frame
            // without one compares against 0. Otherwise the text shows
            // settings.GetReferenceEpoch(), while the literal Reference is stored as the custom
            // epoch.
            if (double.TryParse(SourceFrameEpoch, out var epoch) &&
               (epoch == Epoch.GetReferenceEpoch(GNSSSourceReferenceFrame).GetValueOrDefault()))
            {
                return;
            }

            SourceFrameEpoch = settings.GetReferenceEpoch();
            SaveEpoch("Reference");
        }

        public string SourceFrameEpoch
        {
            set
            {
                if (sourceFrameEpoch == value)
                {
                    return;
                }
                sourceFrameEpoch = value;
                OnPropertyChanged("SourceFrameEpoch");
            }

            get => sourceFrameEpoch;
        }

        public bool SourceFrameEpochEnabled
        {
            set
            {
                if (sourceFrameEpochEnabled == value)
                {
                    return;
                }
                sourceFrameEpochEnabled = value;
                OnPropertyChanged("SourceFrameEpochEnabled");
            }

            get => sourceFrameEpochEnabled;
        }

        public void EpochTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckEpochValidity();
        }

        private void CheckEpochValidity()
        {
            // Bounds are the reference year plus or minus 10, formatted with "F" in the UI culture
            // for the range message. For a reference of 2010, the message shows 2000 and 2020 with
            // the culture's default decimals.
            var referenceEpochYear = GetReferenceEpochYear();
            var epochMinRange = (referenceEpochYear - 10).ToString("F", CultureInfo.CurrentUICulture);
            var epochMaxRange = (referenceEpochYear + 10).ToString("F", CultureInfo.CurrentUICulture);

            var errorFormat = StringExtensions.Translate("epochErrorFormat");
            var errorRange = string.Format(StringExtensions.Translate("epochErrorRange"), epochMinRange, epochMaxRange);

            // The label is cleared first, so input that passes every check ends with no message.
            EpochErrorLabel = string.Empty;

            // The keywords Reference and Current are accepted without parsing, and they turn the
            // custom flag off.
            if (SourceFrameEpoch == "Reference" || SourceFrameEpoch == "Current")
            {
                IsReferenceFrameCustomEpochUsed = false;
                return;
            }

            // Parsing uses the current culture. Text that does not parse is a red format error and
            // still counts as a custom epoch.
            if (!decimal.TryParse(SourceFrameEpoch, out var epoch))
            {
                EpochErrorLabelColor = Color.Red;
                EpochErrorLabel = errorFormat;
                IsReferenceFrameCustomEpochUsed = true;
            }
            else if (epoch >= 10000 || epoch < 1000)
            {
                // Values below 1000 or at least 10000, such as 999 or 10000, get the same red
                // format error.
                EpochErrorLabelColor = Color.Red;
                EpochErrorLabel = errorFormat;
                IsReferenceFrameCustomEpochUsed = true;
            }
            else if (epoch < referenceEpochYear - 10 || epoch > referenceEpochYear + 10)
            {
                // A well-formed value more than 10 years from the reference gets only an orange
                // warning. With a reference of 2010, 2025 warns while 2015 does not.
                EpochErrorLabelColor = Color.Orange;
                EpochErrorLabel = errorRange;
                IsReferenceFrameCustomEpochUsed = true;
            }
            else if (!IsReferenceFrameCustomEpochUsed && sourceFrameEpoch != settings.GetReferenceEpoch())
            {
                // An in-range value that differs from the reference epoch text turns the custom
                // flag on; this branch never turns it off.
                IsReferenceFrameCustomEpochUsed = true;
            }
        }

        private decimal GetReferenceEpochYear()
        {
            // Falls back to the current calendar year when the reference epoch text does not
            // parse.
            return decimal.TryParse(settings.GetReferenceEpoch(), out var refEpochYear) ? refEpochYear : DateTime.Now.Year;
        }

        public void EpochSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Switching on only enables editing. Switching off restores the reference epoch text,
            // disables editing, and stores Reference once construction has finished.
            if (e.Value)
            {
                SourceFrameEpochEnabled = true;
            }
            else
            {
                SourceFrameEpoch = settings.GetReferenceEpoch();
                SourceFrameEpochEnabled = false;
                if (initialized)
                {
                    SaveEpoch("Reference");
                }
            }
        }

        public void EpochUnfocused(object sender, FocusEventArgs e)
        {
            // The red format error is recognised by comparing the label with its translated text.
            // Otherwise, a parsable value is rewritten with two decimals, so 2015.5 becomes
            // 2015.50, and unparsable text such as a keyword is kept. On a format error, the
            // reference epoch is restored and the custom flag cleared. The resulting text is saved
            // in every case.
            if (EpochErrorLabel != StringExtensions.Translate("epochErrorFormat"))
            {
                if (float.TryParse(SourceFrameEpoch, out var epoch))
                {
                    SourceFrameEpoch = epoch.ToString("F2");
                }
            }
            else
            {
                SourceFrameEpoch = settings.GetReferenceEpoch();
                IsReferenceFrameCustomEpochUsed = false;
            }
            SaveEpoch(SourceFrameEpoch);
        }

        private void SaveEpoch(string epoch)
        {
            // Callers pass either the literal Reference or the edited epoch text.
            settings.CustomSourceReferenceFrameEpoch = epoch;
            settings.SaveSettings();
        }

        public string EpochErrorLabel
        {
            set
            {
                if (epochErrorLabel == value)
                {
                    return;
                }

                epochErrorLabel = value;
                // EpochErrorLabelVisible is re-announced together with the label because it is
                // derived from it.
                OnPropertyChanged("EpochErrorLabel");
                OnPropertyChanged("EpochErrorLabelVisible");
            }

            get => epochErrorLabel;
        }

        public bool EpochErrorLabelVisible => !string.IsNullOrEmpty(EpochErrorLabel);

        public Color EpochErrorLabelColor
        {
            set
            {
                if (epochErrorLabelColor == value)
                {
                    return;
                }
                epochErrorLabelColor = value;
                OnPropertyChanged("EpochErrorLabelColor");
            }
            get => epochErrorLabelColor;
        }

        public string ServerAccountName
        {
            set
            {
                // Account name and password follow the ServerURL pattern, but without trimming and
                // without any mount point refresh.
                if (value == serverAccountName) return;
                serverAccountName = value;
                settings.ServerAccountName = serverAccountName;
                settings.SaveSettings();
            }
            get => settings.ServerAccountName;
        }

        public void ServerAccount_OnUnfocused(object sender, FocusEventArgs focusEventArgs)
        {
            // Announces ServerAccountName only when the cached name had to be copied back into
            // settings.
            if (settings.ServerAccountName == serverAccountName)
            {
                return;
            }

            settings.ServerAccountName = serverAccountName;
            settings.SaveSettings();
            OnPropertyChanged("ServerAccountName");
        }

        public string ServerAccountPassword
        {
            set
            {
                if (value == serverAccountPassword) return;
                serverAccountPassword = value;
                settings.ServerAccountPassword = serverAccountPassword;
                settings.SaveSettings();
            }
            get => settings.ServerAccountPassword;
        }

        /// <summary>
        /// Same pattern as ServerAccount_OnUnfocused, applied to the password.
        /// </summary>
        public void ServerPassword_OnUnfocused(object sender, FocusEventArgs focusEventArgs)
        {
            if (settings.ServerAccountPassword == serverAccountPassword)
            {
                return;
            }

            settings.ServerAccountPassword = serverAccountPassword;
            settings.SaveSettings();
            OnPropertyChanged("ServerAccountPassword");
        }

        /// <summary>
        /// Name and description pair shown for each entry of PrimarySources.
        /// </summary>
        public class CorrectionSourceType
        {
            public string Name { set; get; }
            public string Description { set; get; }
        };
    }
}
