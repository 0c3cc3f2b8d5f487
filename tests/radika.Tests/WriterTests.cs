/*
 * Records test tones through every writer plug-in and checks the results with ffprobe, or checks
 * the PCM that live playback produces. The Media fixture runs ffmpeg once per test class to make
 * AAC, MP3 and WMA files in a temporary folder. AacPackets, Mp3Packets, WmaPackets and PcmPackets
 * cut that media (or a generated sine) into AMF audio packets. Record then feeds the packets to a
 * writer made by a plug-in, and Probe and Duration read the file back. Every file lives in the
 * fixture's folder, which Dispose deletes when the class's tests end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DorteRa.Core;
using DorteRa.Sound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// Every recording format: the writer plug-in is created through the loader as the program
	/// creates it, gets the AMF packets a tuner delivers (made here from media that ffmpeg
	/// generates), and ffprobe reads the file back: codec, length and tags. Live playback decodes
	/// the same packets to PCM (libfaad2, the ACM stand-in over libavcodec, WAVE).
	/// </summary>
	public class WriterTests : IClassFixture<WriterTests.Media>
	{
		/// <summary>
		/// Four seconds of a 440 Hz tone as AAC (ADTS), MP3 and WMA (ASF), made once by ffmpeg.
		/// </summary>
		public class Media : IDisposable
		{
			/// <summary>
			/// A fresh GUID per fixture keeps parallel or earlier runs from sharing or colliding on
			/// files.
			/// </summary>
			public readonly string Dir = Path.Combine(Path.GetTempPath(), "radika-writers-" + Guid.NewGuid().ToString("N"));
			public readonly byte[] Aac, Mp3, Wma;

			public Media()
			{
				Directory.CreateDirectory(Dir);
				Aac = Make("tone.aac", "-ar 44100 -ac 2 -c:a aac -b:a 48k -f adts");
				// Without a Xing frame or ID3 tag the file is bare MPEG frames, so the only tag
				// ffprobe later finds is the one the writer adds.
				Mp3 = Make("tone.mp3", "-ar 44100 -ac 2 -c:a libmp3lame -b:a 32k -write_xing 0 -id3v2_version 0 -f mp3");
				Wma = WithExtendedStreamProperties(Make("tone.wma", "-ar 22050 -ac 1 -c:a wmav2 -b:a 32k -f asf"));
			}

			/// <summary>
			/// Windows Media servers put an Extended Stream Properties object into the Header
			/// Extension (the writer keeps the end time there); ffmpeg writes none, so one is added.
			/// </summary>
			static byte[] WithExtendedStreamProperties(byte[] asf)
			{
				byte[] guid = new Guid("5FBF03B5-A92E-11CF-8EE3-00C00C205365").ToByteArray();
				// Finds the first offset whose 16 bytes equal the Header Extension GUID; First
				// throws if ffmpeg's header has none.
				int ext = Enumerable.Range(0, asf.Length - 16).First(i => asf.Skip(i).Take(16).SequenceEqual(guid));
				byte[] esp = new byte[88];
				new Guid("14E6A5CB-C672-4332-8399-A96952065B5A").ToByteArray().CopyTo(esp, 0);
				// The new object's 64-bit size field, at offset 16 after its GUID, holds its full
				// 88-byte length.
				BitConverter.GetBytes(88UL).CopyTo(esp, 16);
				BitConverter.GetBytes((ushort)1).CopyTo(esp, 72);
				// The new object goes right after the extension's 46-byte fixed part, so it
				// becomes the first object in the extension data.
				byte[] result = asf.Take(ext + 46).Concat(esp).Concat(asf.Skip(ext + 46)).ToArray();
				// Three enclosing sizes each grow by the 88 inserted bytes: the top-level Header
				// object's size at offset 16, the extension's own size at ext + 16, and the
				// extension's 32-bit data size at ext + 42.
				BitConverter.GetBytes(BitConverter.ToUInt64(result, 16) + 88).CopyTo(result, 16);
				BitConverter.GetBytes(BitConverter.ToUInt64(result, ext + 16) + 88).CopyTo(result, ext + 16);
				BitConverter.GetBytes(BitConverter.ToUInt32(result, ext + 42) + 88).CopyTo(result, ext + 42);
				return result;
			}

			byte[] Make(string name, string args)
			{
				string file = Path.Combine(Dir, name);
				// lavfi's sine source makes a 4-second 440 Hz tone, and args picks the codec, rate
				// and container.
				Run("ffmpeg", "-v error -y -f lavfi -i sine=frequency=440:duration=4 " + args + " \"" + file + "\"");
				return File.ReadAllBytes(file);
			}

			public void Dispose()
			{
				Directory.Delete(Dir, true);
			}
		}

		readonly Media _media;

		public WriterTests(Media media)
		{
			_media = media;
		}

		static string Run(string program, string args)
		{
			var info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
			// Standard output is read to the end before WaitForExit, so a full pipe buffer can't
			// stall the child; stderr is not redirected and shows in the test output.
			using (var p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				// A nonzero exit fails the test, and the message is the command line.
				Assert.True(p.ExitCode == 0, program + " " + args);
				return output;
			}
		}

		static string Probe(string file)
		{
			// With nw=1 ffprobe prints bare key=value lines, tags as TAG:key=value, and
			// -count_packets adds nb_read_packets for each stream.
			return Run("ffprobe", "-v error -count_packets -show_entries format=duration:format_tags:stream=codec_name,sample_rate,channels,nb_read_packets -of default=nw=1 \"" + file + "\"");
		}

		static double Duration(string probe)
		{
			// Takes the first duration= line, which is the format's length here. The invariant
			// culture matches ffprobe's decimal point, and a missing match leaves an empty string
			// that Parse rejects.
			return double.Parse(Regex.Match(probe, @"duration=([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
		}

		static AMFPacket Audio(params byte[][] parts)
		{
			var header = new AMFHeader { ChannelId = 4, TimeStamp = 23, PacketType = AMFHeader.RTMPPacketType.Audio };
			// The same header goes in both header slots, and the parts are joined in order into
			// one body.
			return new AMFPacket(header, header, parts.SelectMany(x => x).ToArray());
		}

		/// <summary>
		/// The AAC sequence header (AudioSpecificConfig from the first ADTS header) and one packet per raw frame.
		/// </summary>
		List<AMFPacket> AacPackets()
		{
			byte[] a = _media.Aac;
			// ADTS keeps the profile in the top two bits of byte 2, the sampling index in the next
			// four, and the channel configuration across byte 2's low bit and byte 3's top two
			// bits. For AAC-LC at 44.1 kHz stereo that gives aot 2, freq 4, ch 2.
			int aot = (a[2] >> 6) + 1, freq = (a[2] >> 2) & 15, ch = ((a[2] & 1) << 2) | (a[3] >> 6);
			// The two AudioSpecificConfig bytes pack 5 bits of object type, 4 of sampling index
			// and 4 of channels. With the example above they are 0x12 and 0x10, after the FLV
			// bytes 0xAF (AAC) and 0 (sequence header).
			var packets = new List<AMFPacket> { Audio(new byte[] { 0xAF, 0, (byte)((aot << 3) | (freq >> 1)), (byte)(((freq & 1) << 7) | (ch << 3)) }) };
			// The loop stops once fewer than 8 bytes remain, so a trailing fragment shorter than a
			// header is dropped.
			for (int pos = 0; pos + 7 < a.Length;)
			{
				// The 13-bit ADTS frame length counts the 7-byte header, which the next line skips
				// so only the raw frame follows the 0xAF, 1 prefix.
				int length = ((a[pos + 3] & 3) << 11) | (a[pos + 4] << 3) | (a[pos + 5] >> 5);
				packets.Add(Audio(new byte[] { 0xAF, 1 }, a.Skip(pos + 7).Take(length - 7).ToArray()));
				pos += length;
			}
			return packets;
		}

		List<AMFPacket> Mp3Packets()
		{
			var packets = new List<AMFPacket>();
			// The stream is cut every 1000 bytes without regard to frame boundaries, and the last
			// chunk may be shorter. 0x2F is the FLV byte for MP3.
			for (int pos = 0; pos < _media.Mp3.Length; pos += 1000)
			{
				packets.Add(Audio(new byte[] { 0x2F }, _media.Mp3.Skip(pos).Take(1000).ToArray()));
			}
			return packets;
		}

		/// <summary>
		/// The ASF header (type 15, 0) and then each data packet (type 15, 1), as the MMS/RTSP readers send them.
		/// </summary>
		List<AMFPacket> WmaPackets()
		{
			byte[] w = _media.Wma;
			// The Header object's size at offset 16 is also where the Data object starts.
			int header = (int)BitConverter.ToUInt64(w, 16);
			long dataSize = (long)BitConverter.ToUInt64(w, header + 16);
			long count = (long)BitConverter.ToUInt64(w, header + 40);
			// The Data object's 50-byte fixed part holds its size (header + 16) and its packet
			// count (header + 40), and the rest divides evenly into packets. For example, 16050
			// bytes with 5 packets gives 3200-byte packets.
			int packetSize = (int)((dataSize - 50) / count);
			// The first packet carries the whole Header object plus the Data object's 50-byte
			// fixed part.
			var packets = new List<AMFPacket> { Audio(new byte[] { 0xF2, 0 }, w.Take(header + 50).ToArray()) };
			for (int i = 0; i < count; i++)
			{
				packets.Add(Audio(new byte[] { 0xF2, 1 }, w.Skip(header + 50 + i * packetSize).Take(packetSize).ToArray()));
			}
			return packets;
		}

		/// <summary>
		/// Two seconds of 44.1 kHz 16-bit mono as FLV linear PCM packets, as the capture readers send them.
		/// </summary>
		static List<AMFPacket> PcmPackets()
		{
			var packets = new List<AMFPacket>();
			// There are 20 blocks of 4410 samples, each 0.1 s at 44.1 kHz. The sample index runs
			// across blocks, so the sine stays continuous.
			for (int block = 0; block < 20; block++)
			{
				byte[] pcm = new byte[4410 * 2];
				for (int i = 0; i < 4410; i++)
				{
					short v = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (block * 4410 + i) / 44100));
					// Each sample is stored little-endian, low byte first. The 8000 amplitude
					// leaves headroom below 32767.
					pcm[i * 2] = (byte)v;
					pcm[i * 2 + 1] = (byte)(v >> 8);
				}
				// 0x3E is FLV linear PCM little-endian, 44 kHz, 16-bit, mono.
				packets.Add(Audio(new byte[] { 0x3E }, pcm));
			}
			return packets;
		}

		List<AMFPacket> Packets(string kind)
		{
			// Any kind other than AAC, MP3 or WMA gets the PCM packets.
			return kind == "AAC" ? AacPackets() : kind == "MP3" ? Mp3Packets() : kind == "WMA" ? WmaPackets() : PcmPackets();
		}

		static AudioTag Tag()
		{
			// Japanese text in the tags checks that the chosen tag encodings survive into the
			// file.
			return new AudioTag { Title = "テスト番組", Artist = "テスト局", Album = "アルバム", Year = "2023", ReleaseDate = new DateTime(2024, 5, 6, 12, 0, 0, DateTimeKind.Utc), Track = 3 };
		}

		static IAMFWriterPlugin Plugin(Guid guid, string setting)
		{
			var plugin = AssemblyPluginLoader<IAMFWriterPlugin>.CreatePluginInstanceDirectory(guid);
			// As the options save it: an XML document whose root holds one element per setting.
			plugin.Setting = "<?xml version=\"1.0\" encoding=\"utf-16\"?><Setting>" + setting + "</Setting>";
			return plugin;
		}

		string Record(IAMFWriterPlugin plugin, IEnumerable<AMFPacket> packets)
		{
			string name = Path.Combine(_media.Dir, Guid.NewGuid().ToString("N"));
			// The writer may append its extension to name through ref, which the assertion after
			// the block checks. Disposing it before Probe lets the file be completed first.
			using (var writer = plugin.Create(ref name, 2, Tag()))
			{
				foreach (var packet in packets)
				{
					writer.Write(packet);
				}
			}
			Assert.EndsWith(plugin.Extension, name);
			return name;
		}

		[Fact]
		public void M4A_DefaultPlugin_WritesAacWithTagsReleaseDateAndPodcast_AndSplitsIntoTwoPlayableFiles()
		{
			var plugin = Plugin(BaseAMFWriterPlugin.DefaultPlugin, "<EnabledReleaseDate>True</EnabledReleaseDate><IsPodcast>True</IsPodcast>");
			var packets = AacPackets();
			// Both names start the same; ReCreate must pick an unused one for the second file.
			string first = Path.Combine(_media.Dir, "split"), second = Path.Combine(_media.Dir, "split");
			IAMFWriter writer = plugin.Create(ref first, 2, Tag());
			// The first 100 packets include the sequence header at index 0; the rest go to the new
			// writer.
			packets.Take(100).ToList().ForEach(writer.Write);
			Assert.True(plugin.ReCreate(ref writer, ref second, 2, Tag()));
			packets.Skip(100).ToList().ForEach(writer.Write);
			writer.Dispose();

			Assert.EndsWith("split(01).m4a", second);
			string a = Probe(first), b = Probe(second);
			Assert.Contains("codec_name=aac", a);
			Assert.Contains("codec_name=aac", b);
			Assert.Contains("TAG:title=テスト番組", a);
			Assert.Contains("TAG:artist=テスト局", b);
			Assert.Contains("TAG:date=2024-05-06", a);
			Assert.Contains("TAG:podcast=1", a);
			// Together the two parts must still span about the 4-second tone.
			Assert.InRange(Duration(a) + Duration(b), 3.8, 4.3);
		}

		[Fact]
		public void FLV_KeepsEveryAacFrame_PastAnUnknownTagInAnAggregatePacket()
		{
			var packets = AacPackets();
			// An RTMP aggregate whose first inner tag is of an unknown type (5-byte body), then
			// the first AAC frame.
			byte[] frame = packets[1].Body;
			var header = new AMFHeader { ChannelId = 4, PacketType = AMFHeader.RTMPPacketType.FLV };
			// The first tag has an 11-byte header (type 0x0F, size 5, zero time and stream id), a
			// 5-byte body and the previous-tag size 16 = 11 + 5. An audio tag (type 8) follows
			// whose body is the frame, then its size plus 11.
			byte[] aggregate = new byte[] { 0x0F, 0, 0, 5, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5, 0, 0, 0, 16 }
				.Concat(new byte[] { 8, 0, (byte)(frame.Length >> 8), (byte)frame.Length, 0, 0, 0, 0, 0, 0, 0 }).Concat(frame)
				.Concat(new byte[] { 0, 0, 0, (byte)(frame.Length + 11) }).ToArray();
			packets[1] = new AMFPacket(header, header, aggregate);

			string probe = Probe(Record(Plugin(typeof(FLVWriterPlugin).GUID, null), packets));
			Assert.Contains("codec_name=aac", probe);
			// The sequence header is not a frame, so every other packet, including the one inside
			// the aggregate, must appear as one stream packet.
			Assert.Contains("nb_read_packets=" + (packets.Count - 1), probe);
		}

		[Fact]
		public void MP3Copy_WritesTheFramesAfterAnId3v24Tag()
		{
			string probe = Probe(Record(Plugin(typeof(MP3AMF_To_MP3WriterPlugin).GUID, "<ID3Version>ID3V2_4</ID3Version><ID3Encoding>UTF8</ID3Encoding>"), Mp3Packets()));
			Assert.Contains("codec_name=mp3", probe);
			Assert.Contains("TAG:title=テスト番組", probe);
			Assert.Contains("TAG:album=アルバム", probe);
			Assert.InRange(Duration(probe), 3.9, 4.2);
		}

		[Fact]
		public void WMA_WritesTheAsfWithTheTagInItsHeader()
		{
			string probe = Probe(Record(Plugin(typeof(WMAAMF_To_WMAWriterPlugin).GUID, null), WmaPackets()));
			Assert.Contains("codec_name=wmav2", probe);
			Assert.Contains("TAG:title=テスト番組", probe);
			// The header counts the packets before the last one (0.8 s each here).
			Assert.InRange(Duration(probe), 3.0, 4.3);
		}

		/// <summary>
		/// Each LAME plug-in decodes its packets (AAC through libfaad2, MP3 through LAME's decoder,
		/// WMA through the ACM stand-in, PCM as WAVE) and encodes MP3.
		/// </summary>
		[Theory]
		[InlineData("AAC", "DAAD1289-D240-4ec9-ABBC-BE69E1E0DAD8", 2.5)]
		[InlineData("MP3", "331D46FB-C712-4a70-B927-ADC357F4E6DF", 3.5)]
		[InlineData("WMA", "94484F09-A757-47c2-940E-6223B0C688A3", 3.0)]
		[InlineData("PCM", "9A9DD657-C689-41a1-835F-FA936EC1E362", 1.9)]
		public void Lame_EncodesTheDecodedPacketsToMp3WithTheTag(string kind, string guid, double seconds)
		{
			// MONO stereo mode must make the MP3 single-channel whatever the source has. Each
			// kind's lower bound on length is given in seconds.
			string probe = Probe(Record(Plugin(new Guid(guid), "<Bitrate>64</Bitrate><StereoMode>MONO</StereoMode><ID3Encoding>UTF16LE</ID3Encoding>"), Packets(kind)));
			Assert.Contains("codec_name=mp3", probe);
			Assert.Contains("channels=1", probe);
			Assert.Contains("TAG:title=テスト番組", probe);
			Assert.InRange(Duration(probe), seconds, 4.3);
		}

		[Fact]
		public void LameWithId3v23_RefusesUtf8BeforeCreatingAFile()
		{
			var plugin = Plugin(typeof(AACAMF_To_LameEncodeWriterPlugin).GUID, "<ID3Encoding>UTF8</ID3Encoding>");
			string name = Path.Combine(_media.Dir, "refused");
			Assert.Throws<AMFWriterException>(() => plugin.Create(ref name, 2, Tag()));
			// Create must throw before any output file exists under the name the plug-in would add
			// .mp3 to.
			Assert.False(File.Exists(name + ".mp3"));
		}

		[Theory]
		[InlineData(PipeOutputType.AAC_ADTS, "codec_name=aac")]
		[InlineData(PipeOutputType.FLV, "codec_name=aac")]
		[InlineData(PipeOutputType.WAVE_SampleSizeMax, "codec_name=pcm_s16le")]
		public void Pipe_FeedsTheProgramTheChosenFormat_WithTheFileNameMacro(PipeOutputType type, string codec)
		{
			// dd copies its standard input into the file that @FIL names, so the file holds
			// exactly what the plug-in pipes out in the chosen header type.
			var plugin = Plugin(typeof(PipeAMFWriterPlugin).GUID, "<Path>dd</Path><Args>of=@FIL status=none</Args><ExtensionSetting>dat</ExtensionSetting><HeaderType>" + type + "</HeaderType>");
			string probe = Probe(Record(plugin, AacPackets()));
			Assert.Contains(codec, probe);
			Assert.Contains("sample_rate=44100", probe);
		}

		/// <summary>
		/// Live playback hands the decoded PCM and its format to the output stream, as the tuners
		/// set it up for a preview.
		/// </summary>
		[Theory]
		[InlineData("AAC", 44100, 2, 2.5)]
		[InlineData("WMA", 22050, 1, 3.5)]
		[InlineData("PCM", 44100, 1, 1.9)]
		public void LivePlayback_DecodesThePacketsToPcm(string kind, int samplerate, int channels, double seconds)
		{
			var sink = new PcmSink();
			// The writers are built straight around the sink instead of through the loader, and
			// InstantAMFWriterPlugin hands the ready writer back from Create.
			IAMFWriter writer = kind == "AAC" ? new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(sink))
				: kind == "WMA" ? new WMAAMF_To_WMAWriter(new WMAACMDecodeStream(sink), null, true)
				: (IAMFWriter)new PCMAMF_To_WaveWriter(new WaveFormatDecoder(sink));
			string name = "live";
			using (var w = new InstantAMFWriterPlugin(writer).Create(ref name, 1, null))
			{
				Packets(kind).ForEach(w.Write);
			}
			Assert.Equal(new[] { samplerate, channels, 16 }, new[] { sink.Samplerate, sink.Channels, sink.Bit });
			short[] samples = new short[sink.Data.Length / 2];
			Buffer.BlockCopy(sink.Data.ToArray(), 0, samples, 0, samples.Length * 2);
			// The sample count divided by rate times channels gives seconds. For example, 2 s of
			// 44.1 kHz mono gives 88200 samples, which is 2.0 and inside [1.9, 4.3].
			Assert.InRange(samples.Length / (double)(samplerate * channels), seconds, 4.3);
			// A peak of at least 3000 shows the output is the tone and not silence.
			Assert.InRange(samples.Max(x => (int)Math.Abs((int)x)), 3000, 32767);
		}

		/// <summary>
		/// A damaged frame stops live playback with an IOException that carries libfaad2's own message.
		/// </summary>
		[Fact]
		public void LivePlayback_ADamagedAacFrame_GivesLibfaad2sMessage()
		{
			var packets = AacPackets();
			// Replaces a raw frame with 200 bytes of 0xFF that the decoder can't parse.
			packets[5] = Audio(new byte[] { 0xAF, 1 }, Enumerable.Repeat((byte)0xFF, 200).ToArray());
			var sink = new PcmSink();
			var writer = new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(sink));
			string name = "live";
			var e = Assert.Throws<IOException>(() =>
			{
				using (var w = new InstantAMFWriterPlugin(writer).Create(ref name, 1, null))
				{
					packets.ForEach(w.Write);
				}
			});
			// The message must start with the function name, two spaces and then non-space text,
			// so the decoder's own text follows.
			Assert.Matches("^NeAACDecDecode  \\S", e.Message);
		}

		/// <summary>
		/// Records the format passed to InitializeFormat and every written byte. It can't read or
		/// seek, and InitializedFormat turns true once a positive sample rate is set.
		/// </summary>
		class PcmSink : BasePCMStream
		{
			public readonly MemoryStream Data = new MemoryStream();
			int _samplerate;
			short _channels, _bit;
			public override short Channels { get { return _channels; } }
			public override short Bit { get { return _bit; } }
			public override int Samplerate { get { return _samplerate; } }
			public override bool InitializedFormat { get { return _samplerate > 0; } }
			public override void InitializeFormat(int samplerate, short channels, short bit)
			{
				_samplerate = samplerate;
				_channels = channels;
				_bit = bit;
			}
			public override void Write(byte[] buffer, int offset, int count) { Data.Write(buffer, offset, count); }
			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override void Flush() { }
			public override long Length { get { return Data.Length; } }
			/// <summary>
			/// Setting Position is ignored, so writes always append to Data.
			/// </summary>
			public override long Position { get { return Data.Position; } set { } }
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { }
		}
	}
}
