using System;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;

namespace radika
{
    /// <summary>
    /// 録音したファイルを再生するプレイヤー。メインウィンドウとは別のプロセスに置き、IPC のリモートオブジェクトとして使います。
    /// 再生は WPF の MediaPlayer が専用のスレッドで行います。位置は 100 ナノ秒単位です。
    /// </summary>
    public class RemotePlayer : MarshalByRefObject
    {
        readonly Dispatcher _dispatcher;
        MediaPlayer _media;
        bool _isPlay;
        bool _isPaused;

        public RemotePlayer()
        {
            // MediaPlayer belongs to the thread that made it, and remoting calls arrive on other
            // threads, so every call is passed to this thread.
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    _media = new MediaPlayer();
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// リースを切らさずに、プロセスが続く限り使えるようにします。
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        T Call<T>(Func<T> func)
        {
            return (T)_dispatcher.Invoke(func);
        }

        void Call(Action action)
        {
            _dispatcher.Invoke(action);
        }

        /// <summary>
        /// ファイルを開いていれば true(一時停止中も)
        /// </summary>
        public bool IsPlay
        {
            get { return Call(() => _isPlay); }
        }

        /// <summary>
        /// 一時停止中なら true
        /// </summary>
        public bool IsPaused
        {
            get { return Call(() => _isPaused); }
        }

        /// <summary>
        /// 再生位置(100 ナノ秒単位)
        /// </summary>
        public long Position
        {
            get { return Call(() => _media.Position.Ticks); }
            set { Call(() => { _media.Position = TimeSpan.FromTicks(Math.Max(0, value)); }); }
        }

        /// <summary>
        /// ファイルの長さ(100 ナノ秒単位)。分からなければ 0
        /// </summary>
        public long MaxPosition
        {
            get { return Call(() => _media.NaturalDuration.HasTimeSpan ? _media.NaturalDuration.TimeSpan.Ticks : 0L); }
        }

        /// <summary>
        /// 再生位置
        /// </summary>
        public TimeSpan PositionTime
        {
            get { return TimeSpan.FromTicks(Position); }
        }

        /// <summary>
        /// ファイルの長さ
        /// </summary>
        public TimeSpan MaxPositionTime
        {
            get { return TimeSpan.FromTicks(MaxPosition); }
        }

        /// <summary>
        /// 再生速度。1 が等速
        /// </summary>
        public double Rate
        {
            get { return Call(() => _media.SpeedRatio); }
            set { Call(() => { _media.SpeedRatio = value; }); }
        }

        /// <summary>
        /// ファイルを開いて最初から再生します。
        /// </summary>
        public void PlayStart(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("file");
            }
            Call(() =>
            {
                _media.Open(new Uri(file, UriKind.Absolute));
                _media.Play();
                _isPlay = true;
                _isPaused = false;
            });
        }

        /// <summary>
        /// 開いているファイルの再生を続けます(一時停止・停止から)。
        /// </summary>
        public void PlayStart()
        {
            Call(() =>
            {
                if (_media.Source == null)
                {
                    return;
                }
                _media.Play();
                _isPlay = true;
                _isPaused = false;
            });
        }

        /// <summary>
        /// 停止します。
        /// </summary>
        public void Stop()
        {
            Call(() =>
            {
                _media.Stop();
                _isPlay = false;
                _isPaused = false;
            });
        }

        /// <summary>
        /// 一時停止します。
        /// </summary>
        public void Pause()
        {
            Call(() =>
            {
                if (_isPlay)
                {
                    _media.Pause();
                    _isPaused = true;
                }
            });
        }

        /// <summary>
        /// 再生位置を進めます(負なら戻します)。
        /// </summary>
        /// <param name="milliSeconds">進めるミリ秒</param>
        public void Skip(int milliSeconds)
        {
            Call(() =>
            {
                var pos = _media.Position + TimeSpan.FromMilliseconds(milliSeconds);
                _media.Position = pos < TimeSpan.Zero ? TimeSpan.Zero : pos;
            });
        }
    }
}
