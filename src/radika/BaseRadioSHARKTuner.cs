/*
 * Shared base for the RadioSHARK HID tuners. It holds the USB IDs and the AM range and step sizes.
 * Tune commands go through Set, which keeps at least 100 ms between commands before calling the
 * model-specific SetCore. Construction turns the blue light fully on and selects AM, and disposal
 * turns the blue light off. Signal readings and auto-scan throw RadioTunerException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DorteRa.Core;


namespace radika
{
	public abstract class BaseRadioSHARKTuner : HIDRadioTuner
	{
		public const ushort RADIOSHARK_PID = 0x627A;
		public const ushort RADIOSHARK_VID = 0x077D;

		public const ushort RADIOSHARK2_VERSION = 0x0010;
    	public const ushort RADIOSHARK1_VERSION = 0x0001;

		/// <summary>
		/// Step sizes in Hz: 1 kHz for AM and 100 kHz for FM. Channels are frequencies in Hz.
		/// </summary>
		public const int RADIOSHARK_AMGRANULARITY = 1000;
		public const int RADIOSHARK_FMGRANULARITY = 100000;

		public const int RADIOSHARK_AMMAX = 1710000;
		public const int RADIOSHARK_AMMIN = 530000;


		protected abstract void SetRedLight(bool on);
		protected abstract void SetBlueLight(byte bright);
		protected abstract void SetCore(TunerModeType modeType, int frequency);

		int _lastCommand = -1;

		public BaseRadioSHARKTuner(string path, ushort productID, ushort vendorID, ushort versionID)
			: base(path, productID, vendorID, versionID)
		{
			// If either device command fails, the partly built tuner is disposed before the
			// exception is rethrown.
			try
			{
				this.SetBlueLight(0xFF);
				this.TunerMode = TunerModeType.AM;
			}
			catch
			{
				Dispose();
				throw;
			}
		}
		protected override void Dispose(bool disposing)
		{
			// The light is turned off only when disposing with a created handle. A
			// RadioTunerException from that command is ignored so that base disposal still runs.
			if (disposing && this.HandleCreated)
			{
				try
				{
					this.SetBlueLight(0);
				}
				catch (RadioTunerException) { }
			}
			base.Dispose(disposing);
		}

		public override TunerModeType DefaultTunerMode
		{
			get { return TunerModeType.AM; }
		}

		public override TunerModeType AvailableTunerMode
		{
			get { return TunerModeType.FM | TunerModeType.AM; }
		}

		public override bool SignalPresent
		{
			get { throw new RadioTunerException("対応していません"); }
		}
		public override double SignalStrength
		{
			get { throw new RadioTunerException("対応していません"); }
		}

		public override Dictionary<string, object> TunerInformation
		{
			get { return new Dictionary<string, object>(); }
		}

		protected override int AutoScanCore(bool up, int skip, WaitHandle wait)
		{
			throw new RadioTunerException("未対応");
		}

		/// <summary>
		/// フォーマットが異なっても一定間隔をあける
		/// </summary>
		/// <param name="modeType"></param>
		/// <param name="frequency"></param>
		protected void Set(TunerModeType modeType, int frequency)
		{
			const int interval = 100; //ms
			// Example: the last command was at tick 5000 and it is now 5030, so delta is 30 and
			// the call sleeps 70 ms. _lastCommand starts at -1, so the first call never waits.
			var delta = Environment.TickCount - _lastCommand;
			if (_lastCommand > 0 && delta < interval)
			{
				Thread.Sleep(interval - delta);
			}
			_lastCommand = Environment.TickCount;
			SetCore(modeType, frequency);
		}
	}
}
