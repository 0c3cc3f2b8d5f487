/*
 * Plays PCM audio by letting callers write into the ring buffer while a background thread moves
 * that data into the device buffer. Write only fills RingBuffer. The thread, started by derived
 * classes through StartThread, polls GetWriteSize about every millisecond and reads that many
 * bytes, padding with silence while playing. It applies VolumeBoost, records per-channel peak
 * levels keyed by write position, and hands the bytes to WriteBuffer under Device_Guard. With
 * AutoStart the thread starts playback once the ring buffer is full. Dispose stops playback,
 * signals _stop and joins the thread, and IsDisposed reads the same event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DorteRa.Sound
{
	/// <summary>
	/// 出力ストリーム
	/// </summary>
	public abstract class BaseSoundOutputStream : BaseSoundBufferStream
	{
		/// <summary>
		/// Set once in Dispose; the worker loop exits on it, and IsDisposed tests it without
		/// waiting.
		/// </summary>
		private ManualResetEvent _stop = new ManualResetEvent(false);

		private Thread _notifyThread;
		/// <summary>
		/// Peak-level entries in the order the chunks were written; the oldest entry not yet passed
		/// by playback counts as the current level. All access locks on the list itself.
		/// </summary>
		private List<Level> _levelLog = new List<Level>();
		private double _volume = 1.0;
		private int _volumeBoost = 100;

		/// <summary>
		/// Pos is the cumulative write position of a chunk, and LevelLog is its per-channel peak
		/// from 0 to 1.
		/// </summary>
		private class Level
		{
			public long Pos;
			public double[] LevelLog;
		}

		/// <summary>
		/// デバイス操作のためのスレッドロック用
		/// </summary>
		protected readonly object Device_Guard = new object();

		/// <summary>
		/// 基本コンストラクタ
		/// </summary>
		/// <param name="samplesPerSecond"></param>
		/// <param name="bit"></param>
		/// <param name="channel"></param>
		public BaseSoundOutputStream(int samplesPerSecond, short bit, short channel) : base(samplesPerSecond, bit, channel)
		{
			AutoStart = true;
			// MaxLevel and _levelRate need one slot per channel before the worker first updates
			// levels; Channels is already valid because the base constructor has run.
			MaxLevel = new double[Channels];
			_levelRate = new double[Channels];
		}

		public BaseSoundOutputStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond) : base(samplesPerSecond, bit, channel, bufferMilliSecond)
		{
			AutoStart = true;
			MaxLevel = new double[Channels];
			_levelRate = new double[Channels];
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Errors from Stop are swallowed so the event signal and thread join below
					// still run.
					Stop();
				}
				catch
				{

				}

				_stop.Set();

				// Skips the join when Dispose runs on the worker thread itself, which would
				// otherwise wait for itself forever.
				if (_notifyThread != null && _notifyThread != Thread.CurrentThread)
				{
					_notifyThread.Join();
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		protected void StartThread()
		{
			// Only the first call creates and starts the thread; later calls do nothing.
			if (_notifyThread == null)
			{
				_notifyThread = new Thread(new ThreadStart(WorkerThread));
				_notifyThread.Start();
			}
		}

		public override void Write(byte[] buffer, int offset, int size)
		{
			// 内部バッファに書き込みを試みる
			int readSize = RingBuffer.WriteEx(buffer, offset, size);

			// 書き込みを完了できなかった場合は、ワーカースレッドで問題が起こっているか、内部バッファが被覆している
			if (readSize != size)
			{
				// When fewer bytes were accepted than requested, an error saved by the worker
				// thread is reported as the inner exception.
				if (_workerError != null)
				{
					throw new IOException("ワーカースレッドでエラーが発生しました。", _workerError);
				}

				throw new IOException("サウンドバッファへの書き込みに失敗しました。");
			}
		}

		// 出力ストリームは読みだせません
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException();
		}

		public override bool CanRead { get { return false; } }
		public override bool CanWrite { get { return true; } }

		#region Properties

		// Settings
		public bool AutoStart { get; set; }

		public double Volume
		{
			get
			{
				return _volume;
			}

			set
			{
				if (value > 1.0)
				{
					throw new ArgumentOutOfRangeException("Volume");
				}

				if (value < 0.0)
				{
					throw new ArgumentOutOfRangeException("Volume");
				}

				// 明らかに値の変更の必要が無いときは操作しない
				if (_volume != value)
				{
					_volume = value;

					// The device volume is changed under Device_Guard so it cannot overlap a
					// GetWriteSize or WriteBuffer call on the worker thread.
					lock (Device_Guard)
					{
						UpdateVolumeCore(_volume);
					}
				}
			}
		}

		/// <summary>
		/// True once Dispose has set _stop; WaitOne(0) tests the event without blocking.
		/// </summary>
		public bool IsDisposed { get { return _stop.WaitOne(0); } }

		public double[] CurrentLvel
		{
			get
			{
				if (IsStarting)
				{
					lock (_levelLog)
					{
						// Returns the head entry, the oldest one kept after SavePeekLevel's
						// pruning; an empty log or a stopped device yields an all-zero array.
						foreach (Level log in _levelLog)
						{
							return log.LevelLog;
						}
					}
				}

				// 表示するものがなくても、要素は埋めて提供する
				return new double[Channels];
			}
		}

		/// <summary>
		/// サウンド入出力時に減衰しながら蓄積された現在の音量
		/// </summary>
		public double[] LevelRate
		{
			get
			{
				if (IsStarting)
				{
					// もしデバイスが動いているなら、最新の音量を取得する
					double[] vol = CurrentLvel;

					// もしデバイスが動いているなら、時間を考慮した減衰を行う
					int now = Environment.TickCount;

					// 前回算出から経過した時間
					long diff = (now - _lastUpdate);
					// _lastUpdate starts at 0, so the first reading normally measures a long
					// interval and the old level decays to nothing.
					_lastUpdate = now;

					double elapsed = diff / 1000.0;

					// 減衰処理
					elapsed = Math.Max(1.0 - elapsed, 0);

					// 最初に更新した時刻からの音量を追加計算に入れる
					for (int i = 0; i != Channels; i++)
					{
						// Each channel keeps the larger of its current peak and the decayed
						// previous value. Levels fall linearly to zero over one second: 250 ms
						// since the last read gives factor 0.75, so 0.8 becomes 0.6 unless the
						// current peak is higher.
						_levelRate[i] = Math.Max(
							vol[i],
							_levelRate[i] * elapsed);
					}
				}

				// 例え再生中でも実態は無い。単に内容を渡すだけ。
				return _levelRate;
			}
		}
		/// <summary>
		/// Decaying per-channel level returned by LevelRate; it is updated only when LevelRate is
		/// read while playing.
		/// </summary>
		private double[] _levelRate;
		long _lastUpdate;

		/// <summary>
		/// このサウンドストリームを表示している間の最大音量
		/// </summary>
		public double[] MaxLevel { get; private set; }

		/// <summary>
		/// 現在の音を測定した時刻
		/// </summary>
		public TimeSpan CurrentLevelTime { get { return new TimeSpan((long)(10000000 * ((double)CurrentLevelPosition / AverageBytesPerSecond))); } }

		/// <summary>
		/// 現在の音を測定した位置
		/// </summary>
		public long CurrentLevelPosition
		{
			get
			{
				if (IsStarting)
				{
					lock (_levelLog)
					{
						foreach (Level log in _levelLog)
						{
							// Write position of the oldest remaining entry, or 0 when there is
							// none or the device is stopped; CurrentLevelTime divides it by
							// AverageBytesPerSecond to get a time.
							return log.Pos;
						}
					}
				}

				// 表示するものがなくても、要素は埋めて提供する
				return 0;
			}
		}

		/// <summary>
		/// レベルをブーストさせる割合% (100-200)
		/// </summary>
		public int VolumeBoost
		{
			get { return _volumeBoost; }
			set
			{
				// The range is checked only when the value changes, so setting the current value
				// again never throws.
				if (_volumeBoost != value)
				{
					if (value > 200)
					{
						throw new ArgumentOutOfRangeException("VolumeBoost");
					}

					if (value < 100)
					{
						throw new ArgumentOutOfRangeException("VolumeBoost");
					}

					// 書き込み中でも最新の値を反映させる
					_volumeBoost = value;
				}
			}
		}

		/// <summary>
		/// EQが有効化されていればtrue
		/// </summary>
		public bool EnableEqualizer
		{
			get
			{
				// True only when a derived class returns a non-empty gain array; the base getter
				// returns null.
				return EqualizerParams != null && EqualizerParams.Length > 0;
			}
		}

		/// <summary>
		/// エフェクトパラメータ
		/// </summary>
		public virtual int[] EqualizerParams
		{
			get
			{
				return null;
			}

			set
			{

			}
		}

		#endregion

		public override bool IsStarting { get; protected set; }

		/// <summary>
		/// Cumulative byte positions that the worker passes to SavePeekLevel to key and prune the
		/// level entries.
		/// </summary>
		protected abstract long WriteSize { get; }
		protected abstract long PlayPosition { get; }
		/// <summary>
		/// Returns how many bytes the device can take now; the worker calls it under Device_Guard
		/// and reads that many bytes from the ring buffer.
		/// </summary>
		protected abstract int GetWriteSize();
		protected abstract void WriteBuffer(byte[] buff, int readSize);

		protected abstract void UpdateVolumeCore(double volume);

		#region StartStop

		public override void Start()
		{
			// Start and Stop do nothing when the device is already in the requested state.
			// IsStarting changes only after StartCore or StopCore returns, so a throwing call
			// leaves it unchanged.
			lock (Device_Guard)
			{
				if (!IsStarting)
				{
					StartCore();
					IsStarting = true;
				}
			}
		}

		public override void Stop()
		{
			lock (Device_Guard)
			{
				if (IsStarting)
				{
					StopCore();
					IsStarting = false;
				}
			}
		}

		protected abstract void StartCore();
		protected abstract void StopCore();
		#endregion

		#region ThreadJob

		// 再生位置から音声データを確認し、ログに残します
		//
		// 単純なリストなので遅くなるかもしれないけど・・・
		private void SavePeekLevel(long writePos, long playPos, byte[] buff, int size)
		{
			// ロギング再生位置はこのスレッドが最後に書き込みを行った時点の再生位置
			long logPos = playPos;

			// Removes entries at or before the play position, leaving at the head the oldest entry
			// still ahead of playback.
			lock (_levelLog)
			{
				// 指定した再生位置より前のログは削除
				while (true)
				{
					long? t = null;
					foreach (Level l in _levelLog)
					{
						t = l.Pos;
						// 先頭の要素だけ取得
						break;
					}

					// すべてのログが処理済みであれば、処理終了
					if (!t.HasValue || t.Value > logPos)
					{
						break;
					}

					_levelLog.RemoveAt(0);
				}

				// 残ったログをすべて解析する
				double[] log = CurrentLvel;
				// MaxLevel keeps, for each channel, the highest head-entry level seen so far.
				for (int i = 0; i != Channels; i++)
				{
					MaxLevel[i] = Math.Max(log[i], MaxLevel[i]);
				}
			}

			// 解析できないデータの場合は処理を終了する
			if (buff.Length / BlockAlign == 0)
			{
				return;
			}

			// 音声データに含まれるログの最大値を出力する
			// 一応、クラス変数を使わないようにしておく。(クラス変数なら重い)
			long pos = writePos;
			{
				// 各チャンネルのブレ幅
				double[] levelLog = new double[Channels];

				// 音声データに含まれるログを調べる
				for (int i = 0; i < size / BlockAlign; i++)
				{
					// Scans every whole frame for each channel's peak; for 16-bit stereo with a
					// 4-byte BlockAlign, channel 1 of frame 10 is read at byte 42.
					for (int j = 0; j != Channels; j++)
					{
						// 対象チャンネルの先頭から、該当するビット数で抜き出した値を取得する
						double level = 0.0d;
						switch (Bit)
						{
							case 8:
								// 8-bit PCM is unsigned and centred on 0x80, so 0x00 maps to 1.0,
								// while 16-bit samples are signed and divided by 32768; other bit
								// depths record 0.
								level = Math.Abs(buff[BlockAlign * i + j] - 0x80) / (0x80 * 1.0d);
								break;
							case 16:
								level = Math.Abs(BitConverter.ToInt16(buff, BlockAlign * i + j * 2)) / (0x8000 * 1.0d);
								break;
							default:
								level = 0.0d;
								break;
						}

						levelLog[j] = Math.Max(level, levelLog[j]);
					}
				}

				// 音声データに含まれるログから最大値算出できたら、継続的にリストに追加する
				lock (_levelLog)
				{
					// Entries are appended in write order, and the pruning loop depends on that
					// ascending order.
					_levelLog.Add(new Level()
					{
						Pos = pos,
						LevelLog = levelLog,
					});
				}
			}
		}

		// buffに対して音量ブーストを適用させる
		protected void ApplyVolume(byte[] buff, int size, double rate)
		{
			// 音声データをロクに調べずに単純加工する
			for (int i = 0; i < size / BlockAlign; i++)
			{
				for (int j = 0; j != Channels; j++)
				{
					// 対象チャンネルの先頭から、該当するビット数で抜き出した値を取得する
					int pos = BlockAlign * i + j * (Bit / 8);

					switch (Bit)
					{
						case 8:
							int level = buff[pos] - 0x80;

							// 指定割合にして判定する
							level = (int)(level * rate);
							if(level > 127)
							{
								level = 127;
							}
							if(level < -128)
							{
								level = -128;
							}

							// 元のデータに戻して書き込んでやる
							buff[pos] = (byte)(level + 0x80);

							break;
						case 16:
							// A 16-bit sample is scaled and clamped in the same way: 20000 at rate
							// 2.0 gives 40000, which is clamped to 32767.
							int level16 = BitConverter.ToInt16(buff, pos);

							// 指定割合にして判定する
							level16 = (int)(level16 * rate);
							if (level16 > 32767)
							{
								level16 = 32767;
							}
							if (level16 < -32768)
							{
								level16 = -32768;
							}

							// 元のデータに戻して書き込んでやる
							Array.Copy(BitConverter.GetBytes((short)level16), 0, buff, pos, 2);
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Set when the worker exits on an IOException; Write then reports it as the inner
		/// exception.
		/// </summary>
		IOException _workerError = null;

		// バッファを空タイミングを逃さないようにするのが、このスレッドの役割
		// ロックはしてないので、相対的properteisの値はその時点の値になる
		private void WorkerThread()
		{
			try
			{
				// Polls about once per millisecond until Dispose sets _stop.
				while (!_stop.WaitOne(1))
				{
					// 書き込みできるデータを確保する
					int writable = 0;
					lock (Device_Guard)
					{
						writable = GetWriteSize();
					}

					if (writable > 0)
					{
						byte[] buff = new byte[writable];

						// 正常に動いていたら
						if (IsStarting)
						{
							// 書き込みを強制しない
							int readSize = RingBuffer.Read(buff, 0, writable);

							// 無音で穴埋め
							switch (Bit)
							{
								// When the ring buffer supplied less than requested, the rest is
								// padded: 8-bit silence is 0x80, and a new byte array already
								// holds 0, which is 16-bit silence.
								case 8:
									for (int i = readSize; i < buff.Length; i++)
									{
										buff[i] = 0x80;
									}
									break;
								case 16:
									break;
							}

							// ドロップしたサイズ
							DropSize += writable - readSize;
						}
						else
						{
							// 出力が正常でない場合には、書き込み可能量に間に合っていないなら、書き込みを省略する
							if (writable > RingBuffer.ReadableSize)
							{
								// While stopped, data moves only when the ring buffer can fill the
								// whole request, so no padding is counted as dropped before
								// playback starts.
								continue;
							}
							else
							{
								RingBuffer.Read(buff, 0, writable);
							}
						}

						// The boost covers the whole chunk, padding included, before the level
						// scan, so the recorded levels reflect the boosted output.
						if (VolumeBoost != 100)
						{
							ApplyVolume(buff, writable, VolumeBoost / 100.0);
						}

						// Positions are read before WriteBuffer advances the write count, so the
						// entry is keyed to where this chunk begins.
						SavePeekLevel(WriteSize, PlayPosition, buff, writable);

						// 書き込みの操作は、Threadに関わらず、占有的に行う必要があります
						// DirectSoundの一部(Buffer#Lock)はスレッドセーフじゃないから
						lock (Device_Guard)
						{
							WriteBuffer(buff, writable);
						}
					}

					lock (Device_Guard)
					{
						// 自動開始モードなら、内部バッファが一杯になった時点で再生を開始する
						if (IsStarting == false && AutoStart && RingBuffer.WritableSize == 0)
						{
							// AutoStart begins playback once the ring buffer has no writable space
							// left; Start takes Device_Guard again, which the lock already held
							// here allows.
							Start();
						}
					}
				}
			}
			catch (IOException e)
			{
				_workerError = e;
			}
			finally
			{
				// Runs on every exit, whether the loop stopped normally or failed, and clears the
				// ring buffer's WaitWrite flag.
				RingBuffer.WaitWrite = false;
			}
		}

		#endregion
	}
}
