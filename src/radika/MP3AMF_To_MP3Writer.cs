/*
 * Writes MP3 audio carried in AMF audio packets straight into a stream. The constructor writes an
 * optional ID3 tag at the start of the stream. After that, each audio packet whose first body byte
 * marks format 2 has that byte removed and the rest appended. Clone reuses the tag settings on a
 * new stream, and Dispose disposes the stream.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DorteRa;

namespace radika
{
	/// <summary>
	/// MP3のAMFパケットをMP3ファイルに出力するクラス
	/// </summary>
	public class MP3AMF_To_MP3Writer:BaseAMFWriter
	{
		/// <summary>
		/// Becomes true at the first packet actually written and stays true.
		/// </summary>
		bool _initialized;

		DorteRa.Sound.AudioTag _tag;
		DorteRa.Sound.AudioTag.ID3Version _id3Version;
		DorteRa.Sound.AudioTag.ID3Encoding _id3Encoding;

		public Stream Stream { get; private set; }

		public override bool Initialized
		{
			get { return _initialized; }
		}

		public MP3AMF_To_MP3Writer(Stream stream)
			: this(stream, null, DorteRa.Sound.AudioTag.ID3Version.ID3V2_3, DorteRa.Sound.AudioTag.ID3Encoding.Default)
		{
		}
		public MP3AMF_To_MP3Writer(Stream stream, DorteRa.Sound.AudioTag tag, DorteRa.Sound.AudioTag.ID3Version id3Version, DorteRa.Sound.AudioTag.ID3Encoding id3Encoding)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			this.Stream = stream;
			_tag = tag;
			_id3Encoding = id3Encoding;
			_id3Version = id3Version;

			//IDタグの書き込み
			if (tag != null)
			{
				// The third argument is passed as false. Nothing is written when the tag produces
				// no bytes.
				var id3 = tag.ID3Tag_Create(id3Encoding, id3Version, false);
				if (id3 != null && id3.Length > 0)
				{
					Stream.Write(id3, 0, id3.Length);
				}
			}
		}

		public MP3AMF_To_MP3Writer Clone(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			// The new writer writes the same ID3 tag again at the start of its own stream.
			var ret = new MP3AMF_To_MP3Writer(stream, _tag, _id3Version, _id3Encoding);
			return ret;
		}

		public override void Dispose()
		{
			if (Stream != null)
			{
				Stream.Dispose();
				// Nulling the stream makes later WriteCore calls throw ObjectDisposedException and
				// makes a second Dispose do nothing.
				Stream = null;
			}
		}

		protected override void WriteCore(byte[] body, int ch, uint timestmp, AMFHeader.RTMPPacketType packetType)
		{
			if (Stream == null)
			{
				throw new ObjectDisposedException("Stream");
			}

			if (body == null)
			{
				return;
			}
			if (body.Length < 1)
			{
				return;
			}

			//オーディオパケット以外は
			if (packetType != AMFHeader.RTMPPacketType.Audio)
			{
				return;
			}

			//フォーマットチェック
			if (2 != (body[0] & 0xF0) >> 4)
			{
				return;
			}

			_initialized = true;
			// Byte 0 is the format header, so only bytes 1 onward are written.
			Stream.Write(body, 1, body.Length - 1);
		}
	}
}
