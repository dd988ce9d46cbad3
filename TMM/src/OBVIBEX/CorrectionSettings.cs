/*
 * View-model for the internet correction settings. Each bindable setter ignores an unchanged
 * value; otherwise it stores the value, usually raises PropertyChanged, and marks the object
 * dirty. LoadSettings copies the stored InternetCorrectionDefn for the current account into the
 * fields. SaveSettings writes them back only when dirty: it stops all GPS, reloads the stored
 * definition, overwrites the edited values, saves, and asks the AppController to sync legacy
 * files.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using TMM.Annotations;
using TMM.Model.Data;
using Xamarin.Forms;
using TMM;

namespace OBVIBEX
{
    public class CorrectionSettings : INotifyPropertyChanged
    {
        private readonly Settings _settings;
        private bool useLocalCorrections;
        private string protocol;
        private string serverUrl;
        private UInt16 serverPort;
        private ReferenceFrameHelper.ReferenceFrameExt gnssSourceReferenceFrame;
        private String serverAccountName;
        private String serverAccountPassword;
        private bool isDirty;
        private ReferenceFrameHelper.ReferenceFrameExt gnssTargetReferenceFrame;
        /// <summary>
        /// A public field, so assigning it raises no notification and does not mark the object
        /// dirty.
        /// </summary>
        public Epoch GNSSTargetReferenceFrameEpoch;
        private String geoidGridfilePath;
        private MountPointRecord mountPoint;
        private Epoch gnssSourceReferenceFrameEpoch;

        private bool isReferenceFrameCustomEpochUsed;
        private String customSourceReferenceFrameEpoch;

        public Settings Settings
        {
            get
            {
                return _settings;
            }
        }

        public bool UseLocalCorrections
        {
            get { return this.useLocalCorrections; }
            set
            {
                if (value == this.useLocalCorrections) { return; }

                this.useLocalCorrections = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        public String Protocol
        {
            get
            {
                return protocol;
            }
            set
            {
                if (value == protocol) { return; }

                protocol = value;
                OnPropertyChanged();
                // MountPointConfigurable is derived from the protocol, so it is notified as well.
                OnPropertyChanged("MountPointConfigurable");
                this.IsDirty = true;
            }
        }

        public String ServerURL
        {
            get
            {
                return serverUrl;
            }
            set
            {
                if (value == serverUrl) { return; }

                serverUrl = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        public UInt16 ServerPort
        {
            get
            {
                return serverPort;
            }
            set
            {
                if (value == serverPort) { return; }

                serverPort = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        public bool MountPointConfigurable
        {
            get
            {
                // Only the NTRIP protocol allows a mount point to be chosen.
                return protocol == InternetCorrectionDefn.PROTOCOL_NTRIP;
            }
        }

        public MountPointRecord MountPoint
        {
            get
            {
                return mountPoint;
            }
            set
            {
                // Records are compared by MountPointName only, so two nulls count as equal. This
                // setter raises no PropertyChanged.
                if (value?.MountPointName == mountPoint?.MountPointName) { return; }

                mountPoint = value;
                this.IsDirty = true;
            }
        }

        public String GNSSSourceReferenceFrameEpoch
        {
            get
            {
                // Don't display Epoch, if it's same as reference
                return this.gnssSourceReferenceFrameEpoch.ToDisplayString(this.gnssSourceReferenceFrame);
            }
        }

        public bool ShowGNSSSourceReferenceFrameEpoch
        {
            get
            {
                // Hidden only for AutoSelection and shown for any explicit frame.
                return gnssSourceReferenceFrame != ReferenceFrameHelper.ReferenceFrameExt.AutoSelection;
            }
        }

        /// <summary>
        /// Formats the generic reference epoch for the current source frame, unlike the stored
        /// epoch shown by GNSSSourceReferenceFrameEpoch.
        /// </summary>
        public String GetReferenceEpoch()
        {
            return Epoch.BuildReference().ToDisplayString(this.gnssSourceReferenceFrame);
        }


        public ReferenceFrameHelper.ReferenceFrameExt GNSSSourceReferenceFrame
        {
            get
            {
                return gnssSourceReferenceFrame;
            }
            set
            {
                if (value == gnssSourceReferenceFrame) { return; }

                gnssSourceReferenceFrame = value;
                OnPropertyChanged();
                // Both epoch properties depend on the source frame, so their bindings are
                // refreshed as well.
                OnPropertyChanged("GNSSSourceReferenceFrameEpoch");
                OnPropertyChanged("ShowGNSSSourceReferenceFrameEpoch");
                this.IsDirty = true;
            }
        }

        public String ServerAccountName
        {
            get
            {
                return serverAccountName;
            }
            set
            {
                if (value == serverAccountName) { return; }

                serverAccountName = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        public String ServerAccountPassword
        {
            get
            {
                return serverAccountPassword;
            }
            set
            {
                if (value == serverAccountPassword) { return; }

                serverAccountPassword = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// This constructor will load the correction data
        /// from the system. It is meant to be used once.
        /// After the object has been modified and all
        /// calls are complete -- discard it.
        /// </summary>
        /// <param name="settings"></param>
        public CorrectionSettings(Settings settings)
        {
            _settings = settings;

            // Fields keep their default values until LoadSettings runs.
            this.IsDirty = false;
        }

        public bool IsDirty
        {
            get { return this.isDirty; }
            set
            {
                if (value == this.isDirty) { return; }

                this.isDirty = value;
                OnPropertyChanged();
            }
        }

        public String CorrectionType
        {
            get
            {
                // The label depends only on the instrument's license flag; each branch returns a
                // translated resource key.
                if (_settings.InstrumentUsesCatalystLicense)
                    return "useCorrectionHub".Translate();
                else
                    return "useRTXCorrection".Translate();
            }
        }

        public bool IsSBASEnabled
        {
            get
            {
                // Always true, and SaveSettings stores this value.
                return true;
            }
        }

        public ReferenceFrameHelper.ReferenceFrameExt GNSSTargetReferenceFrame
        {
            get { return this.gnssTargetReferenceFrame; }
            set
            {
                if (value == this.gnssTargetReferenceFrame) { return; }

                this.gnssTargetReferenceFrame = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        public String GeoidGridfilePath
        {
            get { return this.geoidGridfilePath; }
            set
            {
                if (value == this.geoidGridfilePath) { return; }

                this.geoidGridfilePath = value;
                OnPropertyChanged();
                this.IsDirty = true;
            }
        }

        public void UpdateCorrectionType(InstrumentType currentInstrumentType)
        {
            // Local corrections are on for every instrument type except External. The setter marks
            // the object dirty only if the value changes.
            UseLocalCorrections = currentInstrumentType != InstrumentType.External;
            OnPropertyChanged("CorrectionType");
        }

        public bool IsReferenceFrameCustomEpochUsed
        {
            get
            {
                return isReferenceFrameCustomEpochUsed;
            }

            set
            {
                // This setter and CustomSourceReferenceFrameEpoch mark the object dirty but raise
                // no PropertyChanged.
                if (value == isReferenceFrameCustomEpochUsed) { return; }

                isReferenceFrameCustomEpochUsed = value;
                this.IsDirty = true;
            }
        }

        public String CustomSourceReferenceFrameEpoch
        {
            get
            {
                return this.customSourceReferenceFrameEpoch;
            }

            set
            {
                if (this.customSourceReferenceFrameEpoch == value) { return; }

                this.customSourceReferenceFrameEpoch = value;
                this.IsDirty = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Load/Save

        /// <summary>
        /// Some values are assigned to fields directly, with no notification and no dirty flag.
        /// Others go through setters, which notify and set IsDirty, and that flag is cleared again
        /// afterwards.
        /// </summary>
        public void LoadSettings()
        {
            var settings = new InternetCorrectionDefn();
            settings.Load(DependencyService.Get<ApplicationModel>().CurrentUserAccount);
            this.useLocalCorrections = settings.Enabled;
            this.serverUrl = settings.URL;
            this.serverPort = settings.Port;
            this.protocol = settings.Protocol;
            this.MountPoint = settings.MountPoint;
            this.gnssSourceReferenceFrame = settings.SourceReferenceFrame;
            this.gnssSourceReferenceFrameEpoch = settings.SourceReferenceFrameEpoch;
            // The epoch field was set directly, so its display property is refreshed by hand.
            OnPropertyChanged("GNSSSourceReferenceFrameEpoch");
            this.serverAccountName = settings.Account;
            this.serverAccountPassword = settings.Password;
            this.GNSSTargetReferenceFrame = settings.TargetReferenceFrame;
            this.GNSSTargetReferenceFrameEpoch = settings.TargetReferenceFrameEpoch;
            this.GeoidGridfilePath = settings.GeoidGridfilePath;
            this.IsReferenceFrameCustomEpochUsed = !settings.SourceReferenceFrameEpoch.IsReference;
            this.CustomSourceReferenceFrameEpoch = settings.SourceReferenceFrameEpoch.ToDisplayString(settings.SourceReferenceFrame);

            this.IsDirty = false;

            // Runs after IsDirty is cleared. A source of ITRF2014 with a current target epoch
            // switches the target to ITRF2014_current through the setter, so a load can leave the
            // object dirty.
            if (GNSSSourceReferenceFrame == ReferenceFrameHelper.ReferenceFrameExt.ITRF2014 &&
                GNSSTargetReferenceFrameEpoch != null &&
                GNSSTargetReferenceFrameEpoch.IsCurrent)
            {
                GNSSTargetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.ITRF2014_current;
            }
        }

        public void SaveSettings()
        {
            if (!this.IsDirty)
            {
                return;
            }

            // All GPS is stopped before the stored definition changes.
            DependencyService.Get<AppController>().StopAllGPS();

            Account acc = DependencyService.Get<ApplicationModel>().CurrentUserAccount;

            // Loaded first so the stored geoid is kept: the geoid view saves its choice on its own,
            // and this copy may hold an older one.
            var settings = new InternetCorrectionDefn();
            settings.Load(acc);

            settings.Enabled = useLocalCorrections;
            settings.URL = serverUrl;
            settings.Port = serverPort;
            settings.Protocol = protocol;
            settings.MountPoint = MountPoint;
            settings.SourceReferenceFrame = gnssSourceReferenceFrame;

            // It's possible to pick a custom non referance Epoch even while Automatic SourceReference is selected
            Epoch epoch = Epoch.BuildfromUserInput(this.CustomSourceReferenceFrameEpoch, Epoch.GetReferenceEpoch(this.gnssSourceReferenceFrame));

            // Built from the custom epoch text together with the reference epoch of the current
            // source frame.
            settings.SourceReferenceFrameEpoch = epoch;

            settings.Account = serverAccountName;
            settings.Password = serverAccountPassword;
            settings.IsSbasEnabled = IsSBASEnabled;
            settings.TargetReferenceFrame = GNSSTargetReferenceFrame;
            settings.TargetReferenceFrameEpoch = GNSSTargetReferenceFrameEpoch;
            // The geoid is always marked as used, whatever was loaded.
            settings.IsGeoidUsed = true;

            settings.Save(acc);

            this.IsDirty = false;

            // Runs only after a successful Save and the dirty reset.
            DependencyService.Get<AppController>().SyncLegacyFiles();
        }

        #endregion
    }
}
