using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DorteRa.Core;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// 録音タスク。作るとすぐに自分のスレッドで局につなぎ、チューナーの出力プラグインでファイルに書き出す。
    /// Stopされるまで続け、切断されたら再試行の上限まで再接続する。
    /// ファイル名は番組情報(最大getProgramWaitTimeミリ秒待つ)が決まってからマクロで作り、
    /// それまでに届いたパケットは溜めておいて書き出す。
    /// </summary>
    public class RadikaRecordingTask : RadikaTask
    {
        /// <summary>
        /// Fields 23 to 28 are fixed at construction. The fields below them belong to the recording
        /// thread, except where marked.
        /// </summary>
        private readonly string _scheduleName;
        private readonly AudioTag _tag;
        private readonly string _saveDirectory;
        private readonly string _fileNameMacro;
        private readonly DateTime _begin;
        private readonly int _getProgramWaitTime;

        private RadioProgram _program;
        /// <summary>
        /// Set once, by the thread-pool fetch or at once when there is nothing to fetch. It is
        /// volatile because the recording thread polls it while the fetch runs.
        /// </summary>
        private volatile bool _programReady;

        private IAMFWriterPlugin _writerPlugin;
        private IAMFWriter _writer;
        private AudioTag _idTag;
        private DateTime _fileBegin;
        /// <summary>
        /// Split sets this from any thread and CheckSplit clears it on the recording thread, so it
        /// is volatile.
        /// </summary>
        private volatile bool _splitRequested;

        /// <summary>
        /// 今のファイルで再接続した回数
        /// </summary>
        private int _retry;

        /// <summary>
        /// 録音中(最後)のファイル。まだ決まっていなければnull
        /// </summary>
        public string RecordingFile { get; private set; }

        /// <summary>
        /// タスクを始めた時刻
        /// </summary>
        public DateTime BeginTime { get; private set; }

        /// <summary>
        /// タスクが終わった時刻。終わっていなければTicksが0
        /// </summary>
        public DateTime EndTime { get; private set; }

        /// <summary>
        /// 始めてからの時間(終わっていれば終わるまでの時間)
        /// </summary>
        public TimeSpan TaskTime
        {
            get
            {
                // EndTime is read once, so the Ticks check and the subtraction use the same value.
                DateTime end = EndTime;
                return (end.Ticks > 0 ? end : DateTime.Now) - BeginTime;
            }
        }

        /// <summary>
        /// 録音を続けている(Stopされておらず、スレッドが終わっていない)ならtrue
        /// </summary>
        public bool IsRecording
        {
            get { return IsActive && !IsStopRequested; }
        }

        /// <param name="app">アプリ</param>
        /// <param name="station">局</param>
        /// <param name="scheduleName">スケジュール名。手動ならnull</param>
        /// <param name="tag">タグ(マクロ可)</param>
        /// <param name="saveDirectory">保存先(マクロ可)。nullか空ならアプリの保存先</param>
        /// <param name="fileNameMacro">ファイル名のマクロ</param>
        /// <param name="begin">録音する番組の時刻(番組情報の取得に使う)</param>
        /// <param name="priority">チューナーへの接続の優先度</param>
        /// <param name="getProgramWaitTime">番組情報を待つ時間(ミリ秒)</param>
        /// <param name="scheduleInstance">スケジュールのインスタンス。手動ならnull</param>
        public RadikaRecordingTask(RadikaApp app, RadikaStation station, string scheduleName, AudioTag tag,
            string saveDirectory, string fileNameMacro, DateTime begin, int priority, int getProgramWaitTime,
            ScheduleInstance scheduleInstance = null)
            : base(app, station, priority, scheduleInstance)
        {
            if (string.IsNullOrEmpty(fileNameMacro))
            {
                throw new ArgumentNullException("fileNameMacro");
            }
            _scheduleName = scheduleName;
            // A null tag becomes an empty one so that CreateIDTag can always Clone it.
            _tag = tag ?? new AudioTag();
            _saveDirectory = saveDirectory;
            _fileNameMacro = fileNameMacro;
            _begin = begin;
            _getProgramWaitTime = getProgramWaitTime;
            BeginTime = DateTime.Now;
            Message = "開始しています。";
            // This comes last because Run reads the fields above on another thread, so they must
            // all be assigned first.
            StartThread("RadikaRecordingTask " + station.Name);
        }

        /// <summary>
        /// 次のパケットから新しいファイルに書き出す
        /// </summary>
        public void Split()
        {
            _splitRequested = true;
        }

        protected override void Run()
        {
            // The fetch starts before connecting so program info can arrive while the connection
            // is being made.
            StartProgramFetch();
            // The getProgramWaitTime budget counts from here, so connection time and retries use
            // it up too.
            Stopwatch waitWatch = Stopwatch.StartNew();
            List<AMFPacket> pending = new List<AMFPacket>();
            // This counts consecutive failures and drives WaitRetry. It returns to 0 once a packet
            // arrives.
            int failures = 0;
            // After a write error this blocks the attempt to turn the buffered packets into a
            // file.
            bool writerFailed = false;
            try
            {
                while (!IsStopRequested)
                {
                    AMFPacket packet;
                    try
                    {
                        if (Reader == null)
                        {
                            Message = "接続しています。";
                            IAMFWriterPlugin wp;
                            if (Connect(null, out wp))
                            {
                                // 別のチューナーになったら出力形式が違うかもしれないので、ファイルを分ける
                                CloseWriter();
                                _writerPlugin = wp;
                            }
                            // Connect can return after Stop was requested, so check again before
                            // reading.
                            if (IsStopRequested)
                            {
                                break;
                            }
                            Message = _writer == null ? "番組情報を待っています。" : "録音中です。";
                        }
                        packet = ReadPacket();
                    }
                    catch (CheckedException ex)
                    {
                        // An error raised after Stop ends the recording quietly and is not
                        // reported as a failure.
                        if (IsStopRequested)
                        {
                            break;
                        }
                        Error = ex;
                        Message = ex.Message;
                        CloseConnection(false);
                        failures++;
                        // Reconnections are counted only while a file is open, and the count is
                        // reported with that file.
                        if (_writer != null)
                        {
                            _retry++;
                        }
                        if (!WaitRetry(failures))
                        {
                            // When retrying gives up, the abort is reported only if the task was
                            // not stopped meanwhile.
                            if (!IsStopRequested)
                            {
                                Message = "録音を中止しました。" + ex.Message;
                                App.OnError(Station.Name + " の録音を中止しました。", ex);
                            }
                            break;
                        }
                        continue;
                    }
                    // A null packet ends the recording without a reconnect.
                    if (packet == null)
                    {
                        break;
                    }
                    if (failures > 0)
                    {
                        // 再接続できた
                        failures = 0;
                        Error = null;
                        Message = "録音中です。";
                    }

                    try
                    {
                        if (_writer == null)
                        {
                            // Packets are held until program info is known or the wait runs out.
                            // With a wait of 5000, packets from the first 5 seconds pile up unless
                            // the fetch finishes sooner.
                            if (!_programReady && waitWatch.ElapsedMilliseconds < _getProgramWaitTime)
                            {
                                pending.Add(packet);
                                continue;
                            }
                            // OpenWriter writes the held packets first, so the current packet
                            // keeps its place in order.
                            OpenWriter(pending);
                        }
                        _writer.Write(packet);
                        // The split is checked after writing, so this packet still goes to the old
                        // file.
                        CheckSplit();
                    }
                    catch (Exception ex)
                    {
                        // Only file and format errors end the loop here. Anything else leaves Run,
                        // and the finally block still closes the file.
                        if (!IsWriterError(ex))
                        {
                            throw;
                        }
                        if (IsStopRequested)
                        {
                            break;
                        }
                        // Write errors are not retried, and the flag prevents a second OpenWriter
                        // below.
                        writerFailed = true;
                        Error = ex;
                        Message = "ファイルに書き込めませんでした。" + ex.Message;
                        App.OnError(Station.Name + " の録音ファイルに書き込めませんでした。", ex);
                        break;
                    }
                }

                // 番組情報を待っている間に止まったら、溜めた分だけでもファイルにする
                if (!writerFailed && _writer == null && pending.Count > 0)
                {
                    try
                    {
                        OpenWriter(pending);
                    }
                    catch (Exception ex)
                    {
                        if (!IsWriterError(ex))
                        {
                            throw;
                        }
                        Error = ex;
                        Message = "ファイルに書き込めませんでした。" + ex.Message;
                    }
                }
            }
            finally
            {
                // The open file is closed and its completion handling runs however the loop ended.
                CloseWriter();
            }
            // An error left from the last failure or from closing the file keeps its own message.
            if (Error == null)
            {
                Message = "録音を完了しました。";
            }
        }

        protected override void OnFinished()
        {
            // From now on TaskTime stops growing.
            EndTime = DateTime.Now;
        }

        private static bool IsWriterError(Exception ex)
        {
            // These exceptions count as failure to create or write the file. Callers rethrow
            // anything else.
            return ex is CheckedException || ex is IOException || ex is UnauthorizedAccessException
                || ex is ArgumentException || ex is NotSupportedException;
        }

        /// <summary>
        /// 番組情報を裏で取得する。取得先が無ければすぐに決まったことにする
        /// </summary>
        private void StartProgramFetch()
        {
            IRadioProgramGeter geter = Station.Station.Geter;
            string option = Station.Station.Option;
            // With no getter or no wait budget nothing is fetched. GetProgram then falls back to
            // the station's current program.
            if (geter == null || _getProgramWaitTime <= 0)
            {
                _programReady = true;
                return;
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // A failed fetch leaves _program null. The finally block still marks it ready,
                    // so the buffer is not held until the timeout.
                    _program = geter.GetProgram(option, _begin);
                }
                catch (Exception)
                {
                    // 番組情報が無くても録音は続ける
                }
                finally
                {
                    _programReady = true;
                }
            });
        }

        /// <summary>
        /// 録音する番組。取得できなかったときは、局の現在の番組がbeginを含んでいればそれ
        /// </summary>
        private RadioProgram GetProgram()
        {
            RadioProgram program = _program;
            if (program == null)
            {
                RadioProgram current = Station.CurrentRadioProgram;
                // The current program must cover _begin, meaning Begin <= _begin < End. For a
                // 10:00-11:00 program, a begin of 11:00 does not match.
                if (current != null && current.Begin <= _begin && current.End > _begin)
                {
                    program = current;
                }
            }
            return program;
        }

        /// <summary>
        /// タグのマクロを展開する
        /// </summary>
        private AudioTag CreateIDTag(RadioProgram program)
        {
            // The tag is cloned so that expansion never changes the template, which every later
            // file expands again.
            AudioTag tag = (AudioTag)_tag.Clone();
            RadikaIDTagTitleReplaceMacro titleMacro = new RadikaIDTagTitleReplaceMacro(Station.Name, _scheduleName, _tag, program);
            RadikaIDTagReplaceMacro tagMacro = new RadikaIDTagReplaceMacro(Station.Name, _scheduleName, program);
            tag.Title = titleMacro.DoReplace(_tag.Title);
            tag.Artist = tagMacro.DoReplace(_tag.Artist);
            tag.Album = tagMacro.DoReplace(_tag.Album);
            tag.Genre = tagMacro.DoReplace(_tag.Genre);
            tag.Comment = tagMacro.DoReplace(_tag.Comment);
            tag.ImageFile = new RadikaImageReplaceMacro(program, Station.ImageFilePath).DoReplace(_tag.ImageFile);
            return tag;
        }

        /// <summary>
        /// 拡張子を除いた出力ファイルのパス。保存先のディレクトリは無ければ作る
        /// </summary>
        private string CreateFileName(RadioProgram program)
        {
            // This uses _idTag, so CreateIDTag must run before this call.
            RadikaFileNameReplaceMacro macro = new RadikaFileNameReplaceMacro(Station.Name, _scheduleName, _idTag, program);

            string name = macro.DoReplace(_fileNameMacro) ?? "";
            // Every invalid file-name character becomes '_', including path separators, so the
            // expanded name stays a single file name.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            name = name.Trim();
            // The name is trimmed again after truncation. With FileNameMax 10, "abcdefghi jk"
            // becomes "abcdefghi " and then "abcdefghi".
            if (name.Length > App.FileNameMax)
            {
                name = name.Substring(0, App.FileNameMax).Trim();
            }
            // A name that ends up empty still gives a usable file name.
            if (name.Length == 0)
            {
                name = "_";
            }

            string directory = App.SaveDirectory;
            if (!string.IsNullOrEmpty(_saveDirectory))
            {
                string sub = macro.DoReplace(_saveDirectory) ?? "";
                // Only invalid path characters are replaced and separators are kept, so the
                // directory macro can form nested folders.
                foreach (char c in Path.GetInvalidPathChars())
                {
                    sub = sub.Replace(c, '_');
                }
                sub = sub.Trim();
                if (sub.Length > 0)
                {
                    // 絶対パスならそのまま、相対パスならアプリの保存先の下
                    directory = Path.Combine(directory, sub);
                }
            }
            // Nothing happens if the directory already exists.
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, name);
        }

        /// <summary>
        /// ファイルを作り、溜めておいたパケットを書き出す
        /// </summary>
        private void OpenWriter(List<AMFPacket> pending)
        {
            if (_writerPlugin == null)
            {
                throw new AMFWriterException("出力プラグインがありません。");
            }
            RadioProgram program = GetProgram();
            // The chosen program is kept so that later splits and completion report the same
            // program.
            _program = program;
            _idTag = CreateIDTag(program);
            string fileName = CreateFileName(program);
            // The plugin may change fileName through ref, and the changed path is what gets
            // recorded.
            IAMFWriter writer = _writerPlugin.Create(ref fileName, App.FileNameNumberDigits, _idTag);
            if (writer == null)
            {
                throw new AMFWriterException("出力ファイルを作成できませんでした。");
            }
            _writer = writer;
            RecordingFile = fileName;
            _fileBegin = DateTime.Now;
            // The retry count starts over for each new file.
            _retry = 0;
            Message = "録音中です。";
            // The buffer is cleared after writing so that no packet is written twice.
            foreach (AMFPacket p in pending)
            {
                _writer.Write(p);
            }
            pending.Clear();
        }

        /// <summary>
        /// 分割の指示があるか、分割時間(分)を過ぎたら新しいファイルに切り替える。
        /// 出力プラグインが切り替えられなければそのまま続ける
        /// </summary>
        private void CheckSplit()
        {
            bool requested = _splitRequested;
            // A SplitMinute of 0 or less turns off time-based splits. With 30, a new file starts
            // once the current one is 30 minutes old.
            bool timeout = App.SplitMinute > 0 && (DateTime.Now - _fileBegin).TotalMinutes >= App.SplitMinute;
            if (!requested && !timeout)
            {
                return;
            }
            _splitRequested = false;

            string oldFile = RecordingFile;
            // Only the file name is expanded again. The program and tag stay those of the first
            // file.
            string fileName = CreateFileName(_program);
            IAMFWriter writer = _writer;
            if (_writerPlugin.ReCreate(ref writer, ref fileName, App.FileNameNumberDigits, _idTag))
            {
                _writer = writer;
                RecordingFile = fileName;
                _fileBegin = DateTime.Now;
                // The finished file's retry count is captured before the reset and reported with
                // that file.
                int retry = _retry;
                _retry = 0;
                // Only the old file completes here. The new one completes in CloseWriter.
                if (!string.IsNullOrEmpty(oldFile))
                {
                    App.OnRecordingComplete(Station, oldFile, _scheduleName, _idTag, _program, retry);
                }
            }
            else
            {
                // 切り替えられない形式。次の分割時間まで試さない
                _fileBegin = DateTime.Now;
            }
        }

        /// <summary>
        /// ファイルを閉じて、録音完了の処理(完了後コマンド)を行う
        /// </summary>
        private void CloseWriter()
        {
            IAMFWriter writer = _writer;
            // _writer is cleared before Dispose, so a throwing Dispose or a second call never
            // disposes the same writer twice.
            _writer = null;
            if (writer == null)
            {
                return;
            }
            try
            {
                writer.Dispose();
            }
            catch (Exception ex)
            {
                if (!IsWriterError(ex))
                {
                    throw;
                }
                Error = ex;
                Message = "ファイルを閉じられませんでした。" + ex.Message;
            }
            // Completion handling still runs after a failed Dispose, with Error set.
            string file = RecordingFile;
            if (!string.IsNullOrEmpty(file))
            {
                App.OnRecordingComplete(Station, file, _scheduleName, _idTag, _program, _retry);
            }
            _retry = 0;
        }
    }
}
