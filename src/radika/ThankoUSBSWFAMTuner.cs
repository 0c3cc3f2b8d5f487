/*
 * Drives a USB radio tuner through HID feature reports, supporting AM, FM and SW bands with fixed
 * limits and step sizes. Tuning sends a 64-byte report with a band-specific first byte and the
 * frequency divided by the band step. Reading signal status sends report 0x0d and reads bytes
 * back. Before each signal read, the current Channel and TunerMode are re-sent if more than
 * UPDATE_INTERVAL milliseconds have passed since the last write, which _lastUpdate records.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace radika
{
	public class ThankoUSBSWFAMTuner : HIDRadioTuner
	{

		public const ushort ThankoUSBSWFAM_PID = 0x818a;
		public const ushort ThankoUSBSWFAM_VID = 0x10c4;
		public const ushort ThankoUSBSWFAM_VERSION = 0x0100;

		/// <summary>
		/// Each band's maximum divided by its step must fit 16 bits: FM gives 108000000 / 10000 =
		/// 10800 and SW gives 20000000 / 1000 = 20000, both below 65536.
		/// </summary>
		public const uint ThankoUSBSWFAM_AMMAX = 1710000;
		public const uint ThankoUSBSWFAM_AMMIN = 520000;
		public const uint ThankoUSBSWFAM_FMMAX = 108000000;
		public const uint ThankoUSBSWFAM_FMMIN = 76000000;
		public const uint ThankoUSBSWFAM_SWMAX = 20000000;
		public const uint ThankoUSBSWFAM_SWMIN = 3000000;

		public const uint ThankoUSBSWFAM_AMGRANULARITY = 1000;
		public const uint ThankoUSBSWFAM_FMGRANULARITY = 10000;
		public const uint ThankoUSBSWFAM_SWGRANULARITY = 1000;
		public const uint UPDATE_INTERVAL = 1000;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first signal query re-sends the state.
		/// </summary>
		private DateTime _lastUpdate;

		public ThankoUSBSWFAMTuner(string path)
			: base(path, ThankoUSBSWFAM_PID, ThankoUSBSWFAM_VID, ThankoUSBSWFAM_VERSION)
		{}

		public override TunerModeType DefaultTunerMode
		{
			get { return TunerModeType.AM; }
		}

		public override TunerModeType AvailableTunerMode
		{
			get { return TunerModeType.FM | TunerModeType.AM | TunerModeType.SW; }
		}

		public override bool SignalPresent
		{
			get { return GetSignalPresent(); }
		}

		public override double SignalStrength
		{
			get { return GetSignalStrength(); }
		}

		public override Dictionary<string, object> TunerInformation
		{
			get { return new Dictionary<string, object>(); }
		}

		protected override void SetChannelCore(int ch)
		{}

		/// <summary>
		/// Switching band resets the channel to the band minimum; for FM that is 76000000, with a
		/// step of 10000.
		/// </summary>
		protected override void SetTunerModeCore(TunerModeType mode, out int ch, out int minCh, out int maxCh, out int tuningGranularity)
		{
			switch (mode)
			{
				case TunerModeType.AM:
					ch = minCh = (int)ThankoUSBSWFAM_AMMIN;
					maxCh = (int)ThankoUSBSWFAM_AMMAX;
					tuningGranularity = (int)ThankoUSBSWFAM_AMGRANULARITY;
					break;
				case TunerModeType.FM:
					ch = minCh = (int)ThankoUSBSWFAM_FMMIN;
					maxCh = (int)ThankoUSBSWFAM_FMMAX;
					tuningGranularity = (int)ThankoUSBSWFAM_FMGRANULARITY;
					break;
				case TunerModeType.SW:
					ch = minCh = (int)ThankoUSBSWFAM_SWMIN;
					maxCh = (int)ThankoUSBSWFAM_SWMAX;
					tuningGranularity = (int)ThankoUSBSWFAM_SWGRANULARITY;
					break;
				default:
					throw new ArgumentOutOfRangeException("mode");
			}
		}


		private void SetTuner(TunerModeType modeType, int frequency)
		{
			byte[] buf = new byte[64];

			if (modeType == TunerModeType.AM)
			{
				// The range check comes first, so a value outside the band throws before any
				// report is sent and _lastUpdate stays unchanged.
				if (frequency > ThankoUSBSWFAM_AMMAX || frequency < ThankoUSBSWFAM_AMMIN)
					throw new ArgumentOutOfRangeException("frequency");
				// For example, AM 1000000 / 1000 = 1000 = 0x03E8; on a little-endian machine
				// GetBytes gives E8 03, so buf[1] = 0x03 and buf[2] = 0xE8, high byte first.
				UInt16 fr = (UInt16)(frequency / ThankoUSBSWFAM_AMGRANULARITY);
				byte[] buf2 = BitConverter.GetBytes(fr);
				buf[0] = 0x04;
				buf[1] = buf2[1];
				buf[2] = buf2[0];
			}
			else if (modeType == TunerModeType.FM)
			{
				if (frequency > ThankoUSBSWFAM_FMMAX || frequency < ThankoUSBSWFAM_FMMIN)
					throw new ArgumentOutOfRangeException("frequency");
				UInt16 fr = (UInt16)(frequency / ThankoUSBSWFAM_FMGRANULARITY);
				byte[] buf2 = BitConverter.GetBytes(fr);
				buf[0] = 0x05;
				buf[1] = buf2[1];
				buf[2] = buf2[0];
			}
			else if (modeType == TunerModeType.SW)
			{
				if (frequency > ThankoUSBSWFAM_SWMAX || frequency < ThankoUSBSWFAM_SWMIN)
					throw new ArgumentOutOfRangeException("frequency");
				UInt16 fr = (UInt16)(frequency / ThankoUSBSWFAM_SWGRANULARITY);
				byte[] buf2 = BitConverter.GetBytes(fr);
				buf[0] = 0x06;
				buf[1] = buf2[1];
				buf[2] = buf2[0];
			}
			else
			{
				throw new ArgumentOutOfRangeException("modeType");
			}

			SetFeature(buf, 0, buf.Length);

			_lastUpdate = DateTime.Now;
		}

		private void UpdateState()
		{
			byte[] buf = new byte[64];

			// Uses the same encoding as SetTuner, with other first bytes and no range check; if
			// TunerMode is none of the three bands, a report with every byte 0 is still sent.
			if (TunerMode == TunerModeType.AM)
			{
				// Integer division drops any remainder: an FM Channel of 80005000 sends 8000.
				UInt16 fr = (UInt16)(Channel / ThankoUSBSWFAM_AMGRANULARITY);
				byte[] buf2 = BitConverter.GetBytes(fr);
				buf[0] = 0x07;
				buf[1] = buf2[1];
				buf[2] = buf2[0];
			}
			else if (TunerMode == TunerModeType.FM)
			{
				UInt16 fr = (UInt16)(Channel / ThankoUSBSWFAM_FMGRANULARITY);
				byte[] buf2 = BitConverter.GetBytes(fr);
				buf[0] = 0x08;
				buf[1] = buf2[1];
				buf[2] = buf2[0];
			}
			else if (TunerMode == TunerModeType.SW)
			{
				UInt16 fr = (UInt16)(Channel / ThankoUSBSWFAM_SWGRANULARITY);
				byte[] buf2 = BitConverter.GetBytes(fr);
				buf[0] = 0x09;
				buf[1] = buf2[1];
				buf[2] = buf2[0];
			}

			SetFeature(buf, 0, buf.Length);

			_lastUpdate = DateTime.Now;
		}

		private bool GetSignalPresent()
		{
			TimeSpan ts = DateTime.Now - _lastUpdate;

			// Within 1000 ms of the last write, the report is read without re-sending the state.
			if (ts.TotalMilliseconds > UPDATE_INTERVAL)
				UpdateState();

			byte[] buf = new byte[64];
			// Byte 1 of the returned report above zero counts as a signal being present.
			buf[0] = 0x0d;
			GetFeature(buf, 0, buf.Length);

			return buf[1] > 0;
		}

		private double GetSignalStrength()
		{
			TimeSpan ts = DateTime.Now - _lastUpdate;

			if (ts.TotalMilliseconds > UPDATE_INTERVAL)
				UpdateState();

			byte[] buf = new byte[64];
			buf[0] = 0x0d;
			GetFeature(buf, 0, buf.Length);

			// Scales byte 2 into 0 to 1; for example, 128 gives 128 / 255.0, about 0.502.
			return buf[2] / 255.0;
		}

		protected override int AutoScanCore(bool up, int skip, WaitHandle wait)
		{
			throw new RadioTunerException("未対応");
		}
	}
}
