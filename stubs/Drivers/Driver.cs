// Stand-in for the vendor's receiver drivers the app loads by assembly name (Catalyst, R-series/EM100, SP80): each hands on to the simulated GNSS receiver and adds what it lacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.Interfaces.Calibration;
using Brimeto.Ssi.Interfaces.Corrections;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Calibration;
using Brimeto.Ssi.Interfaces.Gnss.InertialNavigation;

namespace Brimeto.Ssi.Driver.StandIn
{
	[SensorDriver(typeof(DriverInformation))]
	public class Driver : MockDriverBase
	{
		Driver(IApplicationLicense license) : base(license)
		{
		}

		protected override IDriverInformation CreateDriverInformation()
		{
			return new DriverInformation();
		}

		protected override ISensor CreateSensorInternal()
		{
			return new Sensor(this);
		}
	}

	class DriverInformation : IDriverInformation
	{
		public Guid UniqueId => typeof(Driver).GUID;
		public string DisplayName => typeof(Driver).Assembly.GetName().Name;
		public string Version => typeof(Driver).Assembly.GetName().Version.ToString();
		public string Copyright => "";
#if CATALYST
		public string LicenseName => "BrimetoCatalyst";
#elif RSERIES
		public string LicenseName => "BrimetoRSeries";
#else
		public string LicenseName => "SpectraPrecisionGNSS";
#endif
	}
}

namespace Brimeto.Ssi.Driver.StandIn
{
	/// <summary>
	/// The simulated receiver with what it lacks: its calibrations, its inertial navigation and
	/// the IMU alignment it holds, its firmware update, and for a DA2 that it is a Catalyst.
	/// </summary>
	class Sensor : MockSensor, ISensor
	{
		ICommunicator link;

		internal Sensor(MockDriverBase driver) : base(driver, new MockSimulator())
		{
		}

		protected override IEnumerable<ISsiInterface> CreateInterfaces()
		{
			var imu = new InertialNavigation(this);
			return new ISsiInterface[] { new Identity(this) }.Concat(base.CreateInterfaces()).Concat(new ISsiInterface[] { imu, new Calibrations(this, imu), new FirmwareUpdate(this) });
		}

		IAsyncResult ISensor.BeginConnect(ConnectionSettings connectionSettings, AsyncCallback callback)
		{
			link = connectionSettings.ConnectionParameters.OfType<IConnectionParameterExternalSettings>().FirstOrDefault()?.Communicator;
			return BeginConnect(connectionSettings, callback);
		}

		// A receiver reached over Bluetooth is a Catalyst DA2 when its Bluetooth name says so.
		bool IsCatalyst => link?.GetType().GetProperty("Address")?.GetValue(link) is string address
			&& Android.Bluetooth.BluetoothAdapter.DefaultAdapter.GetRemoteDevice(address).Name?.StartsWith("DA2") == true;

		class Identity : Brimeto.Ssi.Driver.MockBase.Features.SsiSensorProperties
		{
			readonly Sensor sensor;

			public Identity(Sensor sensor) : base(sensor)
			{
				this.sensor = sensor;
			}

			protected override IEnumerable<Brimeto.Ssi.Interfaces.SensorProperties.ISensorProperty> Properties =>
				sensor.IsCatalyst ? base.Properties.Append(new CatalystReceiver()) : base.Properties;
		}

		class CatalystReceiver : Brimeto.Ssi.Interfaces.Gnss.SensorProperties.IIsCatalystReceiverProperty
		{
			public bool Value => true;
		}
	}

	/// <summary>
	/// The IMU of the receiver on its pole: it wobbles slightly, and turns 5° a reading while the
	/// person turns it to the other face.
	/// </summary>
	class InertialNavigation : ISsiInertialNavigation
	{
		readonly MockSensor sensor;
		readonly Random random = new Random();
		Timer stream;
		double yaw;

		public InertialNavigation(MockSensor sensor)
		{
			this.sensor = sensor;
		}

		public MotionSensorState ImuState { get; internal set; } = MotionSensorState.NotCalibrated;

		internal Func<bool> Turning { get; set; } = () => false;

		public event EventHandler<ImuDataChangedEventArgs> ImuDataChanged;

		public InertialNavigationMode GetInertialNavigationMode()
		{
			sensor.ThrowSensorErrors(true);
			return InertialNavigationMode.Enabled;
		}

		public ImuData GetImuData()
		{
			lock (random)
				return new ImuData { Yaw = yaw, TiltX = (random.NextDouble() - 0.5) / 100, TiltY = (random.NextDouble() - 0.5) / 100 };
		}

		public IAsyncResult BeginStartStreamingImuData(AsyncCallback callback) => AsyncOperation.Begin(() =>
		{
			sensor.ThrowSensorErrors(true);
			lock (random)
				stream ??= new Timer(_ => Read(), null, 100, 100);
		}, callback);

		public void EndStartStreamingImuData(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);

		public IAsyncResult BeginStopStreamingImuData(AsyncCallback callback) => AsyncOperation.Begin(() =>
		{
			lock (random)
			{
				stream?.Dispose();
				stream = null;
			}
		}, callback);

		public void EndStopStreamingImuData(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);

		void Read()
		{
			if (sensor.ConnectionState != ConnectionState.Connected)
				return;
			lock (random)
				yaw = Turning() ? (yaw + Math.PI / 36) % (2 * Math.PI) : yaw;
			ImuDataChanged?.Invoke(this, new ImuDataChangedEventArgs(GetImuData()));
		}
	}

	record Alignment(double Pitch, double Roll) : IImuCenteringAlignmentError;

	/// <summary>
	/// The receiver's calibrations and the IMU alignment error it holds (in radians).
	/// </summary>
	class Calibrations : ISsiCalibration, ISsiCorrectionValues
	{
		readonly MockSensor sensor;
		readonly InertialNavigation imu;
		Alignment alignment = new Alignment(0, 0);

		public Calibrations(MockSensor sensor, InertialNavigation imu)
		{
			this.sensor = sensor;
			this.imu = imu;
		}

		public IEnumerable<CalibrationType> ListSupportedCalibrationsTypes() => new[] { CalibrationType.TiltSensorCalibration,
			CalibrationTypeGNSS.BiasCalibration, CalibrationTypeGNSS.MechanicalMisalignmentCalibration, CalibrationTypeGNSS.MechanicalMisalignmentCalibrationReset };

		public T GetCalibration<T>(CalibrationType calibrationType) where T : CalibrationBase
		{
			sensor.ThrowSensorErrors(true);
			if (calibrationType == CalibrationType.TiltSensorCalibration)
				return new Tilt(new Steps(sensor, CalibrationState.InProgress), sensor) as T;
			if (calibrationType == CalibrationTypeGNSS.BiasCalibration)
				return new Bias(new Steps(sensor, CalibrationState.Warning, CalibrationState.InProgress, CalibrationState.InProgress, CalibrationState.InProgress,
					CalibrationState.InProgress, CalibrationState.InProgress, CalibrationState.InProgress, CalibrationState.InProgress, CalibrationState.Warning), imu) as T;
			if (calibrationType == CalibrationTypeGNSS.MechanicalMisalignmentCalibration)
				return new PoleBias(new Steps(sensor, CalibrationState.Warning, CalibrationState.InProgress, CalibrationState.InProgress, CalibrationState.InProgress,
					CalibrationState.Warning, CalibrationState.InProgress), this) as T;
			if (calibrationType == CalibrationTypeGNSS.MechanicalMisalignmentCalibrationReset)
				return new PoleBiasReset(new Steps(sensor, CalibrationState.Warning), this) as T;
			throw new OperationNotSupportedException("Calibration not supported.");
		}

		public T GetError<T>() where T : class
		{
			sensor.ThrowSensorErrors(true);
			return alignment as T;
		}

		class Tilt : TiltSensorCalibration
		{
			readonly Steps steps;
			readonly MockSensor sensor;

			public Tilt(Steps steps, MockSensor sensor)
			{
				this.steps = steps;
				this.sensor = sensor;
			}

			public override ICalibrationStep Step1Calibrate => steps[0];

			// The e-bubble of the simulated receiver reports itself calibrated.
			public override IAsyncResult BeginRunCalibration(AsyncCallback callback) =>
				steps.Begin(callback, done => { if (done) sensor.Simulator.CompleteTiltCalibration(sensor.Simulator.GetHoursLimit()); });

			public override void EndRunCalibration(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);
		}

		class Bias : BiasCalibration
		{
			readonly Steps steps;
			readonly InertialNavigation imu;

			public Bias(Steps steps, InertialNavigation imu)
			{
				this.steps = steps;
				this.imu = imu;
			}

			public override ICalibrationStep Step1Init => steps[0];
			public override ICalibrationStep Step2GyroCalibration => steps[1];
			public override ICalibrationStep Step3FaceDown => steps[2];
			public override ICalibrationStep Step4FaceUp => steps[3];
			public override ICalibrationStep Step5OnRight => steps[4];
			public override ICalibrationStep Step6OnLeft => steps[5];
			public override ICalibrationStep Step7UpsideDown => steps[6];
			public override ICalibrationStep Step8Upright => steps[7];
			public override ICalibrationStep Step9Finish => steps[8];

			public override IAsyncResult BeginRunCalibration(AsyncCallback callback) =>
				steps.Begin(callback, done => { if (done) imu.ImuState = MotionSensorState.Calibrated; });

			public override void EndRunCalibration(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);
		}

		/// <summary>
		/// Needs an antenna height. The error found is the mean tilt of the two faces, 180° apart;
		/// applying the result stores it.
		/// </summary>
		class PoleBias : MechanicalMisalignmentCalibration
		{
			readonly Steps steps;
			readonly Calibrations receiver;
			ImuData face1;

			public PoleBias(Steps steps, Calibrations receiver)
			{
				this.steps = steps;
				this.receiver = receiver;
			}

			public override ICalibrationStep Step1Init => steps[0];
			public override ICalibrationStep Step2MeasurePosition1 => steps[1];
			public override ICalibrationStep Step3ChangePosition => steps[2];
			public override ICalibrationStep Step4MeasurePosition2 => steps[3];
			public override ICalibrationStep Step5Result => steps[4];
			public override ICalibrationStep Step6ApplyResults => steps[5];

			public override IAsyncResult BeginRunCalibration(AsyncCallback callback) => steps.Begin(callback, done =>
			{
				if (steps.Next == 0 && !(receiver.sensor.Simulator.GetAntennaHeight()?.AntennaHeight > 0))
					throw new GnssQualityRequirementForCalibrationException("The antenna height is invalid.", 0) { IsAntennaHeightInvalid = true };
				// The person turns the receiver while the change of position waits for its confirm.
				receiver.imu.Turning = () => steps[2].State == CalibrationState.InProgress;
				if (steps.Next == 2)
					face1 = receiver.imu.GetImuData();
				if (steps.Next == 4)
				{
					var face2 = receiver.imu.GetImuData();
					steps[4].Result = new Alignment((face1.TiltX + face2.TiltX) / 2, (face1.TiltY + face2.TiltY) / 2);
				}
				if (done)
					receiver.alignment = (Alignment)steps[4].Result;
			});

			public override void EndRunCalibration(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);
		}

		class PoleBiasReset : MechanicalMisalignmentCalibrationReset
		{
			readonly Steps steps;
			readonly Calibrations receiver;

			public PoleBiasReset(Steps steps, Calibrations receiver)
			{
				this.steps = steps;
				this.receiver = receiver;
			}

			public override ICalibrationStep Step1ResetCalibration => steps[0];

			public override IAsyncResult BeginRunCalibration(AsyncCallback callback) =>
				steps.Begin(callback, done => { if (done) receiver.alignment = new Alignment(0, 0); });

			public override void EndRunCalibration(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);
		}
	}

	/// <summary>
	/// The steps of one calibration run, in order; before each step, and with done set once all
	/// have passed, the calibration does its own part.
	/// </summary>
	class Steps
	{
		readonly Step[] steps;

		public Steps(MockSensor sensor, params CalibrationState[] waiting)
		{
			steps = waiting.Select(state => new Step(sensor, state)).ToArray();
		}

		public Step this[int index] => steps[index];

		public int Next { get; private set; }

		public IAsyncResult Begin(AsyncCallback callback, Action<bool> before) => AsyncOperation.Begin(() =>
		{
			for (Next = 0; Next < steps.Length; Next++)
			{
				before(false);
				steps[Next].Run(Next == steps.Length - 1);
			}
			before(true);
		}, callback);
	}

	/// <summary>
	/// A step waits in its waiting state for the person to confirm, then records for half a
	/// second; it fails when the person cancels it or the receiver is gone.
	/// </summary>
	class Step : ICalibrationStep
	{
		readonly MockSensor sensor;
		readonly CalibrationState waiting;
		readonly ManualResetEventSlim answered = new ManualResetEventSlim();
		volatile bool cancelled;

		public Step(MockSensor sensor, CalibrationState waiting)
		{
			this.sensor = sensor;
			this.waiting = waiting;
		}

		public object Result { get; set; }

		public CalibrationState State { get; private set; } = CalibrationState.Disabled;

		public event EventHandler<CalibrationStateChangedEventArgs> StateChanged;

		public void Confirm()
		{
			if (State == waiting)
				answered.Set();
		}

		public void Cancel()
		{
			cancelled = true;
			answered.Set();
		}

		public T GetCalibrationResult<T>(CalibrationResultType resultType) where T : class => Result as T;

		public void Run(bool last)
		{
			Set(waiting, 0);
			while (!answered.Wait(100))
				Check();
			for (var progress = 0; progress < 100; progress += 20)
			{
				Check();
				Set(CalibrationState.RECORDING, progress);
				Thread.Sleep(100);
			}
			Check();
			Set(last ? CalibrationState.CalibrationsFinished : CalibrationState.Completed, 100);
		}

		void Check()
		{
			try
			{
				if (cancelled)
					throw new OperationCanceledException("The calibration has been cancelled.");
				sensor.ThrowSensorErrors(true);
			}
			catch
			{
				Set(cancelled ? CalibrationState.Cancelled : CalibrationState.Error, 0);
				throw;
			}
		}

		void Set(CalibrationState state, int progress)
		{
			State = state;
			StateChanged?.Invoke(this, new CalibrationStateChangedEventArgs(state, progress));
		}
	}
}

namespace Brimeto.Ssi.Driver.StandIn
{
	/// <summary>
	/// The receiver's firmware update: it takes the file in steps of 10 % (the transfer, 0 to 100), then installs
	/// it, reporting 300 to 570; a cancel or a lost receiver ends it with an error.
	/// </summary>
	class FirmwareUpdate : Brimeto.Ssi.Interfaces.FirmwareUpdate.ISsiFirmwareUpdateBeta
	{
		readonly MockSensor sensor;
		volatile bool cancelled;

		public FirmwareUpdate(MockSensor sensor)
		{
			this.sensor = sensor;
		}

		public event EventHandler<Brimeto.Ssi.Interfaces.FirmwareUpdate.ProgressEventArgs> Progress;

		public IAsyncResult BeginFirmwareUpdate(string fileName, AsyncCallback callback) => AsyncOperation.Begin(() =>
		{
			cancelled = false;
			if (System.IO.File.ReadAllBytes(fileName).Length == 0)
				throw new InvalidOperationException("The firmware file is empty.");
			foreach (var progress in Enumerable.Range(0, 11).Select(i => i * 10).Concat(Enumerable.Range(0, 11).Select(i => 300 + i * 27)))
			{
				if (cancelled)
					throw new OperationCanceledException("The firmware update has been cancelled.");
				sensor.ThrowSensorErrors(true);
				Progress?.Invoke(this, new Brimeto.Ssi.Interfaces.FirmwareUpdate.ProgressEventArgs(progress));
				Thread.Sleep(500);
			}
		}, callback);

		public void EndFirmwareUpdate(IAsyncResult asyncResult) => AsyncOperation.End(asyncResult);

		public void CancelFirmwareUpdate() => cancelled = true;
	}
}
