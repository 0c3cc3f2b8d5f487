using System;
using System.IO;
using System.Linq;
using DorteRa.Core;
using DorteRa.Scheduler;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// 再生タスク。作るとすぐに自分のスレッドで局につなぎ、チューナーの再生用ライター(デコーダー)が
    /// 書き出すPCMをサウンド出力(RadikaApp.SoundAPI / PlayDevice)へ流す。
    /// 音量・ミュート・ブースト・イコライザはサウンド出力に設定する。
    /// 切断されたら再試行の上限まで再接続し、Stopで止まる。
    /// </summary>
    public class RadikaPlayingTask : RadikaTask
    {
        /// <summary>
        /// 再生は録音より後回しにする(接続数の上限で録音に譲る)
        /// </summary>
        private const int _playingPriority = int.MinValue;

        /// <summary>
        /// これより小さい振幅(最大値に対する割合)を無音とみなす
        /// </summary>
        private const double _silentLevel = 0.001;

        private readonly object _outputGuard = new object();
        private BaseSoundOutputStream _output;
        private bool _outputClosed;
        private long _silentBytes;

        private double _playVolume = 1.0;
        private bool _playMute;
        private int _playVolumeBoost = 100;
        private int[] _playEqualizerValues;

        public RadikaPlayingTask(RadikaApp app, RadikaStation station, ScheduleInstance scheduleInstance = null)
            : base(app, station, _playingPriority, scheduleInstance)
        {
            Message = "開始しています。";
            // The thread starts before the constructor returns, so the properties may be set while
            // Run is already opening the output; that is why they take _outputGuard.
            StartThread("RadikaPlayingTask " + station.Name);
        }

        #region 音量

        /// <summary>
        /// 音量(0.0～1.0)
        /// </summary>
        public double PlayVolume
        {
            get { return _playVolume; }
            set
            {
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("PlayVolume");
                }
                lock (_outputGuard)
                {
                    _playVolume = value;
                    ApplyVolume();
                }
            }
        }

        public bool PlayMute
        {
            get { return _playMute; }
            set
            {
                lock (_outputGuard)
                {
                    _playMute = value;
                    ApplyVolume();
                }
            }
        }

        /// <summary>
        /// 音量ブースト(%、100～200)
        /// </summary>
        public int PlayVolumeBoost
        {
            get { return _playVolumeBoost; }
            set
            {
                if (value < 100 || value > 200)
                {
                    throw new ArgumentOutOfRangeException("PlayVolumeBoost");
                }
                lock (_outputGuard)
                {
                    _playVolumeBoost = value;
                    if (_output != null)
                    {
                        _output.VolumeBoost = value;
                    }
                }
            }
        }

        /// <summary>
        /// イコライザの各帯域のゲイン。nullなら変更しない
        /// </summary>
        public int[] PlayEqualizerValues
        {
            get { return _playEqualizerValues; }
            set
            {
                lock (_outputGuard)
                {
                    _playEqualizerValues = value;
                    // A null value is stored but not pushed to the output; the stored value is
                    // applied to each output opened later.
                    if (_output != null && value != null)
                    {
                        _output.EqualizerParams = value;
                    }
                }
            }
        }

        /// <summary>
        /// サウンド出力がイコライザを持っていればtrue
        /// </summary>
        public bool EnableEqualizer
        {
            get
            {
                lock (_outputGuard)
                {
                    return _output != null && _output.EnableEqualizer;
                }
            }
        }

        /// <summary>
        /// _outputGuardをロックして呼ぶ
        /// </summary>
        private void ApplyVolume()
        {
            if (_output != null)
            {
                // Mute sends 0 to the output but keeps _playVolume, so unmuting restores the
                // previous level.
                _output.Volume = _playMute ? 0.0 : _playVolume;
            }
        }

        #endregion

        #region 統計

        /// <summary>
        /// チャンネルごとの音量。再生していなければ空
        /// </summary>
        public Peak[] CurrentLvel
        {
            get
            {
                lock (_outputGuard)
                {
                    if (_output == null)
                    {
                        return new Peak[0];
                    }
                    double[] level = _output.CurrentLvel;
                    double[] rate = _output.LevelRate;
                    double[] max = _output.MaxLevel;
                    Peak[] peaks = new Peak[_output.Channels];
                    for (int i = 0; i < peaks.Length; i++)
                    {
                        peaks[i] = new Peak()
                        {
                            Level = i < level.Length ? level[i] : 0,
                            LevelRate = i < rate.Length ? rate[i] : 0,
                            MaxLevel = i < max.Length ? max[i] : 0,
                        };
                    }
                    return peaks;
                }
            }
        }

        /// <summary>
        /// 再生バッファの溜まり具合(0.0～1.0)
        /// </summary>
        public double BufferingRate
        {
            get
            {
                lock (_outputGuard)
                {
                    return _output == null ? 0 : _output.BufferingRate;
                }
            }
        }

        /// <summary>
        /// 無音が続いている秒数
        /// </summary>
        public double SilentSeconds
        {
            get
            {
                lock (_outputGuard)
                {
                    if (_output == null)
                    {
                        return 0;
                    }
                    // For example, 44100 Hz stereo 16-bit is 176400 bytes per second, so 352800
                    // silent bytes give 2.0 seconds.
                    return (double)_silentBytes / _output.AverageBytesPerSecond;
                }
            }
        }

        #endregion

        protected override void Run()
        {
            int failures = 0;
            IAMFWriter writer = null;
            try
            {
                while (!IsStopRequested)
                {
                    try
                    {
                        if (Reader == null)
                        {
                            Message = "接続しています。";
                            // A reader of null means there is no connection; the writer left over
                            // from the previous connection is dropped before connecting again.
                            if (writer != null)
                            {
                                writer.Dispose();
                                writer = null;
                            }
                            IAMFWriterPlugin wp;
                            Connect(new PlayerPCMStream(this), out wp);
                            // Connecting can take a while, so a Stop that arrives during it is
                            // checked before a writer is created.
                            if (IsStopRequested)
                            {
                                break;
                            }
                            if (wp == null)
                            {
                                throw new AMFWriterException("再生用のライターがありません。");
                            }
                            // 再生用のプラグインはファイルを作らない
                            string fileName = "";
                            writer = wp.Create(ref fileName, App.FileNameNumberDigits, new AudioTag());
                            Message = "再生中です。";
                        }
                        AMFPacket packet = ReadPacket();
                        // A null packet means the stream ended, which ends playback without a
                        // retry.
                        if (packet == null)
                        {
                            break;
                        }
                        writer.Write(packet);
                        // The first successful write after a failure clears the error state and
                        // resets the retry count.
                        if (failures > 0)
                        {
                            failures = 0;
                            Error = null;
                            Message = "再生中です。";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only CheckedException and IOException are retried; anything else is
                        // rethrown and ends the thread with the writer disposed in finally.
                        if (!(ex is CheckedException || ex is IOException))
                        {
                            throw;
                        }
                        // Closing the output during Stop makes the blocked write fail with
                        // IOException; this ends the loop without recording that as an error.
                        if (IsStopRequested)
                        {
                            break;
                        }
                        Error = ex;
                        Message = ex.Message;
                        CloseConnection(false);
                        if (writer != null)
                        {
                            try
                            {
                                writer.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                            writer = null;
                        }
                        failures++;
                        if (!WaitRetry(failures))
                        {
                            // Giving up is reported only when it was not caused by Stop.
                            if (!IsStopRequested)
                            {
                                Message = "再生を中止しました。" + ex.Message;
                                App.OnError(Station.Name + " を再生できませんでした。", ex);
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (writer != null)
                {
                    try
                    {
                        writer.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (Error == null)
            {
                Message = "再生を終了しました。";
            }
        }

        protected override void OnFinished()
        {
            CloseOutput();
        }

        protected override void OnStopped()
        {
            // スレッドが出力への書き込みで止まったままでも、出力を閉じれば戻る
            CloseOutput();
        }

        private void CloseOutput()
        {
            BaseSoundOutputStream output;
            lock (_outputGuard)
            {
                output = _output;
                _output = null;
                // Once set, this flag makes every later PrepareOutput throw IOException, so a
                // reconnect after Stop cannot open the device again.
                _outputClosed = true;
            }
            // Dispose runs outside the lock so property getters and setters are not held up while
            // the device shuts down.
            if (output != null)
            {
                output.Dispose();
            }
        }

        /// <summary>
        /// デコーダーが決めたフォーマットでサウンド出力を用意する。同じフォーマットの出力があればそのまま使う
        /// </summary>
        private void PrepareOutput(int samplerate, short channels, short bit)
        {
            BaseSoundOutputStream old = null;
            lock (_outputGuard)
            {
                if (_outputClosed)
                {
                    throw new IOException("再生は停止しています。");
                }
                if (_output != null)
                {
                    // A reconnect that reports the same format keeps the open device, so playback
                    // continues without reopening it.
                    if (_output.Samplerate == samplerate && _output.Channels == channels && _output.Bit == bit)
                    {
                        return;
                    }
                    old = _output;
                    _output = null;
                }
            }
            if (old != null)
            {
                // The old device is disposed outside the lock, after it has been detached from
                // _output.
                old.Dispose();
            }

            BaseSoundOutputStream output;
            try
            {
                switch (App.SoundAPI)
                {
                    case SoundAPI.WaveOut:
                        output = new WaveOutputStream(App.PlayDevice, samplerate, bit, channels, App.PlayBufferMilliSeconds);
                        break;
                    case SoundAPI.DSound:
                    default:
                        // Any SoundAPI value other than WaveOut uses DirectSound.
                        output = new DSoundOutputStream(App.PlayDevice, samplerate, bit, channels, App.PlayBufferMilliSeconds);
                        break;
                }
            }
            catch (DllNotFoundException ex)
            {
                // Turned into IOException so Run counts a missing sound library as a retryable
                // failure instead of letting the thread end with an unhandled exception.
                throw new IOException("サウンドデバイスを開けませんでした。", ex);
            }
            catch (EntryPointNotFoundException ex)
            {
                throw new IOException("サウンドデバイスを開けませんでした。", ex);
            }

            lock (_outputGuard)
            {
                // Creating the device happens outside the lock, so Stop may have closed the task
                // meanwhile; a device opened after that is disposed here instead of being kept
                // alive with nothing left to close it.
                if (_outputClosed)
                {
                    output.Dispose();
                    throw new IOException("再生は停止しています。");
                }
                _output = output;
                // Silence is counted afresh for each new output.
                _silentBytes = 0;
                ApplyVolume();
                _output.VolumeBoost = _playVolumeBoost;
                if (_playEqualizerValues != null)
                {
                    try
                    {
                        // A stored value that the new output rejects is skipped so that opening
                        // the device still succeeds.
                        _output.EqualizerParams = _playEqualizerValues;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // 範囲外の保存値は使わない
                    }
                }
            }
        }

        /// <summary>
        /// PCMをサウンド出力に書く。バッファに空きができるまで待つ
        /// </summary>
        private void WriteOutput(byte[] buffer, int offset, int count)
        {
            BaseSoundOutputStream output;
            lock (_outputGuard)
            {
                output = _output;
                if (output == null)
                {
                    throw new IOException("PCMのフォーマットが決まっていません。");
                }
                if (IsSilent(buffer, offset, count, output.Bit, output.BlockAlign))
                {
                    _silentBytes += count;
                }
                else
                {
                    _silentBytes = 0;
                }
            }
            // Written outside the lock because this call blocks until the buffer has room; holding
            // _outputGuard here would stall the volume setters and CloseOutput.
            output.Write(buffer, offset, count);
        }

        private static bool IsSilent(byte[] buffer, int offset, int count, short bit, short blockAlign)
        {
            int max = 0;
            switch (bit)
            {
                case 8:
                    for (int i = offset; i < offset + count; i++)
                    {
                        max = Math.Max(max, Math.Abs(buffer[i] - 0x80));
                    }
                    // 8-bit PCM is unsigned and centred on 0x80; the threshold is 0x80 * 0.001 =
                    // 0.128, so only a block that is exactly 0x80 throughout counts as silent.
                    return max < 0x80 * _silentLevel;
                case 16:
                    // A trailing odd byte is skipped rather than read past the count.
                    for (int i = offset; i + 1 < offset + count; i += 2)
                    {
                        max = Math.Max(max, Math.Abs((int)BitConverter.ToInt16(buffer, i)));
                    }
                    // The threshold is 0x8000 * 0.001 = 32.768, so a block whose largest absolute
                    // sample is 32 or less counts as silent.
                    return max < 0x8000 * _silentLevel;
                default:
                    // Other bit depths are never treated as silent, so the silence counter stays
                    // at zero for them.
                    return false;
            }
        }

        /// <summary>
        /// チューナーの再生用ライター(デコーダー)の書き出し先。
        /// フォーマットを受け取るとタスクのサウンド出力を用意し、PCMをそこへ渡す。
        /// デコーダーと一緒に破棄されても、サウンド出力は閉じない(再接続で使い続ける)
        /// </summary>
        private class PlayerPCMStream : BasePCMStream
        {
            private readonly RadikaPlayingTask _task;
            private int _samplerate;
            private short _channels;
            private short _bit;
            private bool _initialized;

            public PlayerPCMStream(RadikaPlayingTask task)
            {
                _task = task;
            }

            public override short Channels { get { return _channels; } }
            public override short Bit { get { return _bit; } }
            public override int Samplerate { get { return _samplerate; } }
            public override bool InitializedFormat { get { return _initialized; } }

            public override void InitializeFormat(int samplerate, short channels, short bit)
            {
                CheckFormat(samplerate, channels, bit);
                // The output is prepared before the format is stored, so if preparing throws,
                // _initialized stays false and Write keeps rejecting data.
                _task.PrepareOutput(samplerate, channels, bit);
                _samplerate = samplerate;
                _channels = channels;
                _bit = bit;
                _initialized = true;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!_initialized)
                {
                    throw new IOException("PCMのフォーマットが決まっていません。");
                }
                _task.WriteOutput(buffer, offset, count);
            }

            public override bool CanWrite { get { return true; } }

            public override void Flush()
            {
            }
        }
    }
}
