using System;
using System.Threading;
using Math = System.Math;

using Brimeto.Ssi.Interfaces.Joystick;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase
{
	/// <summary>
	/// Base class for an internal mock simulator for Total Stations.
	/// </summary>
	public abstract partial class MockSimulatorBase: IDisposable
	{
		readonly double distance;

		readonly double ppmCorrection;
		readonly double periodOfRotationCorrection;
		readonly Random random = new Random();
		/// <summary>
		/// It starts unsignalled. Waiters rely on the IsBusy setter to Set it.
		/// </summary>
		readonly ManualResetEvent isBusy = new ManualResetEvent(false);
		/// <summary>
		/// The refresh loop Sets this on exit, and Dispose waits on it.
		/// </summary>
		readonly ManualResetEvent isDisposed = new ManualResetEvent(false);
		int refreshPeriod = 500;

		double horizontalAngleAdjusted = 0;
		SphericalAngles idleAngles;
		double joystickHorizontalRotationRate;
		double joystickVerticalRotationRate;
		/// <summary>
		/// These flags are written by caller threads and read by the refresh thread, so they are
		/// volatile.
		/// </summary>
		volatile bool isBeingDisposed = false;
		volatile bool isPauseRefreshingThread = false;
		bool isSimulatingBusyInstrument;

		/// <summary>
		/// Instrument timer tick event.
		/// </summary>
		public event EventHandler InstrumentTimerTicks;

		/// <summary>
		/// Occurs each time the simulator refreshes its tilt.
		/// </summary>
		public event EventHandler<TiltChangedEventArgs> TiltChanged;

		/// <summary>
		/// Blocks the current thread for the specified amount of time to simulate the system taking action.
		/// </summary>
		/// <param name="milliseconds">Amount of time to block the current thread.</param>
		public static void WaitTimeOut(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	
		/// <summary>
		/// Gets or sets a value indicating whether the object is busy or not.
		/// </summary>
		/// <remarks>
		/// Setting the IsBusy property to true will cause WaitOnNoLongerBusy to block waiting for IsBusy to be reset.
		/// </remarks>
		public bool IsBusy
		{
			get
			{
				return isSimulatingBusyInstrument;
			}

			set
			{
				// Only clearing the flag signals waiters. Setting it to true leaves the event as
				// it is, and WaitOnNoLongerBusy resets it itself.
				if (!value)
				{
					isBusy.Set();
				}

				isSimulatingBusyInstrument = value;
			}
		}

		/// <summary>
		/// Gets or sets the angles representing the current position of the instrument.
		/// </summary>
		public SphericalAngles IdleAngles
		{
			get
			{
				return idleAngles;
			}

			protected set
			{
				idleAngles = value;
			}
		}

		/// <summary>
		/// Random object used for random background noise.
		/// </summary>
		/// <remarks>
		/// The use of this random simulator instance is recommended over creating a new random instance because it has
		/// already been seeded.
		/// </remarks>
		protected Random Rnd
		{
			get
			{
				return random;
			}
		}
		
		/// <summary>
		/// Allows for unit testing to block a thread until the simulator is no longer busy.
		/// </summary>
		public void WaitOnNoLongerBusy()
		{
			// The event is reset first so an earlier Set cannot release this wait. Only the IsBusy
			// setter given false releases it, and after 20 s without that the wait throws.
			if (isSimulatingBusyInstrument)
			{
				isBusy.Reset();
				if (!isBusy.WaitOne(20000))
				{
					throw new InvalidOperationException("Mock simulator base is still blocked waiting to be released.");
				}
			}
		}

		/// <summary>
		/// Sets the <see cref="MockSimulatorBase"/> object's value for the instrument timer to the specified value.
		/// </summary>
		/// <param name="ms">The value (in milliseconds) denoted between each instrument timer tick.</param>
		public void SetInstrumentTimer(int ms)
		{
			refreshPeriod = ms;
		}

		/// <summary>
		/// Suspends the raising of the instrument timer tick events.
		/// </summary>
		protected void SuspendInstrumentTimer()
		{
			isPauseRefreshingThread = true;
		}

		/// <summary>
		/// Resumes the raising of the instrument timer tick events.
		/// </summary>
		protected void ResumeInstrumentTimer()
		{
			isPauseRefreshingThread = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MockSimulatorBase"/> class.
		/// </summary>
		protected MockSimulatorBase()
		{
			// The start pointing is H 0° ± 2.5° and V 90° ± 2.5°, converted to radians, so a new
			// simulator begins on Face 1. The refresh thread starts at the end of this
			// constructor, before any derived constructor body has run.
			IdleAngles = new SphericalAngles((0 + (this.random.NextDouble() - 0.5) * 5) / 180 * Math.PI,
				(90 + (this.random.NextDouble() - 0.5) * 5) / 180 * Math.PI);

			// Distance lies in 7.5–12.5, and the two fixed tilt offsets lie within ±0.15° in
			// radians.
			distance = 10 + (this.random.NextDouble() - 0.5) * 5;
			ppmCorrection = (this.random.NextDouble() - 0.5) * 0.3 / 180 * Math.PI;
			periodOfRotationCorrection = (this.random.NextDouble() - 0.5) * 0.3 / 180 * Math.PI;

			// Create a thread that raises events on a timer to simulate refreshing
			new System.Threading.Thread(new System.Threading.ThreadStart(RefreshLoop)).Start();
		}

		// Simulates the instrument timer
		void RefreshLoop()
		{
			// until the dispose method requests termination of this thread...
			while (!isBeingDisposed)
			{
				// The period is read once per cycle, so a SetInstrumentTimer call takes effect
				// after the current sleep ends.
				int nextRefreshPeriod = this.refreshPeriod;
				WaitTimeOut(nextRefreshPeriod);

				// While paused the thread keeps cycling, so it still sees disposal. It just skips
				// ticks, and with them the joystick motion and the tilt events.
				if (!isPauseRefreshingThread)
				{
					OnInstrumentTimerTicks();
				}
			}

			// ...then signal that this thread has ended.
			((ManualResetEvent)isDisposed).Set();
		}

		/// <summary>
		/// Determines if the simulator is aiming at a target while on Face 1.
		/// </summary>
		/// <returns>true if the simulator is aiming at a target while on Face 1; false otherwise.</returns>
		public bool IsInstrumentOnFace1()
		{
			// Truncating V/π counts whole half-turns, so even counts are Face 1: 1.57 rad (90°)
			// gives 0 and is Face 1, 4.71 rad (270°) gives 1 and is Face 2. Truncation goes toward
			// zero, so -1.0 rad also gives 0 and counts as Face 1.
			return ((((int)(idleAngles.VerticalAngle / Math.PI)) % 2) == 0);
		}

		/// <summary>
		/// Turns the simulator to point to the defined angles.
		/// </summary>
		/// <param name="targetedAngles">The angles to which to point the simulator.</param>
		public void TurnTo(SphericalAngles targetedAngles)
		{
			// set busy so that we can simulate movement
			this.IsBusy = true;

			// Both axes stop within 0.1 rad. Each pass moves a fifth of the remaining gap and
			// waits 200 ms, so a 1.0 rad gap shrinks 1.0, 0.8, 0.64, … and needs 11 passes (about
			// 2.2 s) to fall under 0.1.
			while (Math.Abs(IdleAngles.HorizontalAngle - targetedAngles.HorizontalAngle) > 0.1 ||
				Math.Abs(IdleAngles.VerticalAngle - targetedAngles.VerticalAngle) > 0.1)
			{
				// determine the rate towards the goal that we want to rotate
				double horizontalAngleStep = 0;
				if (Math.Abs(IdleAngles.HorizontalAngle - targetedAngles.HorizontalAngle) > 0.1)
				{
					horizontalAngleStep = Math.Abs(IdleAngles.HorizontalAngle - targetedAngles.HorizontalAngle) / 5;
				}

				double verticalAngleStep = 0;
				if (Math.Abs(IdleAngles.VerticalAngle - targetedAngles.VerticalAngle) > 0.1)
				{
					verticalAngleStep = Math.Abs(IdleAngles.VerticalAngle - targetedAngles.VerticalAngle) / 5;
				}

				// One noisy snapshot is taken per pass, and both axis updates below are built from
				// it.
				var rndIdleAngle = GetRandomizedIdleAngles();

				// Simulate horizontal rotation
				double horizontalAngleDiff = IdleAngles.HorizontalAngle - targetedAngles.HorizontalAngle;
				if (Math.Abs(horizontalAngleDiff) > 0.1)
				{
					IdleAngles = SphericalAngles.Add(rndIdleAngle, -horizontalAngleStep * Math.Sign(horizontalAngleDiff), 0);
				}

				// Simulate vertical rotation
				double vAngle = IdleAngles.VerticalAngle - targetedAngles.VerticalAngle;
				if (Math.Abs(vAngle) > 0.1)
				{
					IdleAngles = SphericalAngles.Add(rndIdleAngle, 0, -verticalAngleStep * Math.Sign(vAngle));
				}

				// simulate delay between turns
				WaitTimeOut(200);
			}

			// At the end
			IdleAngles = targetedAngles;

			// Relax any idle state that we set during simulation
			IsBusy = false;
		}

		/// <summary>
		/// Simulates the rotating by the joystick.
		/// </summary>
		/// <param name="turn">The direction in which to turn.</param>
		/// <param name="speed">The speed to rotate at; up to 33 is slow, 66 and above is fast, anything between is medium.</param>
		/// <remarks>
		/// This method starts a 'joystick' style rotation of the instrument, which continues until <see cref="StopJoystick"/> is called.
		/// </remarks>
		public virtual void StartJoystick(Brimeto.Ssi.Interfaces.Joystick.DirectionPreset turn, int speed)
		{
			int horizontalBit;
			int verticalBit;
			double rotationRate;

			// IsBusy is being used in this simulator to represent if the instrument is joysticking
			this.IsBusy = true;

			bool isOnFace1 = IsInstrumentOnFace1();

			// Speeds of 33 or less give 3°/s, 34–65 give 5°/s, and 66 or more give 10°/s.
			if (speed <= 33)
			{
				rotationRate = 3;
			}
			else if (speed < 66)
			{
				rotationRate = 5;
			}
			else
			{
				rotationRate = 10;
			}

			// convert from degrees per second to radian per second
			rotationRate = rotationRate / 180 * Math.PI;

			if (turn == DirectionPreset.FORWARD_LEFT)
			{
				//===========
				// forward/left motion
				//===========
				horizontalBit = -1;
				// Vertical signs flip on Face 2 because the telescope is transited there, so
				// "forward" points the other way.
				verticalBit = (isOnFace1 ? -1 : 1);
			}
			else if (turn == DirectionPreset.RIGHT)
			{
				//===========
				// Right motion
				//===========
				horizontalBit = 1;
				verticalBit = 0;
			}
			else if (turn == DirectionPreset.LEFT)
			{
				//===========
				// Left motion
				//===========
				horizontalBit = -1;
				verticalBit = 0;
			}
			else if (turn == DirectionPreset.BACK_RIGHT)
			{
				//===========
				// back/right motion
				//===========
				horizontalBit = 1;
				verticalBit = (isOnFace1 ? 1 : -1);
			}
			else if (turn == DirectionPreset.DOWN)
			{
				//===========
				// Down motion
				//===========
				horizontalBit = 0;
				verticalBit = (isOnFace1 ? 1 : -1);
			}
			else if (turn == DirectionPreset.BACK_LEFT)
			{
				//===========
				// back/left motion
				//===========
				horizontalBit = -1;
				verticalBit = (isOnFace1 ? 1 : -1);
			}
			else if (turn == DirectionPreset.UP)
			{
				//===========
				// up motion
				//===========
				horizontalBit = 0;
				verticalBit = (isOnFace1 ? -1 : 1);
			}
			else if (turn == DirectionPreset.FORWARD_RIGHT)
			{
				//===========
				// forward/right motion
				//===========
				horizontalBit = 1;
				verticalBit = (isOnFace1 ? -1 : 1);
			}
			else 
			{
				// Unrecognised presets throw here, after IsBusy has already been set to true.
				throw new ArgumentException("Unknown joystick turn found.");
			}

			// Rates are signed per axis. A zero bit leaves that axis still.
			StartJoystick(rotationRate * horizontalBit, rotationRate * verticalBit);
			IsBusy = false;
		}

		/// <summary>
		/// Stops the rotation started by <see cref="StartJoystick"/>.
		/// </summary>
		public void StopJoystick()
		{
			// IsBusy is being used in this mock to represent if the instrument is 'joysticking'
			// and the fact that the instrument is no longer joysticking means that our IsBusy
			// flag should be false.
			IsBusy = true;

			// Simulate the time needed to stop
			WaitTimeOut(500);

			// The rates are cleared only after the 500 ms delay, so ticks during that time keep
			// moving the instrument.
			joystickVerticalRotationRate = 0;
			joystickHorizontalRotationRate = 0;

			// We are no longer busy
			IsBusy = false;
		}

		/// <summary>
		/// Sets the Horizontal Angle Adjustment.
		/// </summary>
		/// <param name="value">Sets the Horizontal Angle Adjustment in radians.</param>
		public void SetHorizontalAngleAdjustment(double value)
		{
			horizontalAngleAdjusted = value;
		}

		/// <summary>
		/// Gets the Horizontal Angle Adjustment.
		/// </summary>
		/// <returns> Horizontal Angle Adjustment in radians.</returns>
		public double GetHorizontalAngleAdjustment()
		{
			return horizontalAngleAdjusted;
		}

		/// <summary>
		/// Gets the current tilt of the simulator.
		/// </summary>
		/// <returns><see cref="LevelTilt"/></returns>
		public LevelTilt GetTilt()
		{
			// Get some random noise
			var randomizedIdleAngle = GetRandomizedIdleAngles();
			double horizontalAngle = randomizedIdleAngle.HorizontalAngle;
			double periodOfRotationCorrection = GetRandomPeriodOfRotationPpmCorrection();
			double ppmTemperatureCorrection = GetRandomTemperatureCorrection();

			// The two fixed offsets are mixed by the noisy horizontal angle, so the tilt
			// components swing as the instrument turns.
			double xAngle = (ppmTemperatureCorrection * Math.Cos(horizontalAngle) + periodOfRotationCorrection * Math.Sin(horizontalAngle));
			double yAngle = (ppmTemperatureCorrection * Math.Sin(horizontalAngle) + periodOfRotationCorrection * Math.Cos(horizontalAngle));

			// The limit is 15·2π/360/100, which is 0.15° or about 0.002618 rad, applied to either
			// axis.
			if (Math.Abs(yAngle) > 15 * 2 * Math.PI / 360 / 100 ||
				Math.Abs(xAngle) > 15 * 2 * Math.PI / 360 / 100)
			{
				return new LevelTilt(TiltState.BeyondTiltSensorRange, yAngle, xAngle);
			}
			else
			{
				return new LevelTilt(TiltState.WithinTiltSensorRange, yAngle, xAngle);
			}
		}

		/// <summary>
		/// Implements <see cref="IDisposable.Dispose"/> pattern in order to shut down the background thread
		/// that throws events based on a timer.
		/// </summary>
		/// <remarks>
		/// Dispose() calls Dispose(true) 
		/// </remarks>
		public virtual void Dispose()
		{
			// call the generic Dispose(bool) method below...
			Dispose(true);
			// tell the GC not to bother finalizing this object - this instance is already disposed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the idle angles with a little bit of randomization.
		/// </summary>
		/// <returns>The idle angle (randomized).</returns>
		protected SphericalAngles GetRandomizedIdleAngles()
		{
			// Each axis gets up to ±0.00005° of noise (about ±8.7e-7 rad), and idleAngles itself
			// is not changed.
			return new SphericalAngles(idleAngles.HorizontalAngle + (random.NextDouble() - 0.5) * 0.0001 / 180 * Math.PI,
				idleAngles.VerticalAngle + (random.NextDouble() - 0.5) * 0.0001 / 180 * Math.PI);
		}

		/// <summary>
		/// Gets a distance with some randomization (+/- 0.5 mm).
		/// </summary>
		/// <returns>The randomized distance.</returns>
		protected double GetRandomizedDistance()
		{
			// The noise is ±0.0005 in the same unit as distance.
			return distance + (random.NextDouble() - 0.5) * 0.001;
		}

		/// <summary>
		/// Generic Dispose method with <paramref name="disposing"/> parameter.
		/// </summary>
		/// <param name="disposing">If true, all managed and unmanaged resources will by disposed; otherwise, only unmanaged resources should be disposed.</param>
		void Dispose(bool disposing)
		{
			if (disposing)
			{
				// a second call would wait forever on a thread that has already ended
				if (this.isBeingDisposed)
				{
					return;
				}

				// is the simulator still busy simulating a complicated system command...
				if (this.isSimulatingBusyInstrument)
				{
					// ...yes, Allow any system commands to unblock themselves in a reasonable 
					// amount of time...
					if (!isBusy.WaitOne(20000))
					{
						// this should never happen, but if it does, sound the alarm
						throw new InvalidOperationException("MockSimulatorBase is still blocked waiting to be released.");
					}
				}

				// Tell the refreshing thread to terminate.
				isDisposed.Reset();
				this.isBeingDisposed = true;

				// wait for the refreshing thread to end...
				isDisposed.WaitOne();
			}
		}


		/// <summary>
		/// Raises the instrument timer tick event; called periodically by a background thread.
		/// </summary>
		/// <remarks>
		/// It should be noted that when this method is overridden, you will still
		/// need to call the base class method.
		/// </remarks>
		protected virtual void OnInstrumentTimerTicks()
		{
			// The handler list is read into a local before the null check.
			EventHandler onInstrumentTimerTicksLocalCopy = this.InstrumentTimerTicks;
			if (onInstrumentTimerTicksLocalCopy != null)
			{
				onInstrumentTimerTicksLocalCopy(this, EventArgs.Empty);
			}

			// this object should always be an endless spinning top
			IdleAngles = SphericalAngles.Add(GetRandomizedIdleAngles(), joystickHorizontalRotationRate,
				joystickVerticalRotationRate);


			// The tilt event fires after the angles are updated, so its reading reflects the new
			// pointing.
			EventHandler<TiltChangedEventArgs> tiltChangedLocalCopy = TiltChanged;
			if (tiltChangedLocalCopy != null)
			{
				tiltChangedLocalCopy(this, new TiltChangedEventArgs(this.GetTilt()));
			}
		}

		// Gets a random amount of error caused by temperature
		double GetRandomTemperatureCorrection()
		{
			// Each call adds up to ±0.00005° in radians to the fixed offset chosen at
			// construction.
			return ppmCorrection + (random.NextDouble() - 0.5) * 0.0001 / 180 * Math.PI;
		}

		// Gets a random amount of error caused by diurnal variations
		double GetRandomPeriodOfRotationPpmCorrection()
		{
			return periodOfRotationCorrection + (random.NextDouble() - 0.5) * 0.0001 / 180 * Math.PI;
		}
	}
}
