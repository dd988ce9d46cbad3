/*
 * Publishes receiver positions as Android mock locations while sharing is switched on, and
 * supplies the Android side of the driver manager. Each position reaches MyPositionProcessor,
 * which always forwards it to a socket-server processor. When the sharing flag is set, it also
 * passes the position to PushMockLocation. That method lazily registers GPS and network test
 * providers, builds one Location per provider with the receiver's extra fields in a Bundle, and
 * hands the GPS location to the fused provider through a Google Play Services client. Whenever the
 * flag or the set of position processors changes, CheckMockLocationPublisherState tears both
 * channels down if publishing has stopped. The Play Services and fused clients are only touched
 * while holding googleApiAccessGuard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.Ssi;
using Brimeto.Licensing.V2;
using TMM.Model.Data.MockLocation;
using TMM.WebSocketServer;
using Xamarin.Forms;

using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Hardware;
using Android.Locations;
using Android.OS;

using AndroidX.Core.Content;
using Android.Webkit;
using Android.Provider;
using Android.App;

namespace TMM
{
    /// <summary>
    /// Only one instance may exist: the constructor throws if TPSDKHelper.Instance is already set,
    /// and otherwise registers itself there.
    /// </summary>
    class AndroidTPSDKHelper : TPSDKHelper
    {


        /// <summary>
        /// Derives from Java.Lang.Object so it can be handed to the Java callback APIs, and
        /// forwards every callback to the owning helper. It implements both the client and the
        /// internal callback interfaces, so the same object is accepted by the builder and by the
        /// Register/Unregister calls.
        /// </summary>
        class GoogleApiProxy : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks,
            Android.Gms.Common.Api.Internal.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, Android.Gms.Common.Api.Internal.IOnConnectionFailedListener
        {
            AndroidTPSDKHelper parent;
            public GoogleApiProxy(AndroidTPSDKHelper parent)
            {
                this.parent = parent;
            }

            public void OnConnected(Bundle connectionHint)
            {
                parent.OnConnected(connectionHint);
            }

            public void OnConnectionSuspended(int cause)
            {
                parent.OnConnectionSuspended(cause);
            }

            public void OnConnectionFailed(ConnectionResult result)
            {
                parent.OnConnectionFailed(result);
            }
        }

        /// <summary>
        /// The helper's own processor: PublishingMockLocations checks whether this exact instance
        /// is registered to decide whether mock locations are still being published.
        /// </summary>
        class MyPositionProcessor : IPositionProcessor
        {
            private readonly AndroidTPSDKHelper androidTpsdkHelper;
            private readonly SocketServerPositionProcessor socketServer;

            public MyPositionProcessor(AndroidTPSDKHelper androidTpsdkHelper)
            {
                this.androidTpsdkHelper = androidTpsdkHelper;
                socketServer = new SocketServerPositionProcessor();
            }

            public string AppID()
            {
                return "YOUR_APP_ID";
            }

            public void ProcessPosition(Position pos)
            {
                socketServer.ProcessPosition(pos);
                // Reads the helper's private sharing flag directly, so turning sharing off stops
                // pushes on the next position, even before teardown.
                if (androidTpsdkHelper.mockLocationShareUiState)
                {
                    androidTpsdkHelper.PushMockLocation(pos);
                }
            }

            public void Cleanup()
            {
                socketServer.Cleanup();
            }

        }

        Brimeto.Ssi.DriverManagement.DriverManager driverManager;
        readonly GoogleApiProxy googleApiProxy;
        readonly object googleApiAccessGuard = new object();
        readonly IPositionProcessor tmmLocationProcessor;
        LocationManager locationManager;
        GoogleApiClient googleApiClient;
        FusedLocationProviderClient client;

        /// <summary>
        /// Set only through SetMockLocationShareState; publishing also requires
        /// tmmLocationProcessor to be registered.
        /// </summary>
        private bool mockLocationShareUiState = false;

        static AndroidTPSDKHelper()
        {
            // We need to load those ourselves until the Portable TPSDK is capable to do that.
            Java.Lang.Runtime.GetRuntime().LoadLibrary("c++_shared");
            Java.Lang.Runtime.GetRuntime().LoadLibrary("ITRFTransformer");

        }

        public AndroidTPSDKHelper(ApplicationModel appModel)
            : base(appModel)
        {
            if (TPSDKHelper.Instance != null) { throw new InvalidProgramException(); }
            TPSDKHelper.Instance = this; // self

            // Sets the static driver log path before the driver manager below is constructed.
            UpdateLogSetting();
            driverManager = new Brimeto.Ssi.DriverManagement.DriverManager(Brimeto.Ssi.LicensingMode.AutomaticWithFallback, "YOUR_APP_ID", OSSpecific_Android.Context);
            googleApiProxy = new GoogleApiProxy(this);
            tmmLocationProcessor = new MyPositionProcessor(this);
        }

        public override void SetMockLocationShareState(bool shouldShare)
        {
            LOG.I("Changing mock location sharing to: " + (shouldShare ? "shared" : "disabled"));
            mockLocationShareUiState = shouldShare;
            // Turning sharing off tears down both channels here; turning it on starts nothing,
            // because the providers and client are created lazily on the first valid pushed
            // position.
            CheckMockLocationPublisherState();
            if (mockLocationShareUiState)
            {
                // The keep-alive service follows the flag, started when sharing is on and stopped
                // when off.
                DependencyService.Get<IOsSpecific>().StartMockLocationKeepAliveService();
            }
            else
            {
                DependencyService.Get<IOsSpecific>().StopMockLocationKeepAliveService();
            }
        }

        public bool GetMockLocationShareState()
        {
            return mockLocationShareUiState;
        }

        /// <summary>
        /// Only ever stops things: when not publishing, it switches off fused mock mode and removes
        /// the test providers; when publishing, it leaves the current state alone.
        /// </summary>
        private void CheckMockLocationPublisherState()
        {
            if (!PublishingMockLocations())
            {
                StopGooglePlayServicesApi();
                StopLocationManager();
            }
        }

        public override IPositionProcessor TMMLocationProcessor => tmmLocationProcessor;

        private bool PublishingMockLocations()
        {
            // Both conditions are needed; for example, the flag is true but the processor has been
            // removed, so this returns false and the next check tears everything down.
            return mockLocationShareUiState && HasPositionProcessor(tmmLocationProcessor);
        }

        /// <summary>
        /// Each change to the processor set re-evaluates publishing, so removing
        /// tmmLocationProcessor stops mock output.
        /// </summary>
        public override void AddPositionProcessor(IPositionProcessor newProcessor)
        {
            base.AddPositionProcessor(newProcessor);
            CheckMockLocationPublisherState();
        }

        public override void RemovePositionProcessor(IPositionProcessor newProcessor)
        {
            base.RemovePositionProcessor(newProcessor);
            CheckMockLocationPublisherState();
        }

        public override void RemoveAllPositionProcessors()
        {
            base.RemoveAllPositionProcessors();
            CheckMockLocationPublisherState();
        }

        /// <summary>
        /// The Play Services client is built once and reused across stop/start cycles; later calls
        /// only reconnect it. Build or connect failures are logged and swallowed, leaving
        /// SetLocation to skip fused pushes until a connection exists.
        /// </summary>
        private void StartGooglePlayServicesApi()
        {
            lock (googleApiAccessGuard)
            {
                if (googleApiClient == null)
                {
                    try
                    {
                        var builder = new GoogleApiClient.Builder(OSSpecific_Android.Context);
                        builder.AddApi(LocationServices.API);
                        builder.AddConnectionCallbacks(googleApiProxy);
                        builder.AddOnConnectionFailedListener(googleApiProxy);
                        googleApiClient = builder.Build();
                    }
                    catch (Exception e)
                    {
                        LOG.E("Google Play Service", e);
                        return;
                    }
                }
                if (!googleApiClient.IsConnected)
                {
                    try
                    {
                        // Listeners are registered again before each connect because
                        // StopGooglePlayServicesApi unregisters them on disconnect.
                        googleApiClient.RegisterConnectionFailedListener(googleApiProxy);
                        googleApiClient.RegisterConnectionCallbacks(googleApiProxy);
                        // Connecting completes asynchronously; OnConnected only logs, and
                        // positions pushed before then are dropped by SetLocation.
                        googleApiClient.Connect();
                    }
                    catch (Exception e)
                    {
                        LOG.E("Goole Play Services connect", e);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The fused client's mock mode is switched off and the client dropped even when the API
        /// client is not connected, so the next SetLocation recreates it and re-enables mock mode.
        /// The API client object itself is kept for reuse.
        /// </summary>
        private void StopGooglePlayServicesApi()
        {
            lock (googleApiAccessGuard)
            {
                client?.SetMockMode(false);
                client = null;
                if (googleApiClient == null || !googleApiClient.IsConnected)
                {
                    return;
                }

                try
                {
                    googleApiClient.UnregisterConnectionFailedListener(googleApiProxy);
                    googleApiClient.UnregisterConnectionCallbacks(googleApiProxy);
                    googleApiClient.Disconnect();
                }
                catch (Exception e)
                {
                    LOG.E("Goole Play Services disconnect", e);
                    return;
                }
            }
        }

        /// <summary>
        /// The three connection callbacks only log; connection state is read from
        /// googleApiClient.IsConnected where needed.
        /// </summary>
        public void OnConnectionSuspended(int cause)
        {
            LOG.I("[Google Play Services Location Provider] Suspended with cause: " + cause);
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            LOG.I("[Google Play Services Location Provider] Failed to connect with result: " + result);
        }

        public void OnConnected(Bundle connectionHint)
        {
            LOG.I("[Google Play Services Location Provider] Connected with hint: " + connectionHint);
        }

        /// <summary>
        /// Drops the location until the client is connected. The fused client is created and
        /// switched to mock mode on the first push with permission granted, and is kept until
        /// StopGooglePlayServicesApi switches mock mode off.
        /// </summary>
        private void SetLocation(Android.Locations.Location location)
        {
            lock (googleApiAccessGuard)
            {
                try
                {
                    if (googleApiClient == null || !googleApiClient.IsConnected)
                    {
                        return;
                    }

                    // https://developers.google.com/android/reference/com/google/android/gms/location/FusedLocationProviderApi#setMockLocation(android.location.Location):
                    // NOTE: This needs the ACCESS_FINE_LOCATION Permission! (although we already use a location provider internally)
                    if (ContextCompat.CheckSelfPermission(OSSpecific_Android.Context, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
                    {
                        if (client == null)
                        {
                            client = LocationServices.GetFusedLocationProviderClient(OSSpecific_Android.Context);
                            client.SetMockMode(true);
                        }
                        // Only the GPS-provider location is sent to the fused provider; the
                        // network one goes to the LocationManager test provider alone.
                        client.SetMockLocation(location);
                    }
                    else
                    {
                        LOG.I("GPS Location Permission denied");
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a mock-mode or permission error from the platform, is
                    // logged and this position is dropped.
                    LOG.E("Google Location push position", e);
                    return;
                }
            }
        }

        /// <summary>
        /// Idempotent while locationManager is set. If registering either test provider throws, the
        /// field is reset to null, so PushMockLocation returns early and the next push retries the
        /// whole setup.
        /// </summary>
        private void StartLocationManager()
        {
            if (locationManager != null)
            {
                return;
            }
            locationManager = (LocationManager)OSSpecific_Android.Context.GetSystemService(Android.Content.Context.LocationService);

            // add the test providers for GPS and Network locations

            try
            {
                EnableProvider(LocationManager.GpsProvider);
                EnableProvider(LocationManager.NetworkProvider);
            }
            catch (Exception e)
            {
                LOG.E("Adding Mock Location", e);
                locationManager = null;
                return;
            }
        }

        private void EnableProvider(string locationProvider)
        {
#pragma warning disable CS0618 // deprecated constructor in the android api
            // Arguments in order: requires network, satellite, cell, has monetary cost (all
            // false); supports altitude, speed, bearing (all true); then power requirement and
            // accuracy class.
            locationManager.AddTestProvider(
                              locationProvider, false, false,
                                    false, false, true, true, true,
                                    Power.Low, SensorStatus.AccuracyMedium);
#pragma warning restore CS0618 // Type or member is obsolete

            locationManager.SetTestProviderEnabled(locationProvider, true);
        }

        /// <summary>
        /// Removes both test providers; the reference is cleared only after both removals succeed,
        /// otherwise the error is logged.
        /// </summary>
        private void StopLocationManager()
        {
            if (locationManager == null)
            {
                return;
            }

            try
            {
                locationManager.RemoveTestProvider(LocationManager.GpsProvider);
                locationManager.RemoveTestProvider(LocationManager.NetworkProvider);
                locationManager = null;
            }
            catch (Exception e)
            {
                LOG.E("remove Mock Location", e);
            }
        }

        /// <summary>
        /// Order matters: invalid positions are dropped first, then both channels are started, and
        /// pushing stops if the test providers could not be set up. The fused push happens only
        /// after both test-provider pushes succeed.
        /// </summary>
        private void PushMockLocation(Position position)
        {
            if (!position.IsValid())
            {
                return;
            }

            StartLocationManager();
            StartGooglePlayServicesApi();

            if (locationManager == null)
            {
                return;
            }

            // The GPS location is kept in its own variable so the same object can be passed to the
            // fused provider after the loop.
            var gpsLocation = CreateMockLocation(position, LocationManager.GpsProvider);
            var locations = new List<Android.Locations.Location>
            {
                gpsLocation,
                CreateMockLocation(position, LocationManager.NetworkProvider)
            };

            try
            {
                foreach (var location in locations)
                {
                    // Each location is sent to the test provider named in its own Provider
                    // property, so GPS and network get their matching copies.
                    locationManager.SetTestProviderLocation(location.Provider, location);
                }
            }
            catch (Exception e)
            {
                LOG.E("Mock Locations", e);
                return;
            }

            SetLocation(gpsLocation);
        }

        /// <summary>
        /// Converts the position through PointLocation and copies its fields onto a Location for
        /// the given provider. Receiver details go into Extras under the names from
        /// PointLocation.GetSerializationName. Battery, Undulation and MslHeight are added only
        /// when they have a value, so a consumer sees a missing key rather than a default.
        /// </summary>
        private static Android.Locations.Location CreateMockLocation(Position position, string locationProvider)
        {
            var pointLocation = PointLocation.BuildFromPositionUpdate(position);
            var retLocation = new Android.Locations.Location(locationProvider)
            {
                Latitude = pointLocation.Latitude,
                Longitude = pointLocation.Longitude,
                Altitude = pointLocation.Altitude,
                Speed = pointLocation.Speed,
                Bearing = pointLocation.Bearing,
                Accuracy = pointLocation.Accuracy,
            };

            // VerticalAccuracyMeters exists on Location only from API level 26.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                retLocation.VerticalAccuracyMeters = pointLocation.VerticalAccuracyMeters;
            }

            var extras = new Bundle();
            extras.PutInt(PointLocation.GetSerializationName(nameof(pointLocation.Satellites)), pointLocation.Satellites);
            extras.PutInt(PointLocation.GetSerializationName(nameof(pointLocation.TotalSatellitesInView)), pointLocation.TotalSatellitesInView);
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.Pdop)), pointLocation.Pdop);
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.Hdop)), pointLocation.Hdop);
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.Vdop)), pointLocation.Vdop);
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.DiffAge)), pointLocation.DiffAge);
            extras.PutInt(PointLocation.GetSerializationName(nameof(pointLocation.DiffStatus)), pointLocation.DiffStatus);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.DiffId)), pointLocation.DiffId);
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.Vrms)), pointLocation.Vrms);
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.Hrms)), pointLocation.Hrms);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.ReceiverModel)), pointLocation.ReceiverModel);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.MockProvider)), pointLocation.MockProvider);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.AppVersion)), pointLocation.AppVersion);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.GeoidModel)), pointLocation.GeoidModel);
            if (pointLocation.Battery.HasValue)
            {
                extras.PutInt(PointLocation.GetSerializationName(nameof(pointLocation.Battery)), pointLocation.Battery.Value);
            }
            if (pointLocation.Undulation.HasValue)
            {
                extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.Undulation)), pointLocation.Undulation.Value);
            }
            if (pointLocation.MslHeight.HasValue)
            {
                extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.MslHeight)), pointLocation.MslHeight.Value);
            }
            extras.PutFloat(PointLocation.GetSerializationName(nameof(pointLocation.UtcTime)), pointLocation.UtcTime);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.GpsTimeStamp)), pointLocation.GpsTimeStamp);
            extras.PutString(PointLocation.GetSerializationName(nameof(pointLocation.UtcTimeStamp)), pointLocation.UtcTimeStamp);
            // The satellite arrays are parallel: index i of each array describes the same
            // satellite, and satellitesView holds the array length.
            extras.PutInt("satellitesView", pointLocation.SatellitesView.Count);
            extras.PutIntArray("satellitesId", pointLocation.SatellitesView.Select(x => x.Id).ToArray());
            extras.PutIntArray("satellitesElv", pointLocation.SatellitesView.Select(x => x.Elv).ToArray());
            extras.PutIntArray("satellitesAzm", pointLocation.SatellitesView.Select(x => x.Azm).ToArray());
            extras.PutIntArray("satellitesSnr", pointLocation.SatellitesView.Select(x => x.Snr).ToArray());
            extras.PutIntArray("satellitesType", pointLocation.SatellitesView.Select(x => x.Type).ToArray());
            extras.PutBooleanArray("satellitesUse", pointLocation.SatellitesView.Select(x => x.Use).ToArray());
            extras.PutInt(PointLocation.GetSerializationName(nameof(pointLocation.SubscriptionType)), pointLocation.SubscriptionType);
            retLocation.Extras = extras;
            // Milliseconds since the Unix epoch in UTC; for example, a time 1.5 seconds after the
            // epoch gives 1500.
            retLocation.Time = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            retLocation.ElapsedRealtimeNanos = Java.Lang.JavaSystem.NanoTime();
            return retLocation;
        }

        /// <summary>
        /// From API 23 this checks whether this app is the selected mock-location app through the
        /// mock_location app-op for its own uid and package. Below 23 it reads the global secure
        /// setting instead, where 1 means enabled. Any exception yields false.
        /// </summary>
        public override bool IsMockLocationSetup()
        {
            var isMockLocationSetup = false;
            try
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                {
                    isMockLocationSetup = ((Android.App.AppOpsManager)OSSpecific_Android.Context.GetSystemService(Android.Content.Context.AppOpsService)).CheckOp("android:mock_location", Process.MyUid(), OSSpecific_Android.Context.PackageName) == Android.App.AppOpsManagerMode.Allowed;
                }
                else
                {
#pragma warning disable CS0618 // deprecated in the android api
                    isMockLocationSetup = Android.Provider.Settings.Secure.GetInt(OSSpecific_Android.Context.ContentResolver, Android.Provider.Settings.Secure.MockLocation, 0) == 1;
#pragma warning restore CS0618
                }
            }
            catch (Exception)
            {
            }

            return isMockLocationSetup;
        }

        protected override void SetBrimetoUserInDriverManager(IBrimetoUser user)
        {
            // A null user clears the driver manager's user by passing an empty string.
            driverManager.SetBrimetoUser(user != null ? user.TID : "");
        }

        /// <summary>
        /// An empty path turns driver logging off; otherwise logs go to the TPSDKLogs folder.
        /// </summary>
        protected override void UpdateLogSetting()
        {
            if (appModel.Settings.TpsdkLogging)
            {
                Brimeto.Ssi.DriverManagement.DriverManager.DriverLogFilePath = GetTpsdkLogFilePath();
            }
            else
            {
                Brimeto.Ssi.DriverManagement.DriverManager.DriverLogFilePath = System.String.Empty;
            }
        }

        /// <summary>
        /// Returns the path and creates the directory on each call; creating it when it already
        /// exists has no effect.
        /// </summary>
        public static string GetTpsdkLogFilePath()
        {
            // NOTE: this used to be /sdcard/TMM/. We moved it to '<StorageLocation>/TMM/' and also added this subfolder.
            var s = System.IO.Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, "TPSDKLogs");
            System.IO.Directory.CreateDirectory(s);
            return s;
        }


        protected override IDriver GetDriver(InstrumentType instrumentType)
        {
            // Loads the driver assembly by the name chosen for the instrument type, then hands it
            // and the driver manager to the base overload.
            var driverAssembly = Assembly.Load(GetDriverAssemblyName(instrumentType));
            return GetDriver(driverAssembly, driverManager);
        }

        private string GetDriverAssemblyName(InstrumentType instrumentType)
        {
            switch (instrumentType)
            {
                case InstrumentType.CatalystDA1:
                    return "Brimeto.Ssi.Driver.AndroidService.Driver.Catalyst.Android";

                //NOTE: EM-100 is abstracted behind the R Series Rover Driver. There is no specific version of this driver.
                case InstrumentType.EM100:
                // EM100 falls through to the R Series assembly; any other instrument type gets an
                // empty name.
                case InstrumentType.RSeries:
                    return "Brimeto.Ssi.Driver.CarpoBased.Driver.RSeries.Android";
                case InstrumentType.SpSeriesSerial:
                    return "Brimeto.Ssi.Driver.CarpoBased.Driver.SP80.Android";
                default:
                    return "";
            }
        }
    }
}
