namespace radika
{
	using System;
	using System.Collections.Generic;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using System.Text;
	using DorteRa.Sound;

	/// <summary>
	/// AACのAMFパケットをM4A(MP4)ファイルに出力します。
	/// </summary>
	/// <remarks>
	/// ftyp and an mdat header are written at once and every raw AAC frame is appended to the
	/// mdat. On Dispose the mdat size is patched and the moov (one audio track, all frames in one
	/// chunk, 1024 samples each, and the iTunes-style tags of the AudioTag) is appended, so the
	/// stream must be able to seek. The AudioSpecificConfig of the AAC sequence header goes into
	/// the esds; frames before it are dropped.
	/// </remarks>
	public class AACAMF_To_M4AWriter : BaseAMFWriter
	{
		/// <summary>
		/// Sampling rates by the 4-bit samplingFrequencyIndex of the AudioSpecificConfig. Indexes
		/// 13 to 15 fall outside the table and get 44100 in SetAudioSpecificConfig.
		/// </summary>
		static readonly int[] _frequencies = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350 };

		AudioTag _tag;
		byte[] _asc;
		int _samplerate;
		int _channels;
		long _mdatStart;
		/// <summary>
		/// Starts at 8 so that the patched size counts the mdat header (size and type) as well as
		/// the frames.
		/// </summary>
		long _mdatSize = 8;
		readonly List<uint> _sampleSizes = new List<uint>();

		/// <summary>
		/// ©dayにリリース日(ReleaseDate)を書くかどうか。falseならYearを書きます。
		/// </summary>
		public bool EnabledReleaseDate { get; set; }

		/// <summary>
		/// ポッドキャストとして登録するかどうか(pcst)。
		/// </summary>
		public bool IsPodcast { get; set; }

		public Stream Stream { get; private set; }

		public override bool Initialized
		{
			get { return _asc != null; }
		}

		public AACAMF_To_M4AWriter(Stream stream, AudioTag tag)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			Stream = stream;
			_tag = tag;
			var ftyp = Box("ftyp", Str("M4A "), U32(0), Str("M4A "), Str("mp42"), Str("isom"));
			Stream.Write(ftyp, 0, ftyp.Length);
			// The offset of the mdat header, used for the size patch and for stco. When the stream
			// cannot seek, it is assumed to start at 0 and the header follows the 28-byte ftyp (8
			// header + 5 × 4).
			_mdatStart = Stream.CanSeek ? Stream.Position : ftyp.Length;
			// An empty box is an 8-byte header whose size field says 8; Dispose overwrites it with
			// the real size.
			var mdat = Box("mdat");
			Stream.Write(mdat, 0, mdat.Length);
		}

		/// <summary>
		/// 同じタグと設定で別のストリームに出力するライターを作ります。AudioSpecificConfigも引き継ぎます。
		/// </summary>
		public AACAMF_To_M4AWriter Clone(Stream stream)
		{
			var writer = new AACAMF_To_M4AWriter(stream, _tag)
			{
				EnabledReleaseDate = EnabledReleaseDate,
				IsPodcast = IsPodcast,
			};
			if (_asc != null)
			{
				writer.SetAudioSpecificConfig(_asc);
			}
			return writer;
		}

		protected override void WriteCore(byte[] body, int ch, uint timestmp, AMFHeader.RTMPPacketType packetType)
		{
			if (Stream == null)
			{
				throw new ObjectDisposedException("Stream");
			}
			if (packetType != AMFHeader.RTMPPacketType.Audio || body == null || body.Length < 2)
			{
				return;
			}
			// FLV audio tag: the upper 4 bits are the sound format, and 10 is AAC. body[1] is the
			// AACPacketType, 0 for the sequence header and otherwise a raw frame.
			if ((body[0] & 0xf0) >> 4 != 10) //AAC
			{
				return;
			}
			if (body[1] == 0) //シーケンスヘッダ
			{
				// Only the first sequence header counts; later ones are ignored. At least two
				// config bytes are needed because SetAudioSpecificConfig reads asc[0] and asc[1].
				if (_asc == null && body.Length >= 4)
				{
					SetAudioSpecificConfig(body.Skip(2).ToArray());
				}
				return;
			}
			if (_asc == null)
			{
				return;
			}
			// The two FLV bytes are dropped, so mdat holds bare AAC frames and each sample size
			// excludes them.
			int length = body.Length - 2;
			Stream.Write(body, 2, length);
			_mdatSize += length;
			_sampleSizes.Add((uint)length);
		}

		private void SetAudioSpecificConfig(byte[] asc)
		{
			// ASC bits: 5 bits object type, 4 bits frequency index, 4 bits channel configuration.
			// Example: 0x12 0x10 gives index (2 << 1) | 0 = 4, which is 44100, and channels (0x10
			// >> 3) & 0xf = 2.
			int index = ((asc[0] & 7) << 1) | (asc[1] >> 7);
			_samplerate = index < _frequencies.Length ? _frequencies[index] : 44100;
			_channels = (asc[1] >> 3) & 0xf;
			// Configuration 0 (channels given elsewhere) is taken as stereo.
			if (_channels == 0)
			{
				_channels = 2;
			}
			_asc = asc;
		}

		public override void Dispose()
		{
			if (Stream == null)
			{
				return;
			}
			try
			{
				if (Stream.CanSeek)
				{
					// After the patch the position returns to the end, so the moov follows the
					// last frame.
					long end = Stream.Position;
					Stream.Position = _mdatStart;
					Stream.Write(U32((uint)_mdatSize), 0, 4);
					Stream.Position = end;
				}
				// Without a sequence header no frames were written, and no moov is added.
				if (_asc != null)
				{
					var moov = CreateMoov();
					Stream.Write(moov, 0, moov.Length);
				}
			}
			finally
			{
				// The writer owns the stream and closes it even if the moov fails. Nulling it
				// makes a second Dispose do nothing and makes later writes throw
				// ObjectDisposedException.
				Stream.Dispose();
				Stream = null;
			}
		}

		#region moov

		private byte[] CreateMoov()
		{
			uint count = (uint)_sampleSizes.Count;
			// Each AAC frame is 1024 samples and the timescale is the sample rate. Example: 4307
			// frames at 44100 Hz give 4,410,368 units, about 100 s.
			uint duration = count * 1024;
			// MP4 times are seconds since 1904-01-01 UTC.
			uint time = (uint)(DateTime.UtcNow - new DateTime(1904, 1, 1)).TotalSeconds;
			// Unity matrix: 1.0 in 16.16 fixed point, and 1.0 in 2.30 for the last entry.
			byte[] matrix = Cat(U32(0x10000), U32(0), U32(0), U32(0), U32(0x10000), U32(0), U32(0), U32(0), U32(0x40000000));

			// Rate 1.0 (16.16), volume 1.0 (8.8), next track ID 2.
			var mvhd = FullBox("mvhd", 0, 0, U32(time), U32(time), U32((uint)_samplerate), U32(duration),
				U32(0x10000), U16(0x100), new byte[10], matrix, new byte[24], U32(2));
			// Flags 7: track enabled, in movie, in preview. Track ID 1.
			var tkhd = FullBox("tkhd", 0, 7, U32(time), U32(time), U32(1), U32(0), U32(duration),
				new byte[8], U16(0), U16(0), U16(0x100), U16(0), matrix, U32(0), U32(0));
			// 0x55C4 is the packed ISO 639-2 code "und".
			var mdhd = FullBox("mdhd", 0, 0, U32(time), U32(time), U32((uint)_samplerate), U32(duration), U16(0x55C4), U16(0));
			var hdlr = FullBox("hdlr", 0, 0, U32(0), Str("soun"), new byte[12], Str("SoundHandler\0"));

			byte[] decoderSpecificInfo = Descriptor(5, _asc);
			// 0x40 is MPEG-4 Audio. 0x15 is stream type 5 (audio) shifted left by 2, plus the
			// reserved 1 bit. Then a 24-bit buffer size of 0x001800 (6144), and max and average
			// bitrate 0.
			byte[] decoderConfig = Descriptor(4, Cat(new byte[] { 0x40, 0x15, 0, 0x18, 0 }, U32(0), U32(0), decoderSpecificInfo));
			// ES_ID 1, no flags, and an SLConfig with predefined value 2.
			byte[] es = Descriptor(3, Cat(U16(1), new byte[] { 0 }, decoderConfig, Descriptor(6, new byte[] { 2 })));
			// Sample rate as 16.16 fixed point, after the 16-bit sample size field.
			var mp4a = Box("mp4a", new byte[6], U16(1), new byte[8], U16((ushort)_channels), U16(16), U16(0), U16(0),
				U32((uint)_samplerate << 16), FullBox("esds", 0, 0, es));
			// All frames sit in one chunk that starts right after the mdat header. stts gives
			// every sample a delta of 1024, and stsz has size 0 so that the per-sample list
			// applies.
			var stbl = Box("stbl",
				FullBox("stsd", 0, 0, U32(1), mp4a),
				FullBox("stts", 0, 0, U32(1), U32(count), U32(1024)),
				FullBox("stsc", 0, 0, U32(1), U32(1), U32(count), U32(1)),
				FullBox("stsz", 0, 0, U32(0), U32(count), Cat(_sampleSizes.Select(U32).ToArray())),
				FullBox("stco", 0, 0, U32(1), U32((uint)(_mdatStart + 8))));
			var minf = Box("minf", FullBox("smhd", 0, 0, U32(0)),
				Box("dinf", FullBox("dref", 0, 0, U32(1), FullBox("url ", 0, 1))), stbl);
			var trak = Box("trak", tkhd, Box("mdia", mdhd, hdlr, minf));
			return Box("moov", mvhd, trak, CreateUdta());
		}

		/// <summary>
		/// iTunes形式のタグ(udta/meta/ilst)
		/// </summary>
		private byte[] CreateUdta()
		{
			var items = new List<byte[]>();
			if (_tag != null)
			{
				AddText(items, "\u00a9nam", _tag.Title);
				AddText(items, "\u00a9ART", _tag.Artist);
				AddText(items, "\u00a9alb", _tag.Album);
				if (EnabledReleaseDate && _tag.ReleaseDate != null)
				{
					// ISO 8601 in UTC.
					AddText(items, "\u00a9day", _tag.ReleaseDate.Value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"));
				}
				else
				{
					AddText(items, "\u00a9day", _tag.Year);
				}
				AddText(items, "\u00a9gen", _tag.Genre);
				AddText(items, "\u00a9cmt", _tag.Comment);
				if (_tag.Track != null)
				{
					// trkn payload: reserved, track number, total (0), reserved.
					items.Add(Item("trkn", 0, Cat(U16(0), U16((ushort)_tag.Track.Value), U16(0), U16(0))));
				}
				byte[] image = GetImage();
				if (image != null)
				{
					// A PNG file starts 0x89 'P'. Data type 14 is PNG and 13 is JPEG, and Image is
					// always saved as JPEG.
					bool png = image.Length > 4 && image[0] == 0x89 && image[1] == (byte)'P';
					items.Add(Item("covr", png ? 14 : 13, image));
				}
			}
			if (IsPodcast)
			{
				// Data type 21 is a signed integer; 1 marks the file as a podcast.
				items.Add(Item("pcst", 21, new byte[] { 1 }));
			}
			// Readers of iTunes-style tags look for the 'mdir' handler in meta.
			var hdlr = FullBox("hdlr", 0, 0, U32(0), Str("mdir"), Str("appl"), new byte[9]);
			return Box("udta", FullBox("meta", 0, 0, hdlr, Box("ilst", items.ToArray())));
		}

		private byte[] GetImage()
		{
			if (_tag.Image != null)
			{
				using (var ms = new MemoryStream())
				{
					_tag.Image.Save(ms, ImageFormat.Jpeg);
					return ms.ToArray();
				}
			}
			// The first file that can be read wins; files that fail with I/O or access errors are
			// skipped.
			foreach (var file in _tag.ImageFiles)
			{
				try
				{
					return File.ReadAllBytes(file);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			return null;
		}

		private static void AddText(List<byte[]> items, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				// Data type 1 is UTF-8 text; null or empty values add no item.
				items.Add(Item(name, 1, Encoding.UTF8.GetBytes(value)));
			}
		}

		private static byte[] Item(string name, int type, byte[] value)
		{
			// data atom: the type goes in the flags, followed by a 4-byte locale of 0.
			return Box(name, FullBox("data", 0, type, U32(0), value));
		}

		private static byte[] Descriptor(byte tag, byte[] body)
		{
			// The length in the 4-byte form (0x80 0x80 0x80 n), which every reader accepts.
			return Cat(new byte[] { tag, 0x80, 0x80, 0x80, (byte)body.Length }, body);
		}

		private static byte[] Box(string type, params byte[][] contents)
		{
			byte[] body = Cat(contents);
			// Latin-1, so '©' (U+00A9) becomes the single byte 0xA9; ASCII would turn it into '?'.
			return Cat(U32((uint)(body.Length + 8)), Encoding.GetEncoding("iso-8859-1").GetBytes(type), body);
		}

		private static byte[] FullBox(string type, int version, int flags, params byte[][] contents)
		{
			// One version byte, then 24-bit flags, big-endian.
			return Box(type, Cat(new byte[] { (byte)version, (byte)(flags >> 16), (byte)(flags >> 8), (byte)flags }, Cat(contents)));
		}

		private static byte[] Cat(params byte[][] parts)
		{
			var ms = new MemoryStream();
			foreach (var p in parts)
			{
				ms.Write(p, 0, p.Length);
			}
			return ms.ToArray();
		}

		private static byte[] U32(uint v)
		{
			// Big-endian, as every MP4 field is.
			return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		}

		private static byte[] U16(ushort v)
		{
			return new byte[] { (byte)(v >> 8), (byte)v };
		}

		private static byte[] Str(string s)
		{
			return Encoding.ASCII.GetBytes(s);
		}

		#endregion
	}
}
