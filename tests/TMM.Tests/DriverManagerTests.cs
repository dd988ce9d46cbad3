/*
 * Tests the driver manager's licence gate and a mock receiver's session through the SDK's
 * interfaces. Register attaches NewDriver and LicenseException handlers before registering an
 * assembly, so whichever event the registration raises is captured and returned.
 * LicensedMockDriver hands in the licence first, and Connect opens a sensor whose simulator ticks
 * faster. The connection test fills blocking collections from event handlers, waits for the first
 * position and satellite update, then checks the state sequence after disconnecting. The class is
 * in the SimulatedReceiver collection, so it runs one test at a time with the other classes there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.SensorProperties;
using Xunit;

namespace TMM.Tests
{
	[Collection("SimulatedReceiver")]
	public class DriverManagerTests
	{
		/// <summary>
		/// Limit for each blocking TryTake below, so a missing first observation fails after 10
		/// seconds instead of hanging the run.
		/// </summary>
		internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		// Registers the assembly as TPSDKHelper.GetDriver does and returns what NewDriver or
		// LicenseException handed out.
		internal static (IDriver Driver, Exception LicenseError) Register(Assembly assembly, string appId)
		{
			var manager = new DriverManager(LicensingMode.AutomaticWithFallback, appId, null);
			IDriver driver = null;
			Exception licenseError = null;
			// The handlers are attached before RegisterDriverAssembly; if neither event fires,
			// both returned values stay null.
			manager.NewDriver += (sender, e) => driver = e.Driver;
			manager.LicenseException += (sender, e) => licenseError = e;
			manager.RegisterDriverAssembly(assembly);
			return (driver, licenseError);
		}

		// Connects a new sensor of the driver; its simulator ticks every 50 ms instead of 500 ms.
		internal static ISensor Connect(IDriver driver, List<ConnectionState> states = null)
		{
			var sensor = driver.CreateSensor();
			((MockSensor)sensor).Simulator.SetInstrumentTimer(50);
			// When states is null the handler does nothing, so callers that don't track states can
			// leave it out.
			sensor.ConnectionStateChanged += (sender, e) => states?.Add(e.ConnectionState);
			// BeginConnect and EndConnect run back to back, so Connect returns only once the
			// connection attempt has finished.
			sensor.EndConnect(sensor.BeginConnect(new ConnectionSettings(ConnectionType.Android, new List<IConnectionParameter>()), null));
			return sensor;
		}

		internal static IDriver LicensedMockDriver(string appId)
		{
			// Handing the licence in first lets registration raise NewDriver rather than
			// LicenseException, as the unlicensed test shows.
			DriverManager.HandInLicense(appId, "BrimetoMockGnss");
			return Register(typeof(MockDriver).Assembly, appId).Driver;
		}

		[Fact]
		public void ConnectedReceiverStreamsPositionsAndSatellitesUntilItDisconnects()
		{
			var driver = LicensedMockDriver("DriverManagerTests.Connect");
			var states = new List<ConnectionState>();
			var sensor = Connect(driver, states);
			// Events arrive on the simulator's side; the blocking collections let the test thread
			// wait for the first of each kind.
			var positions = new BlockingCollection<IObservationContainer>();
			var satellites = new BlockingCollection<ISatelliteContainer>();
			var positioning = sensor.GetInterface<ISsiPositioning>();
			var satelliteStream = sensor.GetInterface<ISsiSatellites>();
			positioning.NewPositioningObservations += (sender, e) => positions.Add(e.GetObservations());
			satelliteStream.SatellitesUpdate += (sender, e) => satellites.Add(e.SatelliteContainer);

			positioning.StartPositioning(new PositioningSettings());
			satelliteStream.EndStartSatelliteStreaming(satelliteStream.BeginStartSatelliteStreaming(null));

			Assert.True(positions.TryTake(out var observations, Timeout));
			Assert.True(observations.HasObservation<ICoordinateObservation>(ObservationType.Coordinate));
			Assert.True(observations.GetObservation<ISatellitesObservation>(ObservationType.Satellites).NumberOfSatellites > 0);
			Assert.True(satellites.TryTake(out var tracked, Timeout));
			Assert.NotNull(tracked.Satellites);

			sensor.EndDisconnect(sensor.BeginDisconnect(DisconnectMode.Default, null));
			// Exactly these three states in this order: a repeated or extra state change fails the
			// test.
			Assert.Equal(new[] { ConnectionState.Connecting, ConnectionState.Connected, ConnectionState.Closed }, states);
			Assert.Throws<NotConnectedException>(() => positioning.StartPositioning(new PositioningSettings()));
			driver.Dispose();
		}

		[Theory]
		[InlineData(null)]
		[InlineData("BrimetoCatalyst")]
		public void WithoutTheDriversLicenceRegisteringRaisesLicenseException(string heldLicenseName)
		{
			// The held licence name makes each case's app id distinct, so a licence handed in for
			// one case is not seen by another.
			var appId = "DriverManagerTests.Unlicensed." + heldLicenseName;
			if (heldLicenseName != null)
			{
				DriverManager.HandInLicense(appId, heldLicenseName);
			}

			var (driver, licenseError) = Register(typeof(MockDriver).Assembly, appId);

			// Registration fails even while a different driver's licence is held, and no driver is
			// handed out.
			Assert.Null(driver);
			Assert.IsType<LicenseException>(licenseError);
		}

		[Theory]
		[InlineData("Brimeto.Ssi.Driver.AndroidService.Driver.Catalyst.Android", "BrimetoCatalyst")]
		[InlineData("Brimeto.Ssi.Driver.CarpoBased.Driver.RSeries.Android", "BrimetoRSeries")]
		[InlineData("Brimeto.Ssi.Driver.CarpoBased.Driver.SP80.Android", "SpectraPrecisionGNSS")]
		public void DriverLoadedByTheAppsAssemblyNameReachesTheSimulatedReceiver(string assemblyName, string licenseName)
		{
			var appId = "DriverManagerTests." + licenseName;
			DriverManager.HandInLicense(appId, licenseName);
			// Loaded by assembly name, as the app does, rather than through a type reference.
			var assembly = Assembly.Load(assemblyName);

			var driver = Register(assembly, appId).Driver;

			// TPSDKHelper accepts only a driver whose type is in the assembly it registered.
			Assert.NotNull(assembly.GetType(driver.GetType().FullName));
			var sensor = Connect(driver);
			// Each of these drivers reports the mock sensor's name, so all of them reach the same
			// simulated receiver.
			Assert.Equal("Mock", sensor.GetInterface<ISsiSensorProperties>().GetProperty<ISensorNameProperty>().Value);
			driver.Dispose();
		}
	}
}
