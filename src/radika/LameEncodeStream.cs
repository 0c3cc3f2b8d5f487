using System;
using System.IO;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// 書き込まれた16bitのPCMをLAMEでMP3にエンコードし、下位ストリームへ書き出します。
	/// </summary>
	/// <remarks>
	/// The ID3v2 tag is written at once, so the file starts with it. The encoder is set up when the
	/// decoder above passes the PCM format (InitializeFormat). On Dispose the rest is flushed, the
	/// LAME/Xing frame at the start of the audio is rewritten when the stream can seek, and the
	/// stream below is closed.
	/// </remarks>
	public class LameEncodeStream : BasePCMStream
	{
		Stream _stream;
		IntPtr _lame = IntPtr.Zero;
		long _audioStart;
		int _samplerate;
		short _channels;
		short _bit;

		readonly int _bitrate;
		readonly LameLib.MpegMode _mode;
		readonly int _outSamplerate;
		readonly bool _vbr;
		readonly LameLib.VBRMETHOD _vbrMethod;
		readonly int _maxBitrate;
		readonly int _avgBitrate;
		readonly int _quality;

		public LameEncodeStream(Stream stream, AudioTag tag, int bitrate, LameLib.MpegMode mode, int samplerate,
			AudioTag.ID3Version id3Version, AudioTag.ID3Encoding id3Encoding,
			bool vbr, LameLib.VBRMETHOD vbrMethod, int maxBitrate, int avgBitrate, int quality)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			_stream = stream;
			_bitrate = bitrate;
			_mode = mode;
			_outSamplerate = samplerate;
			_vbr = vbr;
			_vbrMethod = vbrMethod;
			_maxBitrate = maxBitrate;
			_avgBitrate = avgBitrate;
			_quality = quality;

			if (tag != null)
			{
				var id3 = tag.ID3Tag_Create(id3Encoding, id3Version);
				if (id3 != null && id3.Length > 0)
				{
					_stream.Write(id3, 0, id3.Length);
				}
			}
			_audioStart = _stream.CanSeek ? _stream.Position : -1;
		}

		public override short Channels { get { return _channels; } }
		public override short Bit { get { return _bit; } }
		public override int Samplerate { get { return _samplerate; } }
		public override bool InitializedFormat { get { return _lame != IntPtr.Zero; } }

		public override void InitializeFormat(int samplerate, short channels, short bit)
		{
			if (InitializedFormat)
			{
				base.InitializeFormat(samplerate, channels, bit);
				return;
			}
			if (bit != 16 || channels < 1 || channels > 2)
			{
				throw new IOException(string.Format("LAMEでエンコードできないPCMです。({0}Hz {1}bit {2}ch)", samplerate, bit, channels));
			}
			IntPtr lame;
			try
			{
				lame = LameLib.lame_init();
			}
			catch (DllNotFoundException e)
			{
				throw new IOException("LAMEが読み込めませんでした。", e);
			}
			if (lame == IntPtr.Zero)
			{
				throw new IOException("lame_init");
			}
			LameLib.lame_set_in_samplerate(lame, samplerate);
			LameLib.lame_set_num_channels(lame, channels);
			if (_outSamplerate > 0)
			{
				LameLib.lame_set_out_samplerate(lame, _outSamplerate);
			}
			LameLib.lame_set_mode(lame, channels == 1 ? LameLib.MpegMode.MONO : _mode);
			if (_vbr && _vbrMethod != LameLib.VBRMETHOD.VBR_METHOD_NONE)
			{
				LameLib.lame_set_VBR(lame, LameLib.ToVbrMode(_vbrMethod));
				LameLib.lame_set_VBR_q(lame, _quality);
				LameLib.lame_set_VBR_min_bitrate_kbps(lame, _bitrate);
				LameLib.lame_set_VBR_max_bitrate_kbps(lame, _maxBitrate);
				if (_vbrMethod == LameLib.VBRMETHOD.VBR_METHOD_ABR)
				{
					LameLib.lame_set_VBR_mean_bitrate_kbps(lame, _avgBitrate);
				}
			}
			else
			{
				LameLib.lame_set_VBR(lame, LameLib.vbr_off);
				LameLib.lame_set_brate(lame, _bitrate);
			}
			if (LameLib.lame_init_params(lame) < 0)
			{
				LameLib.lame_close(lame);
				throw new IOException("lame_init_params");
			}
			_samplerate = samplerate;
			_channels = channels;
			_bit = bit;
			_lame = lame;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_stream == null)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			if (!InitializedFormat)
			{
				throw new IOException("PCMフォーマットが確定していません。");
			}
			int samples = count / 2;
			if (samples <= 0)
			{
				return;
			}
			short[] pcm = new short[samples];
			Buffer.BlockCopy(buffer, offset, pcm, 0, samples * 2);
			int perChannel = samples / _channels;
			byte[] mp3 = new byte[perChannel * 5 / 4 + 7200];
			int len = _channels == 2
				? LameLib.lame_encode_buffer_interleaved(_lame, pcm, perChannel, mp3, mp3.Length)
				: LameLib.lame_encode_buffer(_lame, pcm, pcm, perChannel, mp3, mp3.Length);
			if (len < 0)
			{
				throw new IOException(string.Format("lame_encode_buffer {0}", len));
			}
			_stream.Write(mp3, 0, len);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _stream != null)
			{
				try
				{
					if (_lame != IntPtr.Zero)
					{
						byte[] mp3 = new byte[7200];
						int len = LameLib.lame_encode_flush(_lame, mp3, mp3.Length);
						if (len > 0)
						{
							_stream.Write(mp3, 0, len);
						}
						// The first frame was written empty; it gets the totals now.
						if (_audioStart >= 0)
						{
							byte[] tag = new byte[2880];
							int size = (int)LameLib.lame_get_lametag_frame(_lame, tag, (UIntPtr)tag.Length);
							if (size > 0 && size <= tag.Length)
							{
								_stream.Position = _audioStart;
								_stream.Write(tag, 0, size);
								_stream.Seek(0, SeekOrigin.End);
							}
						}
					}
				}
				finally
				{
					if (_lame != IntPtr.Zero)
					{
						LameLib.lame_close(_lame);
						_lame = IntPtr.Zero;
					}
					_stream.Dispose();
					_stream = null;
				}
			}
			base.Dispose(disposing);
		}

		#region Stream

		public override bool CanWrite { get { return _stream != null; } }
		public override void Flush() { if (_stream != null) _stream.Flush(); }

		#endregion
	}
}
