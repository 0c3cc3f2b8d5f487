using System;
using System.IO;
using System.Text;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// RIFF/WAVEを受け取り、fmtチャンクのフォーマットを下位のPCMストリームに伝えて、dataチャンクのPCMを書き出します。
	/// </summary>
	/// <remarks>
	/// Bytes are kept until the whole header up to the start of the data chunk is there. The sizes
	/// in the header are not used, so a stream of unknown length works.
	/// </remarks>
	public class WaveFormatDecoder : BaseAudioDecodeStream
	{
		MemoryStream _header = new MemoryStream();

		public WaveFormatDecoder(BasePCMStream stream)
			: base(stream)
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckWriteArguments(buffer, offset, count);
			if (InitializedFormat)
			{
				WritePCM(buffer, offset, count);
				return;
			}
			_header.Write(buffer, offset, count);
			byte[] data = _header.GetBuffer();
			int length = (int)_header.Length;
			if (length < 12)
			{
				return;
			}
			if (Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
			{
				throw new IOException("RIFF/WAVEではありません。");
			}
			int pos = 12;
			int samplerate = 0;
			short channels = 0;
			short bit = 0;
			while (pos + 8 <= length)
			{
				string id = Encoding.ASCII.GetString(data, pos, 4);
				uint size = BitConverter.ToUInt32(data, pos + 4);
				if (id == "data")
				{
					if (samplerate == 0)
					{
						throw new IOException("fmtチャンクがありません。");
					}
					InitializeFormat(samplerate, channels, bit);
					pos += 8;
					_header = null;
					WritePCM(data, pos, length - pos);
					return;
				}
				if (pos + 8 + size > length)
				{
					return;
				}
				if (id == "fmt ")
				{
					channels = BitConverter.ToInt16(data, pos + 10);
					samplerate = BitConverter.ToInt32(data, pos + 12);
					bit = BitConverter.ToInt16(data, pos + 22);
				}
				pos += 8 + (int)((size + 1) & ~1u);
			}
		}
	}
}
