using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DorteRa.Core;
using DorteRa.Scheduler;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// 局につないで動くタスク(録音・再生)の基本クラス。
    /// 自分のスレッドでチューナーのリーダーからAMFパケットを読み、ライターへ書き出す。
    /// チューナーはRadikaApp.TunerDevicesの順に、その局を扱えるものを探して使う。
    /// </summary>
    public abstract class RadikaTask
    {
        /// <summary>
        /// Stopがスレッドの終了を待つ時間
        /// </summary>
        private const int _stopTimeoutMilliSeconds = 10000;

        private readonly object _sync = new object();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;
        private volatile bool _stopRequested;
        private volatile bool _finished;

        private ITunerDevice _device;
        private ITunerDevicePlugin _devicePlugin;
        private IAMFReader _reader;

        protected RadikaApp App { get; private set; }

        public RadikaStation Station { get; private set; }

        /// <summary>
        /// チューナーへの接続の優先度
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// このタスクを始めたスケジュールのインスタンス。手動ならnull
        /// </summary>
        public ScheduleInstance ScheduleInstance { get; private set; }

        /// <summary>
        /// 使っているチューナーの名前
        /// </summary>
        public string TunaerName { get; private set; }

        /// <summary>
        /// 接続を試みた回数
        /// </summary>
        public int ConnectingCount { get; private set; }

        /// <summary>
        /// 受信速度(Bytes/sec)。接続していなければ0
        /// </summary>
        public int ByteSpeed
        {
            get
            {
                lock (_sync)
                {
                    // Returns 0 when not connected or when the reader is already disposed, so the
                    // UI can poll this at any time.
                    if (_reader == null)
                    {
                        return 0;
                    }
                    try
                    {
                        return _reader.ByteSpeed;
                    }
                    catch (ObjectDisposedException)
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// 最後に起きたエラー。無ければnull
        /// </summary>
        public Exception Error { get; protected set; }

        /// <summary>
        /// 状態の説明
        /// </summary>
        public string Message { get; protected set; }

        /// <summary>
        /// スレッドが動いている(後始末を含む)ならtrue
        /// </summary>
        public bool IsActive
        {
            get { return !_finished; }
        }

        /// <summary>
        /// Stopが呼ばれた
        /// </summary>
        protected bool IsStopRequested
        {
            get { return _stopRequested; }
        }

        protected RadikaTask(RadikaApp app, RadikaStation station, int priority, ScheduleInstance scheduleInstance)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            if (station == null)
            {
                throw new ArgumentNullException("station");
            }
            App = app;
            Station = station;
            Priority = priority;
            ScheduleInstance = scheduleInstance;
            TunaerName = "";
            Message = "";
        }

        /// <summary>
        /// スレッドを始める。派生クラスのコンストラクタの最後で呼ぶ
        /// </summary>
        protected void StartThread(string name)
        {
            // Run starts at once on the new thread, so the derived class's fields must already be
            // set. Call this only once.
            _thread = new Thread(ThreadProc);
            _thread.Name = name;
            // 終了時に止まっていないスレッドがプロセスを残さないように。後始末はStopが待つ
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void ThreadProc()
        {
            try
            {
                Run();
            }
            catch (Exception ex)
            {
                // ここまで来るのは想定外の例外。プロセスを落とさずに報告する
                Error = ex;
                Message = ex.Message;
                try
                {
                    App.OnError(Station.Name + " : 予期しないエラーで停止しました。", ex);
                }
                catch
                {
                }
            }
            finally
            {
                // Order matters: the connection closes first, then OnFinished runs, and _finished
                // is set last so IsActive stays true until cleanup is done.
                CloseConnection(true);
                OnFinished();
                _finished = true;
            }
        }

        /// <summary>
        /// スレッドの本体
        /// </summary>
        protected abstract void Run();

        /// <summary>
        /// スレッドの最後(接続を閉じた後)に呼ばれる
        /// </summary>
        protected virtual void OnFinished()
        {
        }

        /// <summary>
        /// 止める。読み出し中のリーダーを閉じ、スレッドの後始末を待つ(最大10秒)。
        /// スケジュールのインスタンスがあればそれも完了させる。2回目以降は何もしない
        /// </summary>
        public void Stop()
        {
            IAMFReader reader;
            lock (_sync)
            {
                // _stopRequested is set under the lock together with _stop, so SetReader cannot
                // install a reader after Stop has already collected it.
                if (_stopRequested)
                {
                    return;
                }
                _stopRequested = true;
                _stop.Set();
                reader = _reader;
                // The reader is taken out under the lock and disposed outside it, so a blocked
                // ReadPacket wakes without Stop holding _sync.
                _reader = null;
            }
            if (reader != null)
            {
                // ReadPacketで待っているスレッドを起こす
                try
                {
                    reader.Dispose();
                }
                catch (Exception)
                {
                }
            }
            OnStopRequested();
            // Stop may run on the task's own thread, for example from Run. Joining itself would
            // deadlock, so the wait is skipped there.
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                // After the timeout Stop continues anyway, so OnStopped and the schedule stop can
                // run while the thread is still cleaning up.
                _thread.Join(_stopTimeoutMilliSeconds);
            }
            OnStopped();
            if (ScheduleInstance != null)
            {
                ScheduleInstance.Stop();
            }
        }

        /// <summary>
        /// Stopで、スレッドを待つ前に呼ばれる
        /// </summary>
        protected virtual void OnStopRequested()
        {
        }

        /// <summary>
        /// Stopで、スレッドを待った後に呼ばれる
        /// </summary>
        protected virtual void OnStopped()
        {
        }

        /// <summary>
        /// Stopされるか時間が経つまで待つ。Stopされたらtrue
        /// </summary>
        protected bool WaitStop(int milliSeconds)
        {
            // WaitOne treats -1 as infinite and rejects other negative values, so any negative
            // wait becomes an immediate check. WaitStop(-5) returns at once.
            return _stop.WaitOne(milliSeconds < 0 ? 0 : milliSeconds);
        }

        /// <summary>
        /// 接続しているリーダー。接続していなければnull
        /// </summary>
        protected IAMFReader Reader
        {
            get
            {
                lock (_sync)
                {
                    return _reader;
                }
            }
        }

        /// <summary>
        /// チューナーにつなぐ。pcmStreamがnullなら録音、nullでなければ再生。
        /// まず今のチューナーで再接続を試み、断られたら他のチューナー(今のチューナーのプラグインを除く)を順に試す。
        /// 新しいチューナーにつないだときはwriterPluginにそのライタープラグインを返してtrue、
        /// 今のチューナーのリーダーだけを作り直したとき(録音のみ)はfalseを返す。
        /// </summary>
        /// <exception cref="RadikaApp.RadikaException">どのチューナーにもつなげなかった</exception>
        protected bool Connect(BasePCMStream pcmStream, out IAMFWriterPlugin writerPlugin)
        {
            writerPlugin = null;
            Exception last = null;
            ITunerDevicePlugin excluded = null;

            ITunerDevice current;
            lock (_sync)
            {
                current = _device;
            }
            if (current != null)
            {
                try
                {
                    ConnectingCount++;
                    // Recording re-creates only the reader on the current device and returns false
                    // with writerPlugin null. Playback calls Create again and returns a new writer
                    // plugin.
                    if (pcmStream == null)
                    {
                        IAMFReader reader = current.CreateReader(Priority);
                        SetReader(reader);
                        return false;
                    }
                    else
                    {
                        IAMFReader reader;
                        current.Create(Priority, pcmStream, out reader, out writerPlugin);
                        SetReader(reader);
                        return true;
                    }
                }
                catch (CheckedException ex)
                {
                    // 今のチューナーに断られたら、同じプラグインで作り直して取り合いを続けないように除く
                    last = ex;
                    excluded = _devicePlugin;
                    CloseConnection(true);
                }
            }

            // Once a tuner is known to handle the station, errors saying a plugin does not handle
            // it are no longer kept as the reported cause.
            bool found = current != null;
            ITunerDevicePlugin[] plugins;
            // The list is copied under its lock so the slow connection attempts below run without
            // holding it.
            lock (App.TunerDevices)
            {
                plugins = App.TunerDevices.ToArray();
            }
            foreach (ITunerDevicePlugin plugin in plugins)
            {
                if (IsStopRequested)
                {
                    break;
                }
                if (plugin == null || plugin == excluded)
                {
                    continue;
                }
                ITunerDevice device = null;
                try
                {
                    device = plugin.CreateTunerDevice(Station.Name);
                }
                catch (CheckedException ex)
                {
                    // この局を扱わないチューナー。つなげなかった理由の方を残す
                    if (!found)
                    {
                        last = ex;
                    }
                    continue;
                }
                if (device == null)
                {
                    continue;
                }
                found = true;
                try
                {
                    ConnectingCount++;
                    IAMFReader reader;
                    IAMFWriterPlugin wp;
                    device.Create(Priority, pcmStream, out reader, out wp);
                    lock (_sync)
                    {
                        _device = device;
                        _devicePlugin = plugin;
                    }
                    TunaerName = device.Title;
                    SetReader(reader);
                    writerPlugin = wp;
                    return true;
                }
                catch (CheckedException ex)
                {
                    last = ex;
                    // This device was never stored in _device, so it has to be disposed here.
                    device.Dispose();
                }
            }

            // With no tuner for the station the message says so. Otherwise some tuner was tried
            // and refused, and the last refusal's message is appended.
            if (!found)
            {
                if (last == null)
                {
                    throw new RadikaApp.RadikaException("この局を扱えるチューナーがありません。");
                }
                throw new RadikaApp.RadikaException("この局を扱えるチューナーがありません。" + last.Message, last);
            }
            if (last == null)
            {
                throw new RadikaApp.RadikaException("チューナーに接続できませんでした。");
            }
            throw new RadikaApp.RadikaException("チューナーに接続できませんでした。" + last.Message, last);
        }

        /// <summary>
        /// Stop済みなら受け取ったリーダーをすぐ閉じてfalse
        /// </summary>
        private bool SetReader(IAMFReader reader)
        {
            lock (_sync)
            {
                if (!_stopRequested)
                {
                    _reader = reader;
                    return true;
                }
            }
            if (reader != null)
            {
                reader.Dispose();
            }
            return false;
        }

        /// <summary>
        /// リーダーを閉じる。closeDeviceならチューナーも閉じる
        /// </summary>
        protected void CloseConnection(bool closeDevice)
        {
            IAMFReader reader;
            ITunerDevice device = null;
            lock (_sync)
            {
                reader = _reader;
                _reader = null;
                if (closeDevice)
                {
                    device = _device;
                    _device = null;
                    _devicePlugin = null;
                }
            }
            if (reader != null)
            {
                try
                {
                    reader.Dispose();
                }
                catch (Exception)
                {
                }
            }
            if (device != null)
            {
                try
                {
                    device.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// リーダーから次のパケットを読む。Stopされたらnull
        /// </summary>
        /// <exception cref="AMFReaderException">ストリームが終わった・読み出しに失敗した</exception>
        protected AMFPacket ReadPacket()
        {
            IAMFReader reader = Reader;
            if (reader == null)
            {
                if (IsStopRequested)
                {
                    return null;
                }
                throw new AMFReaderException("接続されていません。");
            }
            AMFPacket packet;
            try
            {
                packet = reader.ReadPacket();
            }
            catch (ObjectDisposedException ex)
            {
                // Stop disposes the reader to interrupt a blocked read. ObjectDisposedException
                // after a stop request is therefore an ordinary stop, not a failure.
                if (IsStopRequested)
                {
                    return null;
                }
                throw new AMFReaderException(ex);
            }
            // A stop may arrive while the read is returning. The packet is dropped so callers
            // consistently see null after Stop.
            if (IsStopRequested)
            {
                return null;
            }
            if (packet == null)
            {
                throw new AMFReaderException("ストリームが終了しました。");
            }
            return packet;
        }

        /// <summary>
        /// 失敗した後の再接続を待つ。Stopされたか再試行の上限を超えたらfalse
        /// </summary>
        protected bool WaitRetry(int failures)
        {
            if (IsStopRequested)
            {
                return false;
            }
            // With MaxRetry 3, failures 1 to 3 wait and retry, and failure 4 gives up.
            if (failures > App.MaxRetry)
            {
                return false;
            }
            Message = string.Format("{0}秒後に再接続します。({1}/{2})", App.RetryIntervalSeconds, failures, App.MaxRetry);
            // An interval of 5 seconds waits 5000 ms. The wait returns false early if Stop is
            // called.
            return !WaitStop(App.RetryIntervalSeconds * 1000);
        }
    }
}
