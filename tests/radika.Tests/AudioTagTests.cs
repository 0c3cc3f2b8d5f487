using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using DorteRa.Sound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// AudioTag's ID3v2 and RIFF LIST/INFO output, read back by the parsers below.
	/// </summary>
	public class AudioTagTests
	{
		/// <summary>
		/// Frames written with ID3Encoding.Default are decoded as Shift_JIS throughout these tests.
		/// </summary>
		static readonly Encoding Sjis = Encoding.GetEncoding("Shift_JIS");

		/// <summary>Reads the tag header and walks its frames by their sizes (synchsafe in v2.4).</summary>
		static List<KeyValuePair<string, byte[]>> ReadID3(byte[] tag, int version)
		{
			// The header is "ID3", the major version, a revision byte (not checked), flags that
			// must be 0, then a synchsafe size that excludes the 10-byte header.
			Assert.Equal("ID3", Encoding.ASCII.GetString(tag, 0, 3));
			Assert.Equal(version, tag[3]);
			Assert.Equal(0, tag[5]);
			Assert.Equal(tag.Length - 10, Synchsafe(tag, 6));
			// The writer pads the whole tag, header included, to a multiple of 512 bytes.
			Assert.Equal(0, tag.Length % 512);
			var frames = new List<KeyValuePair<string, byte[]>>();
			int pos = 10;
			// A zero where a frame ID would start marks the padding, and fewer than 10 bytes left
			// cannot hold a frame header.
			while (pos + 10 <= tag.Length && tag[pos] != 0)
			{
				string id = Encoding.ASCII.GetString(tag, pos, 4);
				// v2.4 frame sizes are synchsafe; v2.3 sizes are plain big-endian 32-bit.
				int size = version == 4 ? Synchsafe(tag, pos + 4)
					: tag[pos + 4] << 24 | tag[pos + 5] << 16 | tag[pos + 6] << 8 | tag[pos + 7];
				Assert.True(pos + 10 + size <= tag.Length, id + " runs past the tag");
				frames.Add(new KeyValuePair<string, byte[]>(id, tag.Skip(pos + 10).Take(size).ToArray()));
				pos += 10 + size;
			}
			// Everything after the last frame must be zero padding.
			Assert.All(tag.Skip(pos), b => Assert.Equal(0, b));
			return frames;
		}

		static int Synchsafe(byte[] b, int at)
		{
			// Each byte carries 7 bits, so the top bit must be clear. For example, 00 00 01 1A
			// reads as 1 << 7 | 26 = 154.
			for (int i = at; i < at + 4; i++) Assert.True(b[i] < 0x80, "not a synchsafe size");
			return b[at] << 21 | b[at + 1] << 14 | b[at + 2] << 7 | b[at + 3];
		}

		static string Text(byte[] body, Encoding enc, int terminator)
		{
			// The first body byte is the text encoding, and the text ends with 1 zero byte
			// (single-byte and UTF-8) or 2 (UTF-16).
			Assert.Equal(new byte[terminator], body.Skip(body.Length - terminator).ToArray());
			return enc.GetString(body, 1, body.Length - 1 - terminator);
		}

		[Fact]
		public void ID3v23_DefaultEncoding_WritesEachFieldAsAShiftJisFrame()
		{
			var tag = new AudioTag { Title = "今日の\r\n番組", Artist = "局", Album = "Album", Year = "2024", Genre = "Talk", Track = 7, Comment = "a\r\nb" };
			var frames = ReadID3(tag.ID3Tag_Create(AudioTag.ID3Encoding.Default, AudioTag.ID3Version.ID3V2_3), 3);

			Assert.Equal(new[] { "TIT2", "TPE1", "TALB", "TYER", "TCON", "TRCK", "COMM" }, frames.Select(x => x.Key));
			// Encoding byte 0 is used in every frame, COMM included.
			Assert.All(frames, f => Assert.Equal(0, f.Value[0]));
			// Text frames drop line breaks; the comment keeps them as LF.
			Assert.Equal(new[] { "今日の番組", "局", "Album", "2024", "Talk", "7" }, frames.Take(6).Select(f => Text(f.Value, Sjis, 1)));
			byte[] comm = frames[6].Value;
			// COMM is laid out as the encoding byte, the language "jpn", an empty description
			// ended by one zero, then the text and a final terminator.
			Assert.Equal("jpn", Encoding.ASCII.GetString(comm, 1, 3));
			Assert.Equal(0, comm[4]);
			Assert.Equal("a\nb", Sjis.GetString(comm, 5, comm.Length - 6));
		}

		[Fact]
		public void ID3v24_WritesTdrcAndSynchsafeFrameSizes()
		{
			// A frame body over 127 bytes tells a synchsafe size from a plain one.
			string title = new string('x', 150) + "é";
			// A null Comment writes no COMM frame, and in v2.4 the year goes to TDRC instead of
			// TYER.
			var tag = new AudioTag { Title = title, Year = "2024", Comment = null };
			var frames = ReadID3(tag.ID3Tag_Create(AudioTag.ID3Encoding.UTF8, AudioTag.ID3Version.ID3V2_4), 4);

			Assert.Equal(new[] { "TIT2", "TDRC" }, frames.Select(x => x.Key));
			Assert.Equal(3, frames[0].Value[0]);
			Assert.Equal(title, Text(frames[0].Value, Encoding.UTF8, 1));
			Assert.Equal("2024", Text(frames[1].Value, Encoding.UTF8, 1));
		}

		[Fact]
		public void ID3_Utf16Layouts_AndEncodingsV23Lacks()
		{
			var tag = new AudioTag { Title = "曲", Year = null, Comment = "c" };

			var le = ReadID3(tag.ID3Tag_Create(AudioTag.ID3Encoding.UTF16LE, AudioTag.ID3Version.ID3V2_3), 3);
			// Encoding 1 is UTF-16 with a BOM, here FF FE. The text spans the body minus the 3
			// leading bytes and the 2-byte terminator.
			Assert.Equal(new byte[] { 1, 0xFF, 0xFE }, le[0].Value.Take(3));
			Assert.Equal("曲", Encoding.Unicode.GetString(le[0].Value, 3, le[0].Value.Length - 5));
			// COMM: encoding, "jpn", an empty description ended by 00 00, BOM, text, 00 00.
			Assert.Equal(new byte[] { 1, (byte)'j', (byte)'p', (byte)'n', 0, 0, 0xFF, 0xFE, (byte)'c', 0, 0, 0 }, le[1].Value);

			var be = ReadID3(tag.ID3Tag_Create(AudioTag.ID3Encoding.UTF16BE, AudioTag.ID3Version.ID3V2_4), 4);
			// Encoding 2 is UTF-16BE without a BOM.
			Assert.Equal(2, be[0].Value[0]);
			Assert.Equal("曲", Text(be[0].Value, Encoding.BigEndianUnicode, 2));

			// v2.3 has only encodings 0 and 1, so UTF-16BE and UTF-8 are refused.
			Assert.Throws<ArgumentException>(() => tag.ID3Tag_Create(AudioTag.ID3Encoding.UTF16BE, AudioTag.ID3Version.ID3V2_3));
			Assert.Throws<ArgumentException>(() => tag.ID3Tag_Create(AudioTag.ID3Encoding.UTF8, AudioTag.ID3Version.ID3V2_3));
		}

		[Fact]
		public void ID3_Picture_FromImageOrFirstReadableFile()
		{
			byte[] png;
			using (var bmp = new Bitmap(3, 2))
			using (var ms = new MemoryStream())
			{
				bmp.Save(ms, ImageFormat.Png);
				png = ms.ToArray();
			}
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(file, png);
				// ImageFile lists paths separated by CRLF. The first does not exist, so the
				// picture comes from the second. With no year or date set, APIC is the only frame.
				var fromFiles = new AudioTag { Year = null, ReleaseDate = null, ImageFile = file + ".missing\r\n" + file };
				var fromImage = new AudioTag { Year = null, ReleaseDate = null, Image = Image.FromStream(new MemoryStream(png)) };
				foreach (var tag in new[] { fromFiles, fromImage })
				{
					var frames = ReadID3(tag.ID3Tag_Create(AudioTag.ID3Encoding.Default, AudioTag.ID3Version.ID3V2_3), 3);
					var apic = Assert.Single(frames);
					Assert.Equal("APIC", apic.Key);
					// The head is encoding 0, the MIME type ended by a zero, picture type 3 (front
					// cover), then an empty description ended by a zero.
					byte[] head = Encoding.ASCII.GetBytes("\0image/png\0\u0003\0");
					Assert.Equal(head, apic.Value.Take(head.Length));
					using (var img = Image.FromStream(new MemoryStream(apic.Value, head.Length, apic.Value.Length - head.Length)))
					{
						Assert.Equal(ImageFormat.Png.Guid, img.RawFormat.Guid);
						Assert.Equal(new Size(3, 2), img.Size);
					}
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>Walks LIST/INFO subchunks by size and pad byte.</summary>
		static Dictionary<string, string> ReadLIST(byte[] list)
		{
			Assert.Equal("LIST", Encoding.ASCII.GetString(list, 0, 4));
			// The little-endian size excludes the 8-byte "LIST" and size header.
			Assert.Equal(list.Length - 8, BitConverter.ToInt32(list, 4));
			Assert.Equal("INFO", Encoding.ASCII.GetString(list, 8, 4));
			var result = new Dictionary<string, string>();
			int pos = 12;
			while (pos < list.Length)
			{
				int size = BitConverter.ToInt32(list, pos + 4);
				// Each value ends with a zero byte, which is counted in its size.
				Assert.Equal(0, list[pos + 8 + size - 1]);
				result.Add(Encoding.ASCII.GetString(list, pos, 4), Sjis.GetString(list, pos + 8, size - 1));
				// An odd-sized subchunk is followed by one pad byte. "Song" plus its zero is 5
				// bytes, so it takes 8 + 5 + 1 = 14.
				pos += 8 + size + (size % 2);
			}
			// No bytes may trail the last subchunk.
			Assert.Equal(list.Length, pos);
			return result;
		}

		[Fact]
		public void LIST_WritesInfoChunks_WithReleaseDateOrYear()
		{
			var tag = new AudioTag { Title = "Song", Artist = "アーティスト", Album = "Abc", Year = "1999", ReleaseDate = new DateTime(2024, 5, 6), Genre = "G", Comment = "com" };

			// With true, ICRD comes from ReleaseDate as yyyy-MM-dd; with false, it comes from
			// Year.
			var withDate = ReadLIST(tag.LISTTag_Create(true));
			Assert.Equal(new[] { "INAM", "IART", "IPRD", "ICRD", "IGNR", "ICMT" }, withDate.Keys);
			Assert.Equal(new[] { "Song", "アーティスト", "Abc", "2024-05-06", "G", "com" }, withDate.Values);

			Assert.Equal("1999", ReadLIST(tag.LISTTag_Create(false))["ICRD"]);
		}
	}
}
