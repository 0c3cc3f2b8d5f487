// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// Writes what a SecondaryBuffer played to the WAV file named by RADIKA_DSOUND_WAV.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// 再生した音をWAVファイルに書き出します。
	/// </summary>
	/// <remarks>
	/// One file at a time: the newest buffer that plays takes the file over and starts it
	/// anew. The RIFF sizes are brought up to date at least every 200 ms and on Close, so the
	/// file can be read while the program runs.
	/// </remarks>
	internal class WavRecorder
	{
		public const string EnvironmentVariable = "RADIKA_DSOUND_WAV";

		private const int _headerSize = 44;

		private static readonly object _guard = new object();
		private static WavRecorder _current;

		private readonly FileStream _file;
		private readonly Stopwatch _sinceHeader = Stopwatch.StartNew();
		private long _dataSize;
		private bool _closed;

		private WavRecorder(FileStream file, WaveFormat format)
		{
			_file = file;
			WriteHeader(format);
		}

		/// <summary>
		/// Opens the file for a buffer. Returns null when the variable is not set.
		/// </summary>
		public static WavRecorder Open(WaveFormat format)
		{
			string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}

			lock (_guard)
			{
				if (_current != null)
				{
					_current.Close();
				}

				var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
				_current = new WavRecorder(file, format);
				return _current;
			}
		}

		public void Write(byte[] data, int offset, int count)
		{
			lock (_guard)
			{
				if (_closed || count <= 0)
				{
					return;
				}

				_file.Write(data, offset, count);
				_dataSize += count;

				if (_sinceHeader.ElapsedMilliseconds >= 200)
				{
					UpdateSizes();
				}
			}
		}

		public void Close()
		{
			lock (_guard)
			{
				if (_closed)
				{
					return;
				}

				UpdateSizes();
				_file.Dispose();
				_closed = true;

				if (_current == this)
				{
					_current = null;
				}
			}
		}

		private void WriteHeader(WaveFormat format)
		{
			var header = new MemoryStream();
			var w = new BinaryWriter(header, Encoding.ASCII);
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			w.Write((uint)(_headerSize - 8));
			w.Write(Encoding.ASCII.GetBytes("WAVE"));
			w.Write(Encoding.ASCII.GetBytes("fmt "));
			w.Write((uint)16);
			w.Write((ushort)format.FormatTag);
			w.Write((ushort)format.Channels);
			w.Write((uint)format.SamplesPerSecond);
			w.Write((uint)format.AverageBytesPerSecond);
			w.Write((ushort)format.BlockAlign);
			w.Write((ushort)format.BitsPerSample);
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write((uint)0);
			w.Flush();

			_file.Write(header.GetBuffer(), 0, (int)header.Length);
			_file.Flush();
		}

		private void UpdateSizes()
		{
			// The sizes are 32-bit; past 4 GB they stay at the largest value.
			uint data = (uint)Math.Min(_dataSize, uint.MaxValue - _headerSize);

			long end = _file.Position;
			_file.Position = 4;
			_file.Write(BitConverter.GetBytes(data + _headerSize - 8), 0, 4);
			_file.Position = 40;
			_file.Write(BitConverter.GetBytes(data), 0, 4);
			_file.Position = end;
			_file.Flush();

			_sinceHeader.Reset();
			_sinceHeader.Start();
		}
	}
}
