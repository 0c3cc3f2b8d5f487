using System;
using System.IO;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// 書き込まれたMP3をLAMEのデコーダー(hip)で16bitのPCMにし、下位ストリームへ書き出します。
	/// </summary>
	/// <remarks>
	/// The format comes from the first frame header the decoder parses. Bytes may arrive in any
	/// pieces; the decoder keeps what is not yet a whole frame.
	/// </remarks>
	public class MP3AudioDecodeStream : BaseAudioDecodeStream
	{
		IntPtr _hip;
		readonly short[] _left = new short[1152 * 4];
		readonly short[] _right = new short[1152 * 4];

		public MP3AudioDecodeStream(Stream stream)
			: base(stream)
		{
			try
			{
				_hip = LameLib.hip_decode_init();
			}
			catch (DllNotFoundException e)
			{
				throw new IOException("LAMEが読み込めませんでした。", e);
			}
			if (_hip == IntPtr.Zero)
			{
				throw new IOException("hip_decode_init");
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckWriteArguments(buffer, offset, count);
			byte[] data = new byte[count];
			Array.Copy(buffer, offset, data, 0, count);
			// The first call hands the bytes over; the following ones (length 0) take out the
			// other frames they completed.
			int len = count;
			while (true)
			{
				var info = new LameLib.mp3data_struct();
				int n = LameLib.hip_decode1_headers(_hip, data, (UIntPtr)len, _left, _right, ref info);
				len = 0;
				if (n < 0)
				{
					throw new IOException("MP3のデコードに失敗しました。");
				}
				if (info.header_parsed == 1 && !InitializedFormat)
				{
					InitializeFormat(info.samplerate, (short)info.stereo, 16);
				}
				if (n == 0)
				{
					break;
				}
				if (!InitializedFormat)
				{
					continue;
				}
				int channels = Channels;
				byte[] pcm = new byte[n * channels * 2];
				for (int i = 0, p = 0; i < n; i++)
				{
					pcm[p++] = (byte)_left[i];
					pcm[p++] = (byte)(_left[i] >> 8);
					if (channels == 2)
					{
						pcm[p++] = (byte)_right[i];
						pcm[p++] = (byte)(_right[i] >> 8);
					}
				}
				WritePCM(pcm, 0, pcm.Length);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (_hip != IntPtr.Zero)
			{
				LameLib.hip_decode_exit(_hip);
				_hip = IntPtr.Zero;
			}
		}
	}
}
