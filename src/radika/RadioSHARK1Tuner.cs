/*
 * Drives the first-model RadioSHARK over HID with 7-byte reports. It handles tuning, band
 * switching between AM 530–1710 kHz and FM 82.8–108 MHz, and the red and blue lights. Channels are
 * frequencies in Hz. Tuning goes through the base class's throttled Set, which calls SetCore to
 * encode the frequency into the report.
 */
using System;

namespace radika
{
	public class RadioSHARK1Tuner:BaseRadioSHARKTuner
	{
		public const int RADIOSHARK1_FMMAX = 108000000;
		public const int RADIOSHARK1_FMMIN = 82800000;

		public RadioSHARK1Tuner(string path)
			: base(path, RADIOSHARK_PID, RADIOSHARK_VID, RADIOSHARK1_VERSION)
		{

		}

		protected override void SetCore(TunerModeType modeType, int frequency)
		{
			byte[] buffer = new byte[7];
			if (modeType == TunerModeType.AM)
			{
				buffer[1] = 0xC0;
				buffer[2] = 0x12;
				// Example: 1000000 Hz gives 1000 + 450 = 1450 = 0x05AA, which is sent as bytes
				// 0x05 and 0xAA.
				var chValue = frequency / RADIOSHARK_AMGRANULARITY + 450;
				buffer[3] = (byte)(chValue / 256);
				buffer[4] = (byte)(chValue & 0xFF);
				buffer[5] = 0x00;
				buffer[6] = 0x00;
			}
			else
			{
				buffer[1] = 0xC0;
				buffer[2] = 0x02;
				// Example: 82800000 Hz gives 828 * 8 + 856 = 7480 = 0x1D38, which is sent as 0x1D
				// and 0x38. Integer division drops anything below 100 kHz.
				var chValue = (frequency / RADIOSHARK_FMGRANULARITY) * 8 + 856;
				buffer[3] = (byte)(chValue / 256);
				buffer[4] = (byte)(chValue & 0xFF);
				buffer[5] = 0x00;
				buffer[6] = 0x00;
			}
			this.WriteDevice(buffer, 0, buffer.Length, RADIOSHARK_AMGRANULARITY);
		}

		protected override void SetChannelCore(int ch)
		{
			// ch is a frequency in Hz and must lie within the current band's range.
			if (ch > this.MaxChannel || ch < this.MinChannel)
			{
				throw new ArgumentOutOfRangeException("ch");
			}


			Set(this.TunerMode, ch);
		}

		protected override void SetTunerModeCore(TunerModeType mode, out int ch, out int minCh, out int maxCh, out int tuningGranularity)
		{
			// Switching bands retunes the device to the band's lowest frequency and reports that
			// frequency as the current channel. Any mode other than FM or AM throws.
			switch (mode)
			{
				case TunerModeType.FM:
                    Set(mode, RADIOSHARK1_FMMIN);
					tuningGranularity = RADIOSHARK_FMGRANULARITY;
					ch = minCh = RADIOSHARK1_FMMIN;
					maxCh = RADIOSHARK1_FMMAX;
					tuningGranularity = RADIOSHARK_FMGRANULARITY;
					break;
				case TunerModeType.AM:
					Set(mode, RADIOSHARK_AMMIN);
					tuningGranularity = RADIOSHARK_AMGRANULARITY;
					ch = minCh = RADIOSHARK_AMMIN;
					maxCh = RADIOSHARK_AMMAX;
					break;
				default:
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		protected override void SetRedLight(bool on)
		{
			byte[] buffer = new byte[7];
			// Byte 1 is 0xA9 for on and 0xA8 for off.
			buffer[1] = (byte)(0xA8 + (on ? 0x01 : 0x00));
			this.WriteDevice(buffer, 0, buffer.Length, RADIOSHARK_AMGRANULARITY);
		}

		protected override void SetBlueLight(byte bright)
		{
			byte[] buffer = new byte[7];
			buffer[1] = 0xA0;
			// Brightness runs from 0 to 255. The base class sends 0xFF on construction and 0 on
			// disposal.
			buffer[2] = bright;
			this.WriteDevice(buffer, 0, buffer.Length, RADIOSHARK_AMGRANULARITY);
		}
	}
}
