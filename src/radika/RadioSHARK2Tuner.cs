/*
 * Drives the second-model RadioSHARK over HID with 8-byte reports. It handles tuning, band
 * switching between AM 530–1710 kHz and FM 76–108 MHz, and the red and blue lights. Channels are
 * frequencies in Hz, and tuning goes through the base class's throttled Set, which calls SetCore
 * to pack the frequency.
 */
using DorteRa.Core;
using System;


namespace radika
{
	public class RadioSHARK2Tuner : BaseRadioSHARKTuner
	{
        
		public const int RADIOSHARK2_FMMAX = 108000000;
		public const int RADIOSHARK2_FMMIN = 76000000;

		public RadioSHARK2Tuner(string path)
			: base(path, RADIOSHARK_PID, RADIOSHARK_VID, RADIOSHARK2_VERSION)
		{

		}

		protected override void SetCore(TunerModeType modeType, int frequency)
		{
			byte[] buffer = new byte[8];
			if (modeType == TunerModeType.AM)
			{
				buffer[1] = 0x81;
				// Example: 1000000 Hz gives 1000 - 21 = 979. Byte 2 is (979 >> 6) | 64 = 79 =
				// 0x4F, and byte 3 is the low byte of 979 << 2, which is 0x4C.
				var chValue = frequency / RADIOSHARK_AMGRANULARITY - 21;
				buffer[2] = (byte)((chValue >> 6) | 64);
				buffer[3] = (byte)(chValue << 2);
				buffer[4] = 0xF3;
				buffer[5] = 0x36;
				buffer[6] = 0x00;
				buffer[7] = 0x24;
			}
			else
			{
				buffer[1] = 0x81;
				// Example: 76000000 Hz gives 760 * 2 - 3 = 1517 = 0x05ED, which is sent as 0x05
				// and 0xED.
				var chValue = (frequency / RADIOSHARK_FMGRANULARITY) * 2 - 3;
				buffer[2] = (byte)(chValue / 256);
				buffer[3] = (byte)(chValue & 0xFF);
				buffer[4] = 0x33;
				buffer[5] = 0x04;
				buffer[6] = 0x00;
				buffer[7] = 0x28;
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
                    Set(mode, RADIOSHARK2_FMMIN);
					tuningGranularity = RADIOSHARK_FMGRANULARITY;
					ch = minCh = RADIOSHARK2_FMMIN;
					maxCh = RADIOSHARK2_FMMAX;
					tuningGranularity = RADIOSHARK_FMGRANULARITY;
					break;
				case TunerModeType.AM:
					Set(mode, RADIOSHARK_AMMIN);
					ch = minCh = RADIOSHARK_AMMIN;
					maxCh = RADIOSHARK_AMMAX;
					tuningGranularity = RADIOSHARK_AMGRANULARITY;
					break;
				default:
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		protected override void SetRedLight(bool on)
		{
			byte[] buffer = new byte[8];
			// The red light uses command 0x84 with 1 or 0 in byte 2. The blue light below uses
			// 0x83 with the brightness value.
			buffer[1] = 0x84;
			buffer[2] = (byte)(on ? 0x01 : 0x00);
			this.WriteDevice(buffer, 0, buffer.Length, RADIOSHARK_AMGRANULARITY);
		}

		protected override void SetBlueLight(byte bright)
		{
			byte[] buffer = new byte[8];
			buffer[1] = 0x83;
			buffer[2] = bright;
			this.WriteDevice(buffer, 0, buffer.Length, RADIOSHARK_AMGRANULARITY);
		}
	}
}
