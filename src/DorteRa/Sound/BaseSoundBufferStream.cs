/*
 * Provides the shared base for PCM sound streams that pass audio through a blocking ring buffer
 * whose length is given in milliseconds. The constructor validates the format and fixes it in
 * fields. It then creates RingBuffer from the Samplerate, Bit and Channels overrides, which read
 * those fields, so the assignments must stay ahead of the buffer's creation. The fill and drop
 * statistics are derived from RingBuffer and from DropSize, which derived classes raise. Seeking,
 * position and length are not supported, and derived classes supply Start and Stop.
 */
using System;
using System.IO;

namespace DorteRa.Sound
{
	/// <summary>
	/// リングバッファを使ったサウンド入出力ストリーム
	/// </summary>
	public abstract class BaseSoundBufferStream : BasePCMStream
	{
		/// <summary>
		/// Default ring buffer length in milliseconds, passed on by the three-argument constructor.
		/// </summary>
		protected const int _defaultBufferMilliSecond = 4000;

		private int _samplesPerSecond;
		private short _bit;
		private short _channel;

		/// <summary>
		/// 内部バッファ
		/// </summary>
		protected BlockingPCMStream RingBuffer { get; private set; }

		/// <summary>
		/// 基本クラスを生成します。
		/// </summary>
		/// <param name="samplesPerSecond"></param>
		/// <param name="bit"></param>
		/// <param name="channel"></param>
		public BaseSoundBufferStream(int samplesPerSecond, short bit, short channel) : this(samplesPerSecond, bit, channel, _defaultBufferMilliSecond)
		{
		}

		/// <summary>
		/// 基本クラスを生成します。
		/// </summary>
		/// <param name="samplesPerSecond"></param>
		/// <param name="bit"></param>
		/// <param name="channel"></param>
		/// <param name="bufferMilliSecond"></param>
		public BaseSoundBufferStream(int samplesPerSecond, short bit, short channel, int bufferMilliSecond)
		{
			if (samplesPerSecond <= 0)
			{
				throw new ArgumentOutOfRangeException("samplesPerSecond");
			}

			if (bit <= 0)
			{
				throw new ArgumentOutOfRangeException("bit");
			}

			if (channel <= 0)
			{
				throw new ArgumentOutOfRangeException("channel");
			}

			if (bufferMilliSecond <= 0)
			{
				throw new ArgumentOutOfRangeException("bufferSecond");
			}

			// Rounds the bit depth down to a whole number of bytes, e.g. 12 becomes 8 and 20
			// becomes 16.
			bit = (short)(bit / 8 * 8);

			_samplesPerSecond = samplesPerSecond;
			_bit = bit;
			_channel = channel;

			// Samplerate, Bit and Channels read the fields assigned just above, so the buffer gets
			// the validated and rounded format.
			RingBuffer = new BlockingPCMStream(
				Samplerate,
				Bit,
				Channels,
				bufferMilliSecond);
		}

		/// <summary>
		/// バッファサイズ
		/// </summary>
		public int BufferSize { get { return (int)RingBuffer.Length; } }

		/// <summary>
		/// バッファに溜まっているデータサイズ
		/// </summary>
		public int BufferingSize { get { return (int)RingBuffer.ReadableSize; } }

		/// <summary>
		/// バッファサイズに対するデータ溜まり具合
		/// </summary>
		public double BufferingRate { get { return (double)RingBuffer.ReadableSize / RingBuffer.Length; } }

		/// <summary>
		/// 現在のデータ溜まり具合から算出した最大遅延時間
		/// </summary>
		public double BufferingMilliSecond { get { return (double)RingBuffer.ReadableSize * 1000.0 / AverageBytesPerSecond; } }

		/// <summary>
		/// ドロップしたデータサイズ
		/// </summary>
		public long DropSize
		{
			// Raised only by derived classes; the output worker adds the bytes it could not read
			// from the ring buffer, and DropFrame, DropMilliSecond and DropTime are all computed
			// from this count.
			get;
			protected set;
		}

		/// <summary>
		/// ドロップしたサンプル数
		/// </summary>
		public long DropFrame { get { return DropSize / BlockAlign; } }

		/// <summary>
		/// ドロップしたデータから算出した遅延時間
		/// </summary>
		public long DropMilliSecond { get { return DropSize * 1000 / AverageBytesPerSecond; } }

		/// <summary>
		/// ドロップしたデータから算出した遅延時間
		/// </summary>
		public TimeSpan DropTime { get { return new TimeSpan(DropMilliSecond * TimeSpan.TicksPerMillisecond); } }

		// 初期化時に確定していれば良いのでインスタンス変数をそのまま返します
		public override short Channels { get { return _channel; } }
		public override short Bit { get { return _bit; } }
		public override int Samplerate { get { return _samplesPerSecond; } }

		/// <summary>
		/// The format is fixed in the constructor, so it is reported as initialized from the start.
		/// </summary>
		public override bool InitializedFormat { get { return true; } }
		public override bool CanSeek { get { return false; } }

		public override void Flush()
		{

		}

		//Position, Length関連はサウンドデバイスとは無関係
		public override long Position
		{
			// The stream is a live device feed with no position, so any access throws.
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reports whether the device is running; the output subclass changes it only inside Start
		/// and Stop.
		/// </summary>
		public abstract bool IsStarting { get; protected set; }

		// 入出力の開始と停止
		public abstract void Start();
		public abstract void Stop();

		// サウンド再生/録音デバイス一覧を列挙出来る機能を持たせられるようにするため、汎用的な構造体を作る
		public class DeviceItem
		{
			/// <summary>
			/// Generic device entry for listing playback or recording devices; ID holds an
			/// identifier string, such as the driver GUID returned by
			/// DSoundOutputStream.DeviceItems.
			/// </summary>
			public string Name { get; set; }
			public string ID { get; set; }
		}
	}
}
