/*
 * Drives a USB HID radio receiver through 64-byte feature reports; the plugin identifies the
 * device by its product, vendor and version numbers and wraps each tuner it creates. The tuner
 * offers AM, FM and an ORIGINAL mode that only switches line mode on. Changing mode goes through
 * SetTunerModeCore, which selects the band and then tunes to its lowest frequency. Channels are
 * absolute frequencies in Hz, sent to the device as a count of tuning steps. Status reads write a
 * query report and then read the reply, and every status path throws in ORIGINAL mode.
 */
using System;
using System.Runtime.InteropServices;

namespace radika
{
    [Guid("672CDC00-16F4-42BA-9396-A800792E081C")]
    public class PCA_RCU2TunerPlugin : HIDRadioTunerPlugin
    {
        public override string Title
        {
            get { return "PCA-RCU2"; }
        }

        public override string Description
        {
            get { return "PCA-RCU2を操作可能にします。"; }
        }

        public override IRadioTuner Create(string path)
        {
            // Hands the wrapper a factory for the given device path instead of an already built
            // tuner.
            return new SingleResourceRadioTuner<PCA_RCU2Tuner>(() => new PCA_RCU2Tuner(path));
        }

        public PCA_RCU2TunerPlugin()
            : base(PCA_RCU2Tuner.PCA_RCU2_PID, PCA_RCU2Tuner.PCA_RCU2_VID, PCA_RCU2Tuner.PCA_RCU2_VERSION)
        {
        }
    }
    public class PCA_RCU2Tuner : HIDRadioTuner
    {
        public const UInt16 PCA_RCU2_PID = 0x5205;
        public const UInt16 PCA_RCU2_VID = 0x117f;
        public const UInt16 PCA_RCU2_VERSION = 0x0100;

        /// <summary>
        /// Band limits in Hz: FM 76–108 MHz, AM 522–1710 kHz.
        /// </summary>
        public const UInt32 PCA_RCU2_FMMAX = 108000000;
        public const UInt32 PCA_RCU2_FMMIN = 76000000;

        public const UInt32 PCA_RCU2_AMMAX = 1710000;
        public const UInt32 PCA_RCU2_AMMIN = 522000;

        /// <summary>
        /// Step sizes in Hz used to turn a frequency into the 16-bit value sent to the device: 1
        /// kHz for AM and 10 kHz for FM.
        /// </summary>
        public const UInt32 PCA_RCU2_AMGRANULARITY = 1000;
        public const UInt32 PCA_RCU2_FMGRANULARITY = 10000;

        public PCA_RCU2Tuner(string path)
            : base(path, PCA_RCU2_PID, PCA_RCU2_VID, PCA_RCU2_VERSION)
        {
            // If selecting the initial AM band fails, the tuner is disposed before the exception
            // is rethrown, so the caller never holds a half-set-up instance.
            try
            {
                TunerMode = TunerModeType.AM;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        public override TunerModeType DefaultTunerMode
        {
            get
            {
                return TunerModeType.AM;
            }
        }

        public override TunerModeType AvailableTunerMode
        {
            get
            {
                return TunerModeType.FM | TunerModeType.AM | TunerModeType.ORIGINAL;
            }
        }


        public override bool SignalPresent
        {
            get
            {
                int freq;
                float s;
                bool p;
                // Each read of this property sends a fresh status query to the device;
                // SignalStrength does the same.
                GetState(out freq, out s, out p);
                return p;
            }
        }

        public override double SignalStrength
        {
            get
            {
                int freq;
                float s;
                bool p;
                GetState(out freq, out s, out p);
                return s;
            }
        }

        public override System.Collections.Generic.Dictionary<string, object> TunerInformation
        {
            get
            {
                // Returns a new empty dictionary on every call; this tuner reports no extra
                // information.
                return new System.Collections.Generic.Dictionary<string, object>();
            }
        }

        protected override void SetChannelCore(int ch)
        {
            // ch is a frequency in Hz within the current mode's range, for example 80000000 in FM
            // mode.
            SetTuner(TunerMode, (uint)ch);
        }

        protected override void SetTunerModeCore(TunerModeType mode, out int ch, out int minCh, out int maxCh, out int tuningGranularity)
        {
            // Each band case selects the band, tunes to its minimum, and reports the range and
            // step back to the base class. ORIGINAL reports all zeros because it has no tunable
            // range.
            switch (mode)
            {
                case TunerModeType.FM:
                    SetTuner(mode);
                    SetTuner(mode, PCA_RCU2_FMMIN);
                    ch = minCh = 76000000;
                    maxCh = 108000000;
                    tuningGranularity = 10000;
                    break;
                case TunerModeType.AM:
                    SetTuner(mode);
                    SetTuner(mode, PCA_RCU2_AMMIN);
                    ch = minCh = 522000;
                    maxCh = 1710000;
                    tuningGranularity = 1000;
                    break;
                case TunerModeType.ORIGINAL:
                    SetTuner(mode);
                    ch = minCh = 0;
                    maxCh = 0;
                    tuningGranularity = 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        protected override int AutoScanCore(bool up, int skip, System.Threading.WaitHandle cancel)
        {
            if (TunerMode == TunerModeType.ORIGINAL)
            {
                throw new RadioTunerException("対応していません");
            }
            // Starts a hardware seek in the current band and the requested direction.
            var buffer = new byte[0x40];
            buffer[0] = 0xf0;
            buffer[1] = (byte)(TunerModeType.AM == TunerMode ? 0x41 : 0x21);
            buffer[2] = (byte)(up ? 0x0C : 0x04);
            SetFeature(buffer, 0, buffer.Length);

            byte[] state;
            // Polls until the first status byte differs from 0x80. The cancel handle is checked
            // before each poll, and cancelling throws rather than returning.
            do
            {
                if (cancel != null && cancel.WaitOne(0))
                {
                    throw new RadioTunerException("スキャンがCancelされました。チューナーを破棄してください。");
                }
                buffer = new byte[0x40];
                buffer[0] = 0xf0;
                buffer[1] = 0x14;
                SetFeature(buffer, 0, buffer.Length);
                state = GetState();
            } while (state[0] == 0x80);

            int freq;
            float s;
            bool p;
            // The frequency found is read with a separate status query after the seek ends.
            GetState(out freq, out s, out p);
            return freq;
        }

        private void SetTuner(TunerModeType modeType, uint frequency)
        {
            if (modeType == TunerModeType.AM)
            {
                if (frequency > PCA_RCU2_AMMAX
                    || frequency < PCA_RCU2_AMMIN)
                {
                    throw new ArgumentOutOfRangeException("frequency");
                }
                if (TunerMode != TunerModeType.AM)
                {
                    SetTuner(modeType);
                }
                var buffer = new byte[0x40];
                // The frequency becomes a big-endian step count in bytes 3 and 4; for example
                // 1000000 Hz / 1000 = 1000 = 0x03E8, so byte 3 is 0x03 and byte 4 is 0xE8.
                ushort amf = (ushort)(frequency / PCA_RCU2_AMGRANULARITY);
                buffer[0] = 0xf0;
                buffer[1] = 0x40;
                buffer[2] = 0x00;
                buffer[3] = (byte)((amf & 0xff00) >> 8);
                buffer[4] = (byte)(amf & 0xff);
                SetFeature(buffer, 0, buffer.Length);
            }
            else if (modeType == TunerModeType.FM)
            {
                if (frequency > PCA_RCU2_FMMAX
                || frequency < PCA_RCU2_FMMIN)
                {
                    throw new ArgumentOutOfRangeException("frequency");
                }
                if (TunerMode != TunerModeType.FM)
                {
                    SetTuner(modeType);
                }
                var buffer = new byte[0x40];
                // Same encoding with 10 kHz steps: 80000000 Hz gives 8000 = 0x1F40, so the bytes
                // are 0x1F and 0x40. The maximum of 108 MHz gives 10800, well within 16 bits.
                ushort fmf = (ushort)(frequency / PCA_RCU2_FMGRANULARITY);
                buffer[0] = 0xf0;
                buffer[1] = 0x20;
                buffer[2] = 0x00;
                buffer[3] = (byte)((fmf & 0xff00) >> 8);
                buffer[4] = (byte)(fmf & 0xff);
                SetFeature(buffer, 0, buffer.Length);
            }
            else if (modeType == TunerModeType.ORIGINAL)
            {
                // The frequency is unsigned, so this rejects every value except 0.
                if (frequency > 0
                    || frequency < 0)
                {
                    throw new ArgumentOutOfRangeException("frequency");
                }
                if (TunerMode != TunerModeType.ORIGINAL)
                {
                    SetTuner(modeType);
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("modeType");
            }
        }

        private void SetTuner(TunerModeType modeType)
        {
            // Band selection writes 0xff into both frequency bytes instead of a real step count;
            // actual tuning is done by the two-argument overload.
            var buffer = new byte[0x40];
            if (modeType == TunerModeType.AM)
            {
                SetLineMode(false);
                buffer[0] = 0xf0;
                buffer[1] = 0x40;
                buffer[2] = 0x00;
                buffer[3] = 0xff;
                buffer[4] = 0xff;
                SetFeature(buffer, 0, buffer.Length);
            }
            else if (modeType == TunerModeType.FM)
            {
                SetLineMode(false);
                buffer[0] = 0xf0;
                buffer[1] = 0x20;
                buffer[2] = 0x00;
                buffer[3] = 0xff;
                buffer[4] = 0xff;
                SetFeature(buffer, 0, buffer.Length);

            }
            else if (modeType == TunerModeType.ORIGINAL)
            {
                SetLineMode(true);
            }
        }

        private void SetLineMode(bool line)
        {
            var buffer = new byte[0x40];
            buffer[0] = 0xf0;
            buffer[1] = 0xa0;
            // true sends 0x00 and false sends 0x01 in byte 2; AM and FM always pass false, and
            // ORIGINAL passes true.
            buffer[2] = (byte)(line ? 0x00 : 0x01);
            SetFeature(buffer, 0, buffer.Length);
        }

        private byte[] GetState()
        {
            if (TunerMode == TunerModeType.ORIGINAL)
            {
                throw new RadioTunerException("対応していません");
            }
            var buffer = new byte[0x40];
            buffer[0] = 0xf2;
            GetFeature(buffer, 0, buffer.Length);
            return buffer;
        }

        private void GetState(out int freq, out float s, out bool p)
        {
            if (TunerMode == TunerModeType.ORIGINAL)
            {
                throw new RadioTunerException("対応していません");
            }
            var buffer = new byte[0x40];
            buffer[0] = 0xf0;
            buffer[1] = (byte)(TunerModeType.AM == TunerMode ? 0x42 : 0x22);
            buffer[2] = 0x01; // 更新してから取れ
            SetFeature(buffer, 0, buffer.Length);
            var data = GetState();
            // Byte 4 is scaled to 0..1, so 0x80 gives about 0.502; any nonzero byte 5 counts as
            // signal present.
            s = (float)(data[4] / (double)0xff);
            p = data[5] > 0;
            // Bytes 2 and 3 form a big-endian step count that is multiplied by the current step
            // size; for example 0x1F, 0x40 in FM give 8000 × 10000 = 80000000 Hz.
            freq = (((data[3] | (data[2] << 8)) *
                TuningGranularity));
        }
    }
}
