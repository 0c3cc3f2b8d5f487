/*
 * Drives an HID radio tuner through feature reports. 64-byte reports switch the band, set a
 * frequency or start a hardware scan, and a 13-byte report read back gives the signal level and
 * the current frequency. Frequencies are handled in Hz and divided by the band's step before being
 * sent, then multiplied back by TuningGranularity when read. AutoScanCore starts the device's own
 * scan, then polls the state until the frequency stops changing for RDPC_101_READWAITTIME.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace radika
{
    public class RDPC_101Tuner : HIDRadioTuner
    {
        /// <summary>
        /// Raw value of byte 1 of the status report, as returned by GetState.
        /// </summary>
        private enum TunerState
        {
            Default = 0x01,
            Scanning = 0x11
        }

        // チューナーの読み込みが安定する待機時間
        public const ushort RDPC_101_READWAITTIME = 3000;

        public const ushort PID = 0x818A;
        public const ushort VID = 0x10C4;
        public const ushort VERSION = 0x0100;

        /// <summary>
        /// Band limits in Hz, FM 76 to 90 MHz and AM 522 to 1629 kHz; SetTuner rejects frequencies
        /// outside them.
        /// </summary>
        public const UInt32 FMMAX = 90000000;
        public const UInt32 FMMIN = 76000000;
        public const UInt32 AMMAX = 1629000;
        public const UInt32 AMMIN = 522000;

        /// <summary>
        /// Size in Hz of one unit of the number sent to the device: 1 kHz for AM, 10 kHz for FM.
        /// </summary>
        public const UInt32 AMGRANULARITY = 1000;
        public const UInt32 FMGRANULARITY = 10000;

        public RDPC_101Tuner(String path)
            : base(path, PID, VID, VERSION)
        {
            // If switching to AM throws, the tuner is disposed before the exception is rethrown,
            // so the partly built object is released.
            try
            {
                TunerMode = TunerModeType.AM;
            }
            catch
            {
                this.Dispose();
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
                return TunerModeType.FM | TunerModeType.AM;
            }
        }

        /// <summary>
        /// Every read throws RadioTunerException.
        /// </summary>
        public override bool SignalPresent
        {
            get
            {
                // チャンネルが見つかったか検出できない.
                throw new RadioTunerException("対応していません");
            }
        }

        public override double SignalStrength
        {
            get
            {
                // The level comes from GetState, scaled to the range 0 to 1.
                int freq;
                float s;
                GetState(out freq, out s);
                return s;
            }
        }

        public override Dictionary<string, object> TunerInformation
        {
            get
            {
                return new Dictionary<string, object>();
            }
        }

        protected override void SetChannelCore(int ch)
        {
            // ch is a frequency in Hz for the current band, for example 954000 in AM. A value
            // outside the band makes SetTuner throw ArgumentOutOfRangeException.
            this.SetTuner(this.TunerMode, (uint)ch);
        }

        protected override void SetTunerModeCore(TunerModeType mode, out int ch, out int minCh, out int maxCh, out int tuningGranularity)
        {
            switch (mode)
            {
                case TunerModeType.FM:
                    // The band is switched first, then tuned to its lowest frequency, and that
                    // frequency is reported back as the current channel together with the band
                    // limits and step.
                    SetTuner(mode);
                    SetTuner(mode, FMMIN);

                    ch = minCh = (int)FMMIN;
                    maxCh = (int)FMMAX;
                    tuningGranularity = (int)FMGRANULARITY;
                    break;
                case TunerModeType.AM:
                    SetTuner(mode);
                    SetTuner(mode, AMMIN);

                    ch = minCh = (int)AMMIN;
                    maxCh = (int)AMMAX;
                    tuningGranularity = (int)AMGRANULARITY;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }

        protected override int AutoScanCore(bool up, int skip, WaitHandle cancel)
        {
            int freqency = 0;
            int ct0 = Environment.TickCount;

            float s;
            this.GetState(out freqency, out s);

            /* 自動スキャンを始動 */
            byte[] buff1 = new byte[64];
            // Report 0x09 starts the scan; its second byte is 1 for an upward scan and 2 for a
            // downward one.
            buff1[0] = 0x09;
            buff1[1] = (byte)(0x01 + ((up == true) ? 0x00 : 0x01));
            this.SetFeature(buff1, 0, buff1.Length);

            int nprevFreqency;
            while (true)
            {
                if (cancel != null)
                {
                    // WaitOne(0) checks the handle without blocking, once per poll.
                    if (cancel.WaitOne(0))
                    {
                        // キャンセルされました。
                        throw new RadioTunerException("スキャンがCancelされました。チューナーを破棄してください。");
                    }
                }

                GetState(out nprevFreqency, out s);

                // Any change restarts the timer, so the loop ends only after the frequency has
                // stayed the same for more than 3000 TickCount milliseconds. The subtraction wraps
                // in C#'s default unchecked context, so a TickCount rollover does not break the
                // timing.
                if (freqency != nprevFreqency)
                {
                    // 変化した
                    ct0 = Environment.TickCount;
                }
                else
                {
                    // 変化しない
                    if ((Environment.TickCount - ct0) > RDPC_101Tuner.RDPC_101_READWAITTIME)
                    {
                        // 安定
                        break; 
                    }
                }
                freqency = nprevFreqency;
            }

            return nprevFreqency;
        }

        private void SetTuner(TunerModeType modeType, UInt32 frequency)
        {
            byte[] buff = new byte[64];
            if (modeType == TunerModeType.AM)
            {
                if (frequency > RDPC_101Tuner.AMMAX || frequency < RDPC_101Tuner.AMMIN)
                {
                    throw new ArgumentOutOfRangeException("frequency");
                }

                if (TunerMode != TunerModeType.AM)
                {
                    this.SetTuner(modeType);
                }

                // AMは周波数を1000で割る[Hz]-->[kHz]
                UInt16 chi = (UInt16)(frequency / RDPC_101Tuner.AMGRANULARITY);
                byte[] cha;
                cha = BitConverter.GetBytes(chi);

                // Example: 954000 Hz / 1000 = 954 = 0x03BA. BitConverter.GetBytes returns bytes in
                // machine order, little-endian on common platforms, so cha[1] is 0x03 and the
                // report sends the high byte first: 0x02 0x03 0xBA.
                buff[0] = 0x02;
                buff[1] = cha[1];
                buff[2] = cha[0];
            }
            else if (modeType == TunerModeType.FM)
            {
                if (frequency > RDPC_101Tuner.FMMAX || frequency < RDPC_101Tuner.FMMIN)
                {
                    throw new ArgumentOutOfRangeException("frequency");
                }

                if (TunerMode != TunerModeType.FM)
                {
                    this.SetTuner(modeType);
                }

                // FMは周波数を10000で割る[Hz]-->[10kHz]
                UInt16 chi = (UInt16)(frequency / RDPC_101Tuner.FMGRANULARITY);
                byte[] cha;
                cha = BitConverter.GetBytes(chi);

                // FM example: 80000000 Hz / 10000 = 8000 = 0x1F40, sent as 0x02 0x1F 0x40.
                buff[0] = 0x02;
                buff[1] = cha[1];
                buff[2] = cha[0];
            }
            else
            {
                throw new ArgumentOutOfRangeException("modeType");
            }

            this.SetFeature(buff, 0, buff.Length);

            return;
        }

        /// <summary>
        /// Sends mode report 0x0A, whose second byte is 0x80 for AM and 0x02 for FM. Any other mode
        /// sends a report of all zero bytes.
        /// </summary>
        private void SetTuner(TunerModeType modeType)
        {
            byte[] buff = new byte[64];

            // モード変更パケット
            if (modeType == TunerModeType.AM)
            {
                buff[0] = 0x0A;
                buff[1] = 0x80;
            }
            else if (modeType == TunerModeType.FM)
            {
                buff[0] = 0x0A;
                buff[1] = 0x02;
            }

            this.SetFeature(buff, 0, buff.Length);
        }

        /// <summary>
        /// Reads the status report. Byte 1 is the state, byte 2 the signal level scaled to 0 to 1,
        /// and bytes 3 and 4 the frequency, high byte first, times TuningGranularity. Example with
        /// AM granularity 1000: bytes 0x03 0xBA give 954 × 1000 = 954000 Hz.
        /// </summary>
        private TunerState GetState(out int freq, out float s)
        {
            byte[] buff = new byte[13];

            // ステータスパケット
            buff[0] = 0x12;

            // チューナー情報の読み出し
            this.ReadDevice(buff, 0, buff.Length, 3000);

            // シグナル
            s = (float)(buff[2] / 255.0);

            // 周波数
            freq = (buff[4] | buff[3] << 8) * this.TuningGranularity;
            return (TunerState)(buff[1]);
        }
    }
}
