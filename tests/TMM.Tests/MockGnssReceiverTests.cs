/*
 * Runs a licensed mock GNSS driver through its SSI interfaces: positioning, RTK survey, NMEA
 * output, option codes and the satellite mask. xUnit builds a new instance for each test, so every
 * test gets its own driver and connected sensor, and Dispose releases the driver afterwards.
 * Position observations come in through an event and are queued. NextPosition takes them off the
 * queue with a timeout and throws away any that do not match, so each test waits for the state it
 * expects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Xunit;

namespace TMM.Tests
{
	/// <summary>
	/// Tests in one xUnit collection do not run at the same time, so only one test uses the mock
	/// receiver at once.
	/// </summary>
	[Collection("SimulatedReceiver")]
	public class MockGnssReceiverTests : IDisposable
	{
		readonly IDriver driver = DriverManagerTests.LicensedMockDriver("MockGnssReceiverTests");
		readonly ISensor sensor;
		/// <summary>
		/// The positioning event fills this queue on the driver's thread, and the test thread takes
		/// from it; TryTake lets a wait end after a timeout.
		/// </summary>
		readonly BlockingCollection<IObservationContainer> positions = new BlockingCollection<IObservationContainer>();

		public MockGnssReceiverTests()
		{
			sensor = DriverManagerTests.Connect(driver);
		}

		public void Dispose()
		{
			driver.Dispose();
		}

		void StartPositioning()
		{
			var positioning = sensor.GetInterface<ISsiPositioning>();
			// The handler is attached before positioning starts, so the first observations are not
			// lost.
			positioning.NewPositioningObservations += (sender, e) => positions.Add(e.GetObservations());
			positioning.StartPositioning(new PositioningSettings());
		}

		// The next position that matches, failing after the timeout.
		IObservationContainer NextPosition(Func<IObservationContainer, bool> match)
		{
			IObservationContainer observations;
			do
			{
				// A false from TryTake means nothing came within the timeout and the test fails;
				// an observation that does not match is dropped for good.
				Assert.True(positions.TryTake(out observations, DriverManagerTests.Timeout));
			}
			while (!match(observations));
			return observations;
		}

		static SolutionType Solution(IObservationContainer observations)
		{
			return observations.GetObservation<ISolutionTypeObservation>(ObservationType.SolutionType).SolutionType;
		}

		static double Precision(IObservationContainer observations)
		{
			return observations.GetObservation<IPrecisionObservation>(ObservationType.Precision).HorizontalPrecision;
		}

		[Fact]
		public void ReportsCodeSolutionsUntilAnRtkSurveyRunsThenFixedRtkAtCentimetres()
		{
			StartPositioning();
			// The first position of any kind must already be a code solution.
			var code = NextPosition(p => true);
			Assert.Equal(SolutionType.Code, Solution(code));
			Assert.InRange(Precision(code), 0.5, 2.5);

			var rtk = sensor.GetInterface<ISsiRtkSurvey>();
			var source = (CorrectionDataSourceNTRIPSettings)rtk.CreateCorrectionDataSource(CorrectionDataSourceType.NTRIPType);
			var settings = new SurveySettings(rtk.CreateLinkParameter(LinkParameterType.InternalInternetSettingsType), source,
				new List<IRtkFeature>(), null, null);
			// End is called at once on Begin's result, so the survey has finished starting before
			// its state is checked.
			rtk.EndStartSurvey(rtk.BeginStartSurvey(settings, null));

			Assert.Equal(SurveyState.Started, rtk.SurveyState);
			// The test never set a mount point, so "IGS" must have been filled in when the survey
			// started.
			Assert.Equal("IGS", source.MountPoint);
			// Code positions still in the queue are skipped until the first fixed RTK one arrives.
			var fixedRtk = NextPosition(p => Solution(p) == SolutionType.RTKFixed);
			Assert.InRange(Precision(fixedRtk), 0.05, 0.1);

			rtk.EndEndSurvey(rtk.BeginEndSurvey(null));
			Assert.Equal(SurveyState.Stopped, rtk.SurveyState);
			// Once the survey ends, the solution must drop back to code within the timeout.
			NextPosition(p => Solution(p) == SolutionType.Code);
		}

		[Fact]
		public void NmeaOutputOffersThreeBluetoothAndTwoSerialPorts()
		{
			var nmea = sensor.GetInterface<ISsiNmeaOutputBeta>();

			Assert.Equal(new[] { NmeaDevicePort.BluetoothOne, NmeaDevicePort.BluetoothTwo, NmeaDevicePort.BluetoothThree,
				NmeaDevicePort.SerialOne, NmeaDevicePort.SerialTwo }, nmea.ListSupportedNmeaDevicePort());
			var settings = nmea.CreateNmeaOutputSettings(NmeaDevicePort.SerialTwo);
			settings.GGAOutputRate = OutputRate.OneHz;
			nmea.EndConfigureNmeaOutput(nmea.BeginConfigureNmeaOutput(settings, null));
			Assert.Equal(NmeaDevicePort.SerialTwo, settings.DevicePort);
		}

		[Fact]
		public void InitPosOptionCodeMovesTheSimulatedPosition()
		{
			StartPositioning();
			sensor.GetInterface<ISsiOptionCode>().InstallOptionCode("initpos:0.8,-0.2,300;");

			// Waits for the height to come within 1 of 300, then checks that latitude and
			// longitude have moved as well.
			var moved = NextPosition(p => Math.Abs(p.GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates.Height - 300) <= 1);
			var coordinates = moved.GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
			Assert.InRange(coordinates.Latitude, 0.8 - 0.00034, 0.8 + 0.00034);
			Assert.InRange(coordinates.Longitude, -0.2 - 0.00034, -0.2 + 0.00034);
		}

		// A mask that names BeiDou tracking reaches the receiver.
		[Fact]
		public void SatelliteMaskTurnsBeiDouTrackingOff()
		{
			var satellites = (SsiSatellitesBase)sensor.GetInterface<ISsiSatellites>();
			var beiDou = (ISatelliteMaskParameterTrackBeiDou)satellites.CreateSatelliteMaskParameter(SatelliteMaskParameterType.TrackBeiDou);
			beiDou.TrackBeiDou = false;

			satellites.SetSatelliteMask(new SatelliteMask(new ISatelliteMaskParameter[] { beiDou }));

			var mask = satellites.GetSatelliteMask().Parameters;
			Assert.False(mask.OfType<ISatelliteMaskParameterTrackBeiDou>().Single().TrackBeiDou);
		}

		[Theory]
		[InlineData("nocode", typeof(SsiException))]
		[InlineData("", typeof(ArgumentException))]
		[InlineData(null, typeof(ArgumentNullException))]
		public void UnknownOrEmptyOptionCodesAreRefused(string code, Type exception)
		{
			// A null code and an empty code are refused as bad arguments; text that is not a known
			// code is refused by the SSI layer.
			Assert.Throws(exception, () => sensor.GetInterface<ISsiOptionCode>().InstallOptionCode(code));
		}
	}
}
