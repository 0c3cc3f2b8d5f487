/*
 * Converts audio messages carrying ASF (Windows Media) data into a playable ASF stream written to
 * the output Stream. The first header message is parsed field by field. Its objects are copied
 * into a MemoryStream, with tag metadata and a metadata object swapped in or added, and the byte
 * offsets of size, count, duration and time fields are recorded along the way. Each later data
 * message is re-emitted packet by packet, with send and presentation times rebased onto a running
 * millisecond clock. When the output can seek, UpdateHeder goes back after each packet and patches
 * the recorded header fields with current totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// Only audio messages reach the ASF logic. A header must arrive before any data packet is
	/// written, and all state is per instance, so one instance serves one output stream.
	/// </summary>
	public class WMAAMF_To_WMAWriter : BaseAMFWriter
	{
		#region 公開プロパティ

		/// <summary>
		/// The output stream this writer owns; Dispose releases it and sets it to null, after which
		/// WriteCore throws.
		/// </summary>
		public Stream Stream { get; private set; }

		/// <summary>
		/// True once the first ASF header has been parsed and written, because _hederData is
		/// assigned only at the end of a successful WriteHeder.
		/// </summary>
		public override bool Initialized
		{
			get { return _hederData != null; }
		}

		#endregion

		#region メンバ

		/// <summary>
		/// When set, packet framing bytes are discarded and only payload bytes reach Stream (see
		/// WriteCore).
		/// </summary>
		bool _isWaveFormat;
		/// <summary>
		/// Copy of the raw incoming header bytes, excluding the two leading message bytes. Later
		/// header messages are compared against it, and Clone replays it.
		/// </summary>
		byte[] _hederData;
		/// <summary>
		/// Source of title, artist and other metadata; if null when a description object is built,
		/// it is replaced with an empty AudioTag.
		/// </summary>
		AudioTag _tag;
		/// <summary>
		/// Output position at which the header starts; every recorded field offset is relative to
		/// the header buffer, so this is added before seeking.
		/// </summary>
		long _streamStartPosition;
		/// <summary>
		/// Offsets such as this one are positions inside the in-memory header buffer built by
		/// WriteHeder, not inside the input or output stream.
		/// </summary>
		long _ASFFileHeder_ObjectSize_Position;
		ulong _ASFFileHeder_ObjectSize;
		long _ASFFileHeder_ObjectCount_Position;
		uint _ASFFileHeder_ObjectCount;
		
		/// <summary>
		/// Offsets of the File Properties fields that are zeroed on copy and later rewritten by
		/// UpdateHeder.
		/// </summary>
		long _FilePropertiesObject_FileSize_Position;
		long _FilePropertiesObject_DataPacketsCount_Position;
		long _FilePropertiesObject_PlayDuration_Position;
		long _FilePropertiesObject_SendDuration_Position;

		/// <summary>
		/// Offset of the Extended Stream Properties end-time field, zeroed on copy and later set to
		/// the accumulated play duration.
		/// </summary>
		long _ASFExtendedStreamPropertiesObject_EndTime_Position;
		
		/// <summary>
		/// Starts at the size read from the incoming Data Object header and grows by each packet's
		/// byte count in UpdateHeder.
		/// </summary>
		ulong _ASFDataObject_ObjectSize;
		long _ASFDataObject_ObjectSize_Position;

		/// <summary>
		/// Packet counter, starting at zero for a new instance; UpdateHeder adds one for each call
		/// with a positive size.
		/// </summary>
		ulong _ASFDataObject_TotalDataPackets;
		long _ASFDataObject_TotalDataPackets_Position;

		/// <summary>
		/// Preroll in milliseconds as read from File Properties; multiplied by 10000 to give
		/// 100-nanosecond ASF time units.
		/// </summary>
		ulong _preroll;
		/// <summary>
		/// Used to size single-payload packets that carry no explicit packet length; WriteHeder
		/// rejects a header where it is zero.
		/// </summary>
		uint _minimumDataPacketSize;

		/// <summary>
		/// Running sum of packet durations in milliseconds; it becomes the send time of the next
		/// packet and the base for rebased presentation times.
		/// </summary>
		uint _playMilliSeconds;
		#endregion

		#region 構築・破棄

		public WMAAMF_To_WMAWriter(Stream stream)
			: this(stream, null)
		{
		}

		public WMAAMF_To_WMAWriter(Stream stream, AudioTag tag)
			: this(stream, tag, false)
		{

		}

		/// <summary>
		/// Only the stream is validated; tag may be null and is filled in lazily when metadata
		/// objects are built.
		/// </summary>
		public WMAAMF_To_WMAWriter(Stream stream, AudioTag tag, bool isWaveFormat)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			Stream = stream;
			_tag = tag;
			_isWaveFormat = isWaveFormat;
		}

		/// <summary>
		/// Creates a writer on another stream that shares the tag and format mode and immediately
		/// writes the stored header to it. It relies on this instance already holding a header,
		/// because _hederData is dereferenced directly.
		/// </summary>
		public WMAAMF_To_WMAWriter Clone(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			var writer = new WMAAMF_To_WMAWriter(stream, _tag, _isWaveFormat);
			writer.WriteHeder(_hederData, 0, _hederData.Length);
			return writer;
		}

		/// <summary>
		/// Disposing the writer also disposes the output stream; calling it again does nothing
		/// because Stream is null.
		/// </summary>
		public override void Dispose()
		{
			if (Stream != null)
			{
				Stream.Dispose();
				Stream = null;
			}
		}

		#endregion

		#region 実装メソッド

		/// <summary>
		/// Dispatches on the second body byte: 0 carries an ASF header and 1 carries a data packet.
		/// Data before the first header is dropped, and a repeated header must match the stored one
		/// byte for byte or an AMFWriterException is thrown.
		/// </summary>
		protected override void WriteCore(byte[] body, int ch, uint timestmp, AMFHeader.RTMPPacketType packetType)
		{
			if (Stream == null)
				throw new ObjectDisposedException("Stream");
			if (body == null)
				return;
			if (body.Length < 1)
				return;
			if (packetType != AMFHeader.RTMPPacketType.Audio)
				return;
			// The top four bits of the first byte select the audio format; messages whose value is
			// not 15 are ignored.
			int type = (int)(body[0] & 0xF0) >> 4;
			if (type != 15)
				return;
			// Header path: the first header is written to the output. Later copies are only
			// verified, so a stream that resends its header does not produce duplicate headers.
			if (body[1] == 0)
			{
				if (!Initialized)
				{
					WriteHeder(body, 2, body.Length - 2);
				}
				else
				{
					// Length is compared first so that the element loop cannot index past either
					// array.
					if (_hederData.Length != (body.Length - 2))
						throw new AMFWriterException("ASFヘッダが変更されました。");
					for (int i = 0; i < _hederData.Length; i++)
					{
						if (_hederData[i] != body[i + 2])
							throw new AMFWriterException("ASFヘッダが変更されました。");
					}
				}
			}
			else if (body[1] == 1)
			{
				// Data packets that arrive before initialization are silently skipped, since the
				// header fields they depend on are not yet known.
				if (Initialized)
				{
					// In wave mode the packet structure goes to a DummyStream that discards it,
					// while payload bytes still go to Stream. Otherwise both targets are the same
					// stream and the full packet is reproduced.
					if (_isWaveFormat)
					{
						WriteDataPacket(new DummyStream(), Stream, body, 2, body.Length - 2);
					}
					else
					{
						WriteDataPacket(Stream, Stream, body, 2, body.Length - 2);
					}
				}
			}


		}

		/// <summary>
		/// Adds a packet's size to the running Data Object totals and, on seekable output, rewrites
		/// every recorded header field in place before restoring the position. Durations are
		/// computed from _playMilliSeconds as it stands on entry; the duration argument is added
		/// only at the end, so the next call includes it.
		/// </summary>
		private void UpdateHeder(int size, uint duration)
		{
			// Milliseconds are converted to 100-nanosecond units; for example, 3000 ms played with
			// a preroll of 2000 ms gives a send value of 50,000,000 and a play value of
			// 30,000,000.
			ulong sendDuration = 10000ul * (_playMilliSeconds + _preroll);
			ulong playDuration = 10000ul * _playMilliSeconds;
			ulong endtime = playDuration;
			// The size is truncated to 32 bits before it is added; a zero size, as passed by
			// WriteHeder, leaves the object size unchanged.
			_ASFDataObject_ObjectSize += (uint)size;
			// Only calls that carry bytes count as packets, so the initial call from WriteHeder
			// does not bump the packet total.
			_ASFDataObject_TotalDataPackets += (uint)(size > 0 ? 1 : 0);
			// On a non-seekable stream nothing is patched, and the header keeps the placeholder
			// values written by WriteHeder (maximum values for the Data Object fields).
			if (Stream.CanSeek)
			{
				// File size is the whole output measured from where the header began, so any bytes
				// written before the header are excluded.
				ulong streamLength = (ulong)(this.Stream.Length - _streamStartPosition);
				long position = Stream.Position;
				this.Stream.Position = _ASFFileHeder_ObjectSize_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(_ASFFileHeder_ObjectSize), 0, 8);

				this.Stream.Position = _ASFFileHeder_ObjectCount_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(_ASFFileHeder_ObjectCount), 0, 4);

				this.Stream.Position = _FilePropertiesObject_FileSize_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(streamLength), 0, 8);
				this.Stream.Position = _FilePropertiesObject_DataPacketsCount_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(_ASFDataObject_TotalDataPackets), 0, 8);
				this.Stream.Position = _FilePropertiesObject_PlayDuration_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(sendDuration), 0, 8);
				this.Stream.Position = _FilePropertiesObject_SendDuration_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(playDuration), 0, 8);

				this.Stream.Position = _ASFDataObject_ObjectSize_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(_ASFDataObject_ObjectSize), 0, 8);
				this.Stream.Position = _ASFDataObject_TotalDataPackets_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(_ASFDataObject_TotalDataPackets), 0, 8);

				this.Stream.Position = _ASFExtendedStreamPropertiesObject_EndTime_Position + _streamStartPosition;
				this.Stream.Write(BitConverter.GetBytes(endtime), 0, 8);

				// The position is restored so the next packet is appended at the end rather than
				// over a patched field.
				Stream.Position = position;
			}
			// The clock advances after the fields are written; the next packet's send time in
			// WriteDataPacket reads this updated value.
			this._playMilliSeconds += duration;
		}

		/// <summary>
		/// Parses the header into a fresh MemoryStream in two stages: Header Object, then the Data
		/// Object preamble that directly follows it in the input. It validates that the required
		/// fields were found and writes the whole buffer at once. The output is touched only after
		/// parsing succeeds, so a malformed header leaves it unchanged.
		/// </summary>
		private void WriteHeder(byte[] heder, int offset, int size)
		{
			// The input view starts at offset and spans size bytes; both parsers read sequentially
			// from this single stream, so their call order matters.
			MemoryStream hederStream = new MemoryStream(heder, offset, size);
			MemoryStream stream = new MemoryStream();
			WriteASFxHederObject(stream, hederStream);
			// Non-seekable output cannot be patched later, so the Data Object size and packet
			// count are written as maximum values instead.
			WriteASFxDataObject(stream, hederStream, !Stream.CanSeek);
			// A zero preroll or zero minimum packet size means the File Properties Object was
			// absent or incomplete.
			if(0 == _preroll)
				throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");
			if (_minimumDataPacketSize == 0)
				throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");

			// Zero offsets mean a field was never encountered. No real field can sit at offset
			// zero, because the header GUID occupies the first 16 bytes, so zero is a safe "not
			// found" marker.
			if (Stream.CanSeek)
			{
				this._streamStartPosition = Stream.Position;

				// Each patchable field must have been seen, otherwise UpdateHeder would overwrite
				// the header GUID at offset zero.
				if (0 == _ASFFileHeder_ObjectSize_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");

				if(0 == _ASFFileHeder_ObjectCount_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");

				if (0 == _FilePropertiesObject_FileSize_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");
				if (0 == _FilePropertiesObject_DataPacketsCount_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");
				if (0 == _FilePropertiesObject_PlayDuration_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");
				if (0 == _FilePropertiesObject_SendDuration_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");

				if (0 == _ASFDataObject_ObjectSize_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");

				if (0 == _ASFDataObject_TotalDataPackets_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");

				if (0 == _ASFExtendedStreamPropertiesObject_EndTime_Position)
					throw new AMFWriterException("完全なASFファイルヘッダではありませんでした。");
				this._streamStartPosition = Stream.Position;
			}
			// GetBuffer returns the underlying array, which can be longer than the data; Position
			// bounds the write to the bytes actually produced.
			this.Stream.Write(stream.GetBuffer(), 0, (int)stream.Position);
			// Writes the initial totals into the just-written header (seekable output only)
			// without counting a packet or advancing the clock.
			UpdateHeder(0, 0);
			// The header copy is kept only after a successful write; this marks the writer as
			// initialized.
			this._hederData = new byte[size];
			Array.Copy(heder, offset, _hederData, 0, size);
		}

		/// <summary>
		/// Copies the ASF Header Object from hederStream to stream while rewriting selected parts.
		/// File Properties time and size fields are zeroed and their offsets recorded, the Content
		/// Description is regenerated from the tag, and the Extended Content Description is merged
		/// with the tag. The Header Extension Object is processed recursively, and other objects
		/// are copied verbatim. Missing description objects are appended, and the object count and
		/// total size are patched at the end.
		/// </summary>
		private void WriteASFxHederObject(MemoryStream stream, MemoryStream hederStream)
		{
			byte[] buffer = new byte[1024];

			//マジック
			long opos = stream.Position;
			// The first 16 bytes must be the Header Object GUID checked below, otherwise the input
			// is rejected.
			if (hederStream.Read(buffer, 0, 16) < 16)
				throw new AMFWriterException("ASFファイルヘッダGUIDが読み込めませんでした。");
			Guid guid = new Guid(buffer.Take(16).ToArray());
			if (guid != new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C"))
				throw new AMFWriterException("ASFファイルヘッダGUIDが一致しませんでした。");
			stream.Write(buffer, 0, 16);

			//ヘッダサイズ
			if (hederStream.Read(buffer, 0, 8) < 8)
				throw new AMFWriterException("ASFファイルヘッダサイズが読み込めませんでした。");
			ulong objectSize = BitConverter.ToUInt64(buffer, 0);
			_ASFFileHeder_ObjectSize = objectSize;
			// The offset is recorded before the write so UpdateHeder and the end of this method
			// can overwrite exactly these 8 bytes.
			_ASFFileHeder_ObjectSize_Position = stream.Position;
			stream.Write(BitConverter.GetBytes(_ASFFileHeder_ObjectSize), 0, 8);

			//オブジェクト数
			if (hederStream.Read(buffer, 0, 4) < 4)
				throw new AMFWriterException("ASFファイルヘッダのオブジェクト数が読み込めませんでした。");
			uint objectCount = BitConverter.ToUInt32(buffer, 0);
			// The count is kept in a field because appending missing description objects below
			// increments it.
			_ASFFileHeder_ObjectCount = objectCount;
			_ASFFileHeder_ObjectCount_Position = stream.Position;
			stream.Write(BitConverter.GetBytes(_ASFFileHeder_ObjectCount), 0, 4);

			//Reserve
			if (hederStream.Read(buffer, 0, 2) < 2)
				throw new AMFWriterException("ASFファイルヘッダのリザーブが読み込めませんでした。");
			stream.Write(buffer, 0, 2);

			// These flags track whether the input already had each description object, so one is
			// appended only when absent.
			bool exist_ContentDescriptionObject = false;
			bool exist_ExtendedContentDescriptionObject = false;
			//オブジェクト
			for (int i = 0; i < objectCount; i++)
			{
				//マジック
				if (hederStream.Read(buffer, 0, 16) < 16)
					throw new AMFWriterException("ASFオブジェクトGUIDが読み込めませんでした。");
				// Each object GUID is copied before its type is examined, so the per-type branches
				// below write only the size field and body.
				guid = new Guid(buffer.Take(16).ToArray());
				stream.Write(guid.ToByteArray(), 0, 16);

				//File Properties Object
				if (guid == new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365"))
				{
					//ヘッダサイズ
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("ASFオブジェクトサイズが読み込めませんでした。");
					// File Properties: the object size is kept because the body length does not
					// change, only values inside it.
					objectSize = BitConverter.ToUInt64(buffer, 0);
					stream.Write(BitConverter.GetBytes(objectSize), 0, 8);
					if (hederStream.Read(buffer, 0, 16) < 16)
						throw new AMFWriterException("File Properties Object.FileIDが読み込めませんでした。");
					Guid FileID = new Guid(buffer.Take(16).ToArray());
					stream.Write(buffer, 0, 16);
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("File Properties Object.FileSizeが読み込めませんでした。");
					ulong FileSize = BitConverter.ToUInt64(buffer, 0);
					// File size, packet count and both durations are written as zero placeholders,
					// and their offsets are saved for UpdateHeder.
					_FilePropertiesObject_FileSize_Position= stream.Position;
					stream.Write(BitConverter.GetBytes((ulong)0), 0, 8);
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("File Properties Object.CreationDateが読み込めませんでした。");
					ulong CreationDate = BitConverter.ToUInt64(buffer, 0);
					stream.Write(buffer, 0, 8);
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("File Properties Object.DataPacketsCountが読み込めませんでした。");
					ulong DataPacketsCount = BitConverter.ToUInt64(buffer, 0);
					_FilePropertiesObject_DataPacketsCount_Position = stream.Position;
					stream.Write(BitConverter.GetBytes((ulong)0), 0, 8);
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("File Properties Object.PlayDurationが読み込めませんでした。");
					ulong PlayDuration = BitConverter.ToUInt64(buffer, 0);
					_FilePropertiesObject_PlayDuration_Position = stream.Position;
					stream.Write(BitConverter.GetBytes((ulong)0), 0, 8);

					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("File Properties Object.SendDurationが読み込めませんでした。");
					long SendDuration = BitConverter.ToInt64(buffer, 0);
					_FilePropertiesObject_SendDuration_Position = stream.Position;
					stream.Write(BitConverter.GetBytes((UInt64)0), 0, 8);

					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("File Properties Object.Prerollが読み込めませんでした。");
					ulong Preroll = BitConverter.ToUInt64(buffer, 0);
					// Preroll is copied unchanged but remembered for duration and start-time
					// calculations.
					_preroll = Preroll;
					stream.Write(buffer, 0, 8);

					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("File Properties Object.Flagsが読み込めませんでした。");
					uint Flags = BitConverter.ToUInt32(buffer, 0);
					// Flags from the input are discarded and a fixed value of 2 is written
					// instead.
					stream.Write(BitConverter.GetBytes((uint)2), 0, 4);

					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("File Properties Object.MinimumDataPacketSizeが読み込めませんでした。");
					// Kept so WriteDataPacket can work out payload length when a packet has no
					// explicit length.
					this._minimumDataPacketSize =  BitConverter.ToUInt32(buffer, 0);
					stream.Write(buffer, 0, 4);

					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("File Properties Object.MaximumDataPacketSizeが読み込めませんでした。");
					uint MaximumDataPacketSize = BitConverter.ToUInt32(buffer, 0);
					stream.Write(buffer, 0, 4);

					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("File Properties Object.MaximumBitrateが読み込めませんでした。");
					uint MaximumBitrate = BitConverter.ToUInt32(buffer, 0);
					stream.Write(buffer, 0, 4);
				}
				//Content Description Object
				else if (guid == new Guid("75B22633-668E-11CF-A6D9-00AA0062CE6C"))
				{
					//ヘッダサイズ
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("ASFオブジェクトサイズが読み込めませんでした。");
					objectSize = BitConverter.ToUInt64(buffer, 0);
					// The incoming object is skipped entirely; 24 is subtracted for the 16-byte
					// GUID and 8-byte size already consumed. The replacement is built from the
					// tag.
					hederStream.Position += (long)objectSize - 24;
					exist_ContentDescriptionObject = true;
					WriteASFxContentDescriptionObject(stream);
				}
				//Extended Content Description Object
				else if (guid == new Guid("D2D0A440-E307-11D2-97F0-00A0C95EA850"))
				{
					//ヘッダサイズ
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("ASFオブジェクトサイズが読み込めませんでした。");
					// The incoming Extended Content Description records are parsed so they can be
					// merged with tag-derived items, not copied as raw bytes.
					objectSize = BitConverter.ToUInt64(buffer, 0);

					List<ContentDescriptionItem> defItems = new List<ContentDescriptionItem>();

					//Description Records Count
					if (hederStream.Read(buffer, 0, 2) < 2)
						throw new AMFWriterException("Extended Content Description Object.DescriptionRecordsCountが読み込めませんでした。");
					ushort DescriptionRecordsCount = BitConverter.ToUInt16(buffer, 0);
					// Each record is read as name length, UTF-16 name, value type, value length
					// and value, in that order.
					for (int f = 0; f < DescriptionRecordsCount; f++)
					{
						//Description Name Length
						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("Extended Content Description Object.DescriptionNameLengthが読み込めませんでした。");
						ushort DescriptionNameLength = BitConverter.ToUInt16(buffer, 0);
						//Description Name
						buffer = PrepareBuffer(buffer, hederStream, DescriptionNameLength, "Extended Content Description Object.DescriptionNameが読み込めませんでした。");
						if (hederStream.Read(buffer, 0, DescriptionNameLength) < DescriptionNameLength)
							throw new AMFWriterException("Extended Content Description Object.DescriptionNameが読み込めませんでした。");
						// The decoded name keeps its trailing null, which matches the
						// null-terminated names the ContentDescriptionItem constructor produces.
						string DescriptionName = System.Text.Encoding.Unicode.GetString(buffer, 0, DescriptionNameLength);
						//Descriptor Value Type
						if(hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("Extended Content Description Object.DescriptorValueTypeが読み込めませんでした。");
						ushort DescriptorValueType = BitConverter.ToUInt16(buffer, 0);
						//Descriptor Value Length
						if(hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("Extended Content Description Object.DescriptorValueLengthが読み込めませんでした。");
						ushort DescriptorValueLength = BitConverter.ToUInt16(buffer, 0);
						//Descriptor Value
						byte[] DescriptorValue = new byte[DescriptorValueLength];
						if(hederStream.Read(DescriptorValue, 0, DescriptorValueLength) < DescriptorValueLength)
							throw new AMFWriterException("Extended Content Description Object.DescriptorValueが読み込めませんでした。");
						// The value is kept as raw bytes with its original type, so unknown types
						// pass through unchanged.
						defItems.Add(new ContentDescriptionItem(DescriptionName, DescriptorValueType, DescriptorValue));
					}
					exist_ExtendedContentDescriptionObject = true;
					WriteASFxExtendedContentDescriptionObject(stream, defItems.ToArray());
				}
				//Header Extension Object
				else if (guid == new Guid("5FBF03B5-A92E-11CF-8EE3-00C00C205365"))
				{
					// The Header Extension Object is handled separately because it contains nested
					// objects that may need rewriting.
					WriteASFxHederExtensionObject(stream, hederStream);
				}
				//その他
				else
				{
					//ヘッダサイズ
					if (hederStream.Read(buffer, 0, 8) < 8)
						throw new AMFWriterException("ASFオブジェクトサイズが読み込めませんでした。");
					// Unknown objects are copied as-is: the size is written back and the remaining
					// body bytes are streamed through.
					objectSize = BitConverter.ToUInt64(buffer, 0);
					stream.Write(BitConverter.GetBytes(objectSize), 0, 8);
					// The GUID and size fields, 16 + 8 bytes, have already been consumed, so only
					// the body remains.
					objectSize -= (16 + 8);

					while (objectSize > 0)
					{
						// Reads at most one buffer's worth; for example, with 2500 bytes remaining
						// and a 1024-byte buffer, the reads are 1024, 1024 and 452.
						int readSize = hederStream.Read(buffer, 0, (int)((ulong)buffer.Length < objectSize ? (ulong)buffer.Length : objectSize));
						if (readSize == 0)
							throw new AMFWriterException("ASFヘッダが完全ではありません。");
						objectSize -= (ulong)readSize;
						stream.Write(buffer, 0, readSize);
					}
					
				}
			}
			// When no Content Description was present, one is appended after the other objects,
			// and the object count is raised so readers still see every object.
			if(!exist_ContentDescriptionObject)
			{
				this._ASFFileHeder_ObjectCount++;
				stream.Write(new Guid("75B22633-668E-11CF-A6D9-00AA0062CE6C").ToByteArray(), 0, 16);
				WriteASFxContentDescriptionObject(stream);
			}
			if (!exist_ExtendedContentDescriptionObject)
			{
				this._ASFFileHeder_ObjectCount++;
				stream.Write(new Guid("D2D0A440-E307-11D2-97F0-00A0C95EA850").ToByteArray(), 0, 16);
				WriteASFxExtendedContentDescriptionObject(stream, new ContentDescriptionItem[] { });
			}
			// The total size is recomputed from what was actually written, since regenerated
			// objects can differ in length from the input.
			this._ASFFileHeder_ObjectSize = (ulong)(stream.Position - opos);

			long position = stream.Position;
			// Both header fields are patched in the buffer before it is written; UpdateHeder later
			// patches the same offsets in the output.
			stream.Position = this._ASFFileHeder_ObjectSize_Position;
			stream.Write(BitConverter.GetBytes(_ASFFileHeder_ObjectSize), 0, 8);
			stream.Position = this._ASFFileHeder_ObjectCount_Position;
			stream.Write(BitConverter.GetBytes(_ASFFileHeder_ObjectCount), 0, 4);
			stream.Position = position;
		}

		/// <summary>
		/// Writes the Content Description size field and body; the caller has already written the
		/// GUID.
		/// </summary>
		private void WriteASFxContentDescriptionObject(MemoryStream stream)
		{
			if (_tag == null)
				_tag = new AudioTag();

			// Each string is UTF-16LE with a terminating null; an empty tag value produces zero
			// bytes with no terminator.
			byte[] titlelength = Encoding.Unicode.GetBytes(!string.IsNullOrEmpty(_tag.Title) ?
				_tag.Title + '\0' : "");
			byte[] artistlength = Encoding.Unicode.GetBytes(!string.IsNullOrEmpty(_tag.Artist) ?
				_tag.Artist + '\0' : "");
			byte[] commentlength = Encoding.Unicode.GetBytes(!string.IsNullOrEmpty(_tag.Comment) ?
				_tag.Comment + '\0' : "");
			// The 10 bytes are the five 16-bit length fields. For example, a title of "ab" becomes
			// "ab\0" = 6 bytes; with no artist or comment the size is 16 and the object size is 16
			// + 24 = 40.
			int size = 10 + titlelength.Length + artistlength.Length + commentlength.Length;
			stream.Write(BitConverter.GetBytes((ulong)size + 16 + 8), 0, 8);
			stream.Write(BitConverter.GetBytes((ushort)titlelength.Length), 0, 2);
			stream.Write(BitConverter.GetBytes((ushort)artistlength.Length), 0, 2);
			stream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
			stream.Write(BitConverter.GetBytes((ushort)commentlength.Length), 0, 2);
			stream.Write(BitConverter.GetBytes((ushort)0), 0, 2);
			stream.Write(titlelength, 0, titlelength.Length);
			stream.Write(artistlength, 0, artistlength.Length);
			stream.Write(commentlength, 0, commentlength.Length);
		}

		/// <summary>
		/// One metadata record that serializes into either the Extended Content Description layout
		/// or the Metadata Object layout. Names always carry a trailing null character.
		/// </summary>
		class ContentDescriptionItem
		{
			public string Name { get; private set; }
			public byte[] NameArray { get; private set; }
			public ushort ContentType { get; private set; }
			public byte[] Value { get; private set; }
			public ushort StreamNumber { get; private set; }

			/// <summary>
			/// Layout: 2-byte name length, name, 2-byte type, 2-byte value length, value. For
			/// example, a 16-byte name with an 8-byte value gives 2 + 16 + 2 + 2 + 8 = 30.
			/// </summary>
			public int Size_ExtendedContentDescriptionObject
			{
				get { return 2 + NameArray.Length + 2 + 2 + Value.Length; }
			}

			/// <summary>
			/// Layout: reserved (2), stream number (2), name length (2), type (2), 4-byte data
			/// length, then name and value; 12 fixed bytes in total.
			/// </summary>
			public int Size_MetadataObject
			{
				get { return 2 + 2 + 2 + 2 + 4 + NameArray.Length + Value.Length; }
			}

			public ContentDescriptionItem(string name, string value)
			{
				if (string.IsNullOrEmpty(name))
					throw new ArgumentNullException("name");

				// The name gets a null terminator unless it already ends with one, so names parsed
				// from headers are not terminated twice.
				if (name[name.Length - 1] != '\0')
					name += '\0';
				// A non-empty string value also gets a terminator; an empty string encodes to zero
				// bytes.
				if (!string.IsNullOrEmpty(value))
				{
					if (value[value.Length - 1] != '\0')
						value += '\0';
				}
				// Type 0 is used for string values.
				this.ContentType = 0;
				this.Name = name;
				this.NameArray = Encoding.Unicode.GetBytes(name);
				this.Value = Encoding.Unicode.GetBytes(value);
			}

			public ContentDescriptionItem(string name, uint value)
			{
				if (string.IsNullOrEmpty(name))
					throw new ArgumentNullException("name");

				if (name[name.Length - 1] != '\0')
					name += '\0';
				// Type 3 is used for 32-bit values; the value is stored as 4 little-endian bytes.
				this.ContentType = 3;
				this.Name = name;
				this.NameArray = Encoding.Unicode.GetBytes(name);
				Value = BitConverter.GetBytes(value);
			}

			/// <summary>
			/// Byte-array values default to type 1.
			/// </summary>
			public ContentDescriptionItem(string name, byte[] value)
				: this(name, 1, value)
			{
				
			}

			public ContentDescriptionItem(string name, ushort contentType, byte[] value)
				: this(name, contentType, value, 0)
			{

			}
			
			/// <summary>
			/// A null value becomes an empty array, so size calculations and serialization never
			/// dereference null.
			/// </summary>
			public ContentDescriptionItem(string name, ushort contentType, byte[] value, ushort streamNumber)
			{
				if (string.IsNullOrEmpty(name))
					throw new ArgumentNullException("name");

				if (name[name.Length - 1] != '\0')
					name += '\0';
				// The array is stored by reference, not copied.
				if (value == null)
					value = new byte[] { };
				this.ContentType = contentType;
				this.Name = name;
				this.NameArray = Encoding.Unicode.GetBytes(name);
				this.Value = value;
				StreamNumber = streamNumber;
			}

			/// <summary>
			/// The MemoryStream wraps a preallocated array of the exact size, so the writes fill it
			/// completely.
			/// </summary>
			public byte[] ToArray_ExtendedContentDescriptionObject()
			{
				byte[] array = new byte[Size_ExtendedContentDescriptionObject];
				var stream = new MemoryStream(array);
				stream.Write(BitConverter.GetBytes((ushort)NameArray.Length), 0, 2);
				stream.Write(NameArray, 0, NameArray.Length);
				stream.Write(BitConverter.GetBytes(ContentType), 0, 2);
				stream.Write(BitConverter.GetBytes((ushort)Value.Length), 0, 2);
				stream.Write(Value, 0, Value.Length);
				return array;
			}

			/// <summary>
			/// The reserved field is written as two zero bytes; the stream number is the only
			/// per-record field beyond name, type and value.
			/// </summary>
			public byte[] ToArray_MetadataObject()
			{
				byte[] array = new byte[Size_MetadataObject];
				var stream = new MemoryStream(array);
				stream.Write(new byte[2], 0, 2);
				stream.Write(BitConverter.GetBytes(StreamNumber), 0, 2);
				stream.Write(BitConverter.GetBytes((ushort)NameArray.Length), 0, 2);
				stream.Write(BitConverter.GetBytes(ContentType), 0, 2);
				stream.Write(BitConverter.GetBytes((uint)Value.Length), 0, 4);				
				stream.Write(NameArray, 0, NameArray.Length);
				stream.Write(Value, 0, Value.Length);
				return array;
			}
		}

		/// <summary>
		/// Writes an Extended Content Description size field and body; the caller has already
		/// written the GUID. Tag-derived items come first, and incoming records are appended only
		/// when no tag item already claims their name.
		/// </summary>
		private void WriteASFxExtendedContentDescriptionObject(MemoryStream stream, ContentDescriptionItem[] defItems)
		{
			ushort count = 0;

			if (_tag == null)
				_tag = new AudioTag();

			List<ContentDescriptionItem> items = new List<ContentDescriptionItem>();

			// Each tag value becomes an item only when it is non-empty, so an empty tag produces
			// no items from this section.
			if (!string.IsNullOrEmpty(_tag.Year))
			{
				//Year
				items.Add(new ContentDescriptionItem("WM/Year", _tag.Year));
			}
			if (!string.IsNullOrEmpty(_tag.Genre))
			{
				//WM/Genre
				items.Add(new ContentDescriptionItem("WM/Genre", _tag.Genre));
				//WM/GenreID
				items.Add(new ContentDescriptionItem("WM/GenreID", _tag.Genre));
			}
			if (!string.IsNullOrEmpty(_tag.Album))
			{
				//WM/AlbumTitle
				items.Add(new ContentDescriptionItem("WM/AlbumTitle", _tag.Album));
			}
			if (_tag.Track != null)
			{
				//WM/Track
				items.Add(new ContentDescriptionItem("WM/Track", (uint)_tag.Track.Value));
				//WM/TrackNumber
				items.Add(new ContentDescriptionItem("WM/TrackNumber", (uint)_tag.Track.Value));
			}
			// The name check uses StartsWith on names that both end with a null, which in practice
			// means equal names. Tag values therefore override header records with the same name.
			foreach(ContentDescriptionItem def in defItems)
			{
				if (items.Count(x => def.Name.StartsWith(x.Name)) == 0)
					items.Add(def);
			}
			// The 2 covers the record count field, and 24 is added for the GUID and size fields.
			int objsize = 2 + items.Sum(x => x.Size_ExtendedContentDescriptionObject);
			stream.Write(BitConverter.GetBytes((ulong)objsize + 16 + 8), 0, 8);
			// The count is truncated to 16 bits to fit the field.
			count = (ushort)items.Count;
			stream.Write(BitConverter.GetBytes(count), 0, 2);
			foreach (ContentDescriptionItem item in items)
			{
				byte[] array = item.ToArray_ExtendedContentDescriptionObject();
				stream.Write(array, 0, array.Length);
			}
		}

		/// <summary>
		/// Writes a Metadata Object size field and body; callers write the GUID. The tag picture,
		/// if any, is placed first, and incoming records follow unless a tag item already claims
		/// their name.
		/// </summary>
		private void WriteASFxMetaDataObject(MemoryStream stream, ContentDescriptionItem[] defItems)
		{
			ushort count = 0;

			if (_tag == null)
				_tag = new AudioTag();

			List<ContentDescriptionItem> items = new List<ContentDescriptionItem>();
			// Yields null when the tag has no usable image, in which case only incoming records
			// are written.
			ContentDescriptionItem item_pict = CreateWM_Picture(_tag);
			if (item_pict != null)
				items.Add(item_pict);
			// Same override rule as the Extended Content Description: the picture replaces an
			// incoming "WM/Picture" record.
			foreach (ContentDescriptionItem def in defItems)
			{
				if (items.Count(x => def.Name.StartsWith(x.Name)) == 0)
					items.Add(def);
			}
			// Each record uses the Metadata Object layout (12 fixed bytes plus name and value),
			// plus 2 bytes for the count.
			int objsize = 2 + items.Sum(x => x.Size_MetadataObject);
			stream.Write(BitConverter.GetBytes((ulong)objsize + 16 + 8), 0, 8);
			count = (ushort)items.Count;
			stream.Write(BitConverter.GetBytes(count), 0, 2);
			foreach (ContentDescriptionItem item in items)
			{
				byte[] array = item.ToArray_MetadataObject();
				stream.Write(array, 0, array.Length);
			}
		}

		/// <summary>
		/// Copies a Header Extension Object whose GUID the caller has already written. The Extended
		/// Stream Properties start time, end time and flags are rewritten, and any Metadata Object
		/// is rebuilt with the tag picture (or appended if absent). The object size and inner data
		/// size are recomputed from the bytes written, because the rebuilt metadata can change
		/// length.
		/// </summary>
		private void WriteASFxHederExtensionObject(MemoryStream stream, MemoryStream hederStream)
		{
			var buffer = new byte[1024];
			//ヘッダサイズ
			long opos = stream.Position;
			// opos is the offset just after the GUID; the final size adds 16 back for it.
			if (hederStream.Read(buffer, 0, 8) < 8)
				throw new AMFWriterException("HeaderExtensionObject.ObjectSize が読み込めませんでした。");
			ulong objectSize = BitConverter.ToUInt64(buffer, 0);
			stream.Write(BitConverter.GetBytes(objectSize), 0, 8);

			if (hederStream.Read(buffer, 0, 16) < 16)
				throw new AMFWriterException("HeaderExtensionObject.Reserved が読み込めませんでした。");
			Guid reserved = new Guid(buffer.Take(16).ToArray());
			stream.Write(buffer, 0, 16);

			if (hederStream.Read(buffer, 0, 2) < 2)
				throw new AMFWriterException("HeaderExtensionObject.Reserved2 が読み込めませんでした。");
			ushort reserved2 = BitConverter.ToUInt16(buffer, 0);
			stream.Write(buffer, 0, 2);

			// Offset of the inner data-size field, remembered so it can be patched after the
			// nested objects are rewritten.
			long hederPos1 = stream.Position;
			if (hederStream.Read(buffer, 0, 4) < 4)
				throw new AMFWriterException("HeaderExtensionObject.HeaderExtensionDataSize が読み込めませんでした。");
			uint HeaderExtensionDataSize = BitConverter.ToUInt32(buffer, 0);
			stream.Write(buffer, 0, 4);

			bool exist_MetadataObject = false;
			{
				// Nested objects are read until the declared extension data size has been consumed
				// from the input.
				long hederPos2 = hederStream.Position;
				while (hederStream.Position < hederPos2 + (long)(ulong)HeaderExtensionDataSize)
				{
					//マジック
					if (hederStream.Read(buffer, 0, 16) < 16)
						throw new AMFWriterException("HederExtensionObject.GUIDが読み込めませんでした。");
					Guid guid = new Guid(buffer.Take(16).ToArray());
					stream.Write(buffer, 0, 16);
					//Extended Stream Properties Object
					if (guid == new Guid("14E6A5CB-C672-4332-8399-A96952065B5A"))
					{
						if (hederStream.Read(buffer, 0, 8) < 8)
							throw new AMFWriterException("HederExtensionObject.ObjectSizeが読み込めませんでした。");
						// The size is copied unchanged; the fields rewritten below keep their
						// widths, so the object length is unaffected.
						ulong ObjectSize = BitConverter.ToUInt64(buffer, 0);
						stream.Write(buffer, 0, 8);

						if (hederStream.Read(buffer, 0, 8) < 8)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.StartTimeが読み込めませんでした。");
						// The input start time is discarded; preroll converted to 100-nanosecond
						// units is written instead.
						ulong StartTime = BitConverter.ToUInt64(buffer, 0);
						//Preroll * 10000
						stream.Write(BitConverter.GetBytes(_preroll * 10000), 0, 8);

						if (hederStream.Read(buffer, 0, 8) < 8)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.EndTimeが読み込めませんでした。");
						ulong EndTime = BitConverter.ToUInt64(buffer, 0);
						// The end time is zeroed and its offset recorded, so UpdateHeder can fill
						// in the accumulated play duration.
						_ASFExtendedStreamPropertiesObject_EndTime_Position = stream.Position;

						stream.Write(BitConverter.GetBytes((ulong)0), 0, 8);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.DataBitrateが読み込めませんでした。");
						uint DataBitrate = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.BufferSizeが読み込めませんでした。");
						uint BufferSize = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.InitialBufferFullnessが読み込めませんでした。");
						uint InitialBufferFullness = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.AlternateDataBitrateが読み込めませんでした。");
						uint AlternateDataBitrate = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.AlternateBufferSizeが読み込めませんでした。");
						uint AlternateBufferSize = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.AlternateInitialBufferFullnessが読み込めませんでした。");
						uint AlternateInitialBufferFullness = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.MaximumObjectSizeが読み込めませんでした。");
						uint MaximumObjectSize = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);

						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.Flagsが読み込めませんでした。");
						uint Flags = BitConverter.ToUInt32(buffer, 0);
						// Input flags are replaced with a fixed value of 2.
						stream.Write(BitConverter.GetBytes((uint)0x02), 0, 4);
						
						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.StreamNumberが読み込めませんでした。");
						ushort StreamNumber = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);
						
						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.StreamLanguageIDIndexが読み込めませんでした。");
						ushort StreamLanguageIDIndex = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);


						if (hederStream.Read(buffer, 0, 8) < 8)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.AverageTimePerFrameが読み込めませんでした。");
						ulong AverageTimePerFrame = BitConverter.ToUInt64(buffer, 0);
						stream.Write(buffer, 0, 8);

						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.StreamNameCountが読み込めませんでした。");
						ushort StreamNameCount = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);

						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.PayloadExtensionSystemCountが読み込めませんでした。");
						ushort PayloadExtensionSystemCount = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);

						// Stream name and payload extension system entries are variable length.
						// They are copied field by field so the input stays aligned for the fields
						// that follow.
						for (int i = 0; i < StreamNameCount; i++)
						{
							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.LanguageIDIndexが読み込めませんでした。");
							ushort LanguageIDIndex = BitConverter.ToUInt16(buffer, 0);
							stream.Write(buffer, 0, 2);

							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.StreamNameLengthが読み込めませんでした。");
							ushort StreamNameLength = BitConverter.ToUInt16(buffer, 0);
							stream.Write(buffer, 0, 2);
							// PrepareBuffer checks the declared length against the remaining input
							// and enlarges the buffer if needed; the returned array must replace
							// buffer.
							buffer = PrepareBuffer(buffer, hederStream, StreamNameLength, "ASF_Extended_Stream_Properties_Object.StreamNameが読み込めませんでした。");

							if (hederStream.Read(buffer, 0, StreamNameLength) < StreamNameLength)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.StreamNameが読み込めませんでした。");
							stream.Write(buffer, 0, StreamNameLength);
						}
						for (int i = 0; i < PayloadExtensionSystemCount; i++)
						{
							if (hederStream.Read(buffer, 0, 16) < 16)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.ExtensionSystemIDが読み込めませんでした。");
							Guid ExtensionSystemID = new Guid(buffer.Take(16).ToArray());
							stream.Write(buffer, 0, 16);

							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.ExtensionDataSizeが読み込めませんでした。");
							ushort ExtensionDataSize = BitConverter.ToUInt16(buffer, 0);
							stream.Write(buffer, 0, 2);

							if (hederStream.Read(buffer, 0, 4) < 4)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.ExtensionSystemInfoLengthが読み込めませんでした。");
							uint ExtensionSystemInfoLength = BitConverter.ToUInt32(buffer, 0);
							stream.Write(buffer, 0, 4);
							// The 32-bit info length goes through the same bounds check, which
							// also keeps the later int cast within the input's length.
							buffer = PrepareBuffer(buffer, hederStream, ExtensionSystemInfoLength, "ASF_Extended_Stream_Properties_Object.ExtensionSystemInfoが読み込めませんでした。");

							if (hederStream.Read(buffer, 0, (int)ExtensionSystemInfoLength) < ExtensionSystemInfoLength)
								throw new AMFWriterException("ASF_Extended_Stream_Properties_Object.ExtensionSystemInfoが読み込めませんでした。");
							stream.Write(buffer, 0, (int)ExtensionSystemInfoLength);
						}
					}
					//Metadata Object
					else if (guid == new Guid("C5F8CBEA-5BAF-4877-8467-AA8C44FA4CCA"))
					{
						// The Metadata Object is parsed into records rather than copied; its size
						// is read but not written, because the object is regenerated.
						List<ContentDescriptionItem> defItems = new List<ContentDescriptionItem>();
						if (hederStream.Read(buffer, 0, 8) < 8)
							throw new AMFWriterException("Metadata Object.ObjectSizeが読み込めませんでした。");
						ulong ObjectSize = BitConverter.ToUInt64(buffer, 0);

						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("Metadata Object.DescriptionRecordsCountが読み込めませんでした。");
						ushort DescriptionRecordsCount = BitConverter.ToUInt16(buffer, 0);

						for (int i = 0; i < DescriptionRecordsCount; i++)
						{
							// The reserved field is read and dropped; ToArray_MetadataObject
							// writes zeros in its place.
							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("Metadata Object.Reservedが読み込めませんでした。");
							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("Metadata Object.StreamNumberが読み込めませんでした。");
							ushort StreamNumber = BitConverter.ToUInt16(buffer, 0);
							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("Metadata Object.NameLengthが読み込めませんでした。");
							ushort NameLength = BitConverter.ToUInt16(buffer, 0);
							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("Metadata Object.DataTypeが読み込めませんでした。");
							ushort DataType = BitConverter.ToUInt16(buffer, 0);
							if (hederStream.Read(buffer, 0, 4) < 4)
								throw new AMFWriterException("Metadata Object.DataLengthが読み込めませんでした。");
							uint DataLength = BitConverter.ToUInt32(buffer, 0);

							buffer = PrepareBuffer(buffer, hederStream, NameLength, "Metadata Object.Nameが読み込めませんでした。");
							if (hederStream.Read(buffer, 0, NameLength) < NameLength)
								throw new AMFWriterException("Metadata Object.Nameが読み込めませんでした。");
							string Name = Encoding.Unicode.GetString(buffer, 0, NameLength);
							// The data length is checked against the remaining input before
							// allocation, so an oversized length fails instead of allocating a
							// huge array.
							if (DataLength > hederStream.Length - hederStream.Position)
								throw new AMFWriterException("Metadata Object.Dataが読み込めませんでした。");
							byte[] Data = new byte[DataLength];
							if (hederStream.Read(Data, 0, (int)DataLength) < DataLength)
								throw new AMFWriterException("Metadata Object.Dataが読み込めませんでした。");
							// The stream number is kept so records bound to a particular stream
							// keep that binding when rewritten.
							defItems.Add(new ContentDescriptionItem(Name, DataType, Data, StreamNumber));
						}
						exist_MetadataObject = true;
						// Records are re-emitted with the tag picture merged in; the GUID was
						// written just above.
						WriteASFxMetaDataObject(stream, defItems.ToArray());
					}
					//それ以外
					else
					{
						if (hederStream.Read(buffer, 0, 8) < 8)
							throw new AMFWriterException("HederExtensionObject.ObjectSizeが読み込めませんでした。");
						// Other nested objects are copied verbatim: the size is written back and
						// the body is streamed in chunks, as in the top-level loop.
						objectSize = BitConverter.ToUInt64(buffer, 0);
						stream.Write(buffer, 0, 8);

						// The GUID and size have already been consumed, so 24 is subtracted to get
						// the body length.
						objectSize -= (16 + 8);
						while (objectSize > 0)
						{
							int readSize = hederStream.Read(buffer, 0, (int)((ulong)buffer.Length < objectSize ? (ulong)buffer.Length : objectSize));
							if (readSize == 0)
								throw new AMFWriterException("ASFヘッダが完全ではありません。");
							objectSize -= (ulong)readSize;
							stream.Write(buffer, 0, readSize);
						}
					}
				}
			}
			// A Metadata Object is always present in the output; if the input lacked one, it is
			// appended so the tag picture can still be stored.
			if (!exist_MetadataObject)
			{
				stream.Write(new Guid("C5F8CBEA-5BAF-4877-8467-AA8C44FA4CCA").ToByteArray(), 0, 16);
				WriteASFxMetaDataObject(stream, new ContentDescriptionItem[] { });
			}

			{
				// Both size fields are patched in place after the nested objects, then the
				// position returns to the end.
				long position = stream.Position;
				stream.Position = opos;
				// Object size = 16 (GUID) + 8 (size) + 16 + 2 + 4 + nested data. This equals 16
				// plus the span from opos to the current position.
				stream.Write(BitConverter.GetBytes((ulong)(16 + (position - opos))), 0, 8);
				stream.Position = hederPos1;
				// The data size excludes the 4-byte field itself, so it is the distance from just
				// after that field to the current position.
				stream.Write(BitConverter.GetBytes((uint)(position - hederPos1 - 4)), 0, 4);
				stream.Position = position;
			}

		}

		/// <summary>
		/// Copies the Data Object preamble (GUID, size, file ID, total packets and reserved bytes)
		/// and records the offsets of the size and packet-count fields. When infinity is set, both
		/// fields are written as maximum values because they cannot be patched later.
		/// </summary>
		private void WriteASFxDataObject(MemoryStream stream, MemoryStream dataStream, bool infinity)
		{
			byte[] buffer = new byte[1024];

			//マジック
			if (dataStream.Read(buffer, 0, 16) < 16)
				throw new AMFWriterException("ASFDataObject.GUIDが読み込めませんでした。");
			// The Data Object must directly follow the Header Object in the input, otherwise the
			// GUID check fails.
			Guid guid = new Guid(buffer.Take(16).ToArray());
			if (guid != new Guid("75B22636-668E-11CF-A6D9-00AA0062CE6C"))
				throw new AMFWriterException("ASFDataObject.GUIDが一致しませんでした。");
			stream.Write(buffer, 0, 16);

			//ヘッダサイズ
			if (dataStream.Read(buffer, 0, 8) < 8)
				throw new AMFWriterException("ASFDataObject.Sizeが読み込めませんでした。");
			ulong objectSize = BitConverter.ToUInt64(buffer, 0);
			// The running object size starts from the incoming value and grows as packets are
			// written.
			this._ASFDataObject_ObjectSize = objectSize;
			this._ASFDataObject_ObjectSize_Position = stream.Position;
			// Maximum values mark the size and packet count as unknown for output that cannot be
			// rewritten.
			if (infinity)
			{
				stream.Write(BitConverter.GetBytes(ulong.MaxValue), 0, 8);
			}
			else
			{
				stream.Write(BitConverter.GetBytes(this._ASFDataObject_ObjectSize), 0, 8);
			}

			//FileID
			if (dataStream.Read(buffer, 0, 16) < 16)
				throw new AMFWriterException("ASFDataObject.FileIDが読み込めませんでした。");
			Guid fileID = new Guid(buffer.Take(16).ToArray());
			stream.Write(buffer, 0, 16);
			
			if (dataStream.Read(buffer, 0, 8) < 8)
				throw new AMFWriterException("ASFDataObject.TotalDataPacketsが読み込めませんでした。");
			ulong totalDataPackets = BitConverter.ToUInt64(buffer, 0);
			// The incoming packet count is discarded; the written value is the instance counter,
			// which is still zero at this point.
			this._ASFDataObject_TotalDataPackets_Position = stream.Position;
			if (infinity)
			{
				stream.Write(BitConverter.GetBytes(ulong.MaxValue), 0, 8);
			}
			else
			{

				stream.Write(BitConverter.GetBytes(this._ASFDataObject_TotalDataPackets), 0, 8);
			}

			if (dataStream.Read(buffer, 0, 2) < 2)
				throw new AMFWriterException("ASFDataObject.Reserveが読み込めませんでした。");
			stream.Write(buffer, 0, 2);
		}

		/// <summary>
		/// Re-emits one ASF data packet. Framing fields are copied to stream, the send time is
		/// replaced by _playMilliSeconds, and presentation times in replicated data are shifted by
		/// the same offset. Payload bytes go to payloadStream, so wave mode can keep only audio.
		/// Finally the byte count and packet duration are passed to UpdateHeder.
		/// </summary>
		private void WriteDataPacket(Stream stream, Stream payloadStream, byte[] heder, int offset, int size)
		{
			byte[] buffer = new byte[1024];
			// The packet is read from the message body after its two leading bytes.
			MemoryStream hederStream = new MemoryStream(heder, offset, size);

			// Both offsets start at zero; payloadStartPostion moves past error-correction data if
			// present, so later length math excludes those bytes.
			long packetStartPosition = hederStream.Position;
			long payloadStartPostion = hederStream.Position;
			if (hederStream.Read(buffer, 0, 1) < 1)
				throw new AMFWriterException("不完全なASFパケットです。");
			stream.Write(buffer, 0, 1);
			// Bit 7 of the first byte signals error-correction data; without it, the first byte is
			// the length-type flags byte itself.
			int ECpresent = (buffer[0] >> 7) & 0x01;

			int ECLengthTypeFlags;
			bool OpaqueDataPresent;
			int ECCodeLength;
			if (ECpresent != 0)
			{
				// The low nibble gives the error-correction data length, and bits 5–6 give its
				// length type; data is copied only when that type is 0.
				ECCodeLength = (buffer[0]) & 0x0F;
				OpaqueDataPresent = ((buffer[0]>>4) & 0x01) != 0;
				ECLengthTypeFlags = (buffer[0] >> 5) & 0x03;
				if (ECLengthTypeFlags == 0)
				{
					if (hederStream.Read(buffer, 0, ECCodeLength) < ECCodeLength)
						throw new AMFWriterException("不完全なASFパケットです。");
					stream.Write(buffer, 0, ECCodeLength);
				}
				// Opaque data is not supported and aborts the packet.
				if (OpaqueDataPresent)
					throw new AMFWriterException("Opaqueには未対応です。");
				payloadStartPostion = hederStream.Position;
				if (hederStream.Read(buffer, 0, 1) < 1)
					throw new AMFWriterException("不完全なASFパケットです。");
				stream.Write(buffer, 0, 1);
			}
			// These fields are decoded from the length-type flags byte: bit 0 marks multiple
			// payloads, and the 2-bit fields select sizes of 0, 1, 2 or 4 bytes.
			int Multiple_Payloads_Present = buffer[0] & 0x1;
			int Sequence_Type = (buffer[0] >> 1) & 0x3;
			int Padding_Length_Type = (buffer[0] >> 3) & 0x3;
			int Packet_Length_Type = (buffer[0] >> 5) & 0x3;
			// After error-correction data, this byte must not have bit 7 set; if it does, the
			// packet is rejected.
			ECpresent = ((buffer[0]) >> 7) & 0x1;

			if (ECpresent > 0)
				throw new AMFWriterException("不完全なASFパケットです。");

			if (hederStream.Read(buffer, 0, 1) < 1)
				throw new AMFWriterException("不完全なASFパケットです。");
			stream.Write(buffer, 0, 1);

			// The property flags byte gives the widths of the per-payload replicated data length,
			// offset and media object number fields.
			int Replicated_Data_Length_Type = (buffer[0]) & 0x3;
			int Offset_Into_Media_Object_Length_Type = (buffer[0] >> 2) & 0x3;
			int Media_Object_Number_Length_Type = (buffer[0] >> 4) & 0x3;
			// Zero means the packet length field is absent; the single-payload path then falls
			// back to the minimum packet size from the header.
			uint packetLength = 0;

			// Each variable-width field uses the same encoding: type 0 means absent, and types 1,
			// 2 and 3 read 1, 2 or 4 little-endian bytes, which are copied through.
			switch (Packet_Length_Type)
			{
				case 0:
					break;
				case 1:
					if (hederStream.Read(buffer, 0, 1) < 1)
						throw new AMFWriterException("不完全なASFパケットです。");
					packetLength = (uint)buffer[0];
					stream.Write(buffer, 0, 1);
					break;
				case 2:
					if (hederStream.Read(buffer, 0, 2) < 2)
						throw new AMFWriterException("不完全なASFパケットです。");
					packetLength = BitConverter.ToUInt16(buffer, 0);
					stream.Write(buffer, 0, 2);
					break;
				case 3:
					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("不完全なASFパケットです。");
					packetLength = BitConverter.ToUInt32(buffer, 0);
					stream.Write(buffer, 0, 4);
					break;
			}
			switch (Sequence_Type)
			{
				case 0:
					break;
				case 1:
					if (hederStream.Read(buffer, 0, 1) < 1)
						throw new AMFWriterException("不完全なASFパケットです。");
					byte sequence = buffer[0];
					stream.Write(buffer, 0, 1);
					break;
				case 2:
					if (hederStream.Read(buffer, 0, 2) < 2)
						throw new AMFWriterException("不完全なASFパケットです。");
					UInt16 sequence2 = BitConverter.ToUInt16(buffer, 0);
					stream.Write(buffer, 0, 2);
					break;
				case 3:
					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("不完全なASFパケットです。");
					UInt32 sequence3 = BitConverter.ToUInt32(buffer, 0);
					stream.Write(buffer, 0, 4);
					break;
			}
			// The padding length is needed twice: to compute a single payload's length and to copy
			// the trailing padding bytes.
			uint paddingLength = 0;
			switch (Padding_Length_Type)
			{
				case 0:
					break;
				case 1:
					if (hederStream.Read(buffer, 0, 1) < 1)
						throw new AMFWriterException("不完全なASFパケットです。");
					paddingLength = (uint)buffer[0];
					stream.Write(buffer, 0, 1);
					break;
				case 2:
					if (hederStream.Read(buffer, 0, 2) < 2)
						throw new AMFWriterException("不完全なASFパケットです。");
					paddingLength = BitConverter.ToUInt16(buffer, 0);
					stream.Write(buffer, 0, 2);
					break;
				case 3:
					if (hederStream.Read(buffer, 0, 4) < 4)
						throw new AMFWriterException("不完全なASFパケットです。");
					paddingLength = BitConverter.ToUInt32(buffer, 0);
					stream.Write(buffer, 0, 4);
					break;
			}

			if (hederStream.Read(buffer, 0, 4) < 4)
				throw new AMFWriterException("不完全なASFパケットです。");

			// The original send time is kept as the reference point for rebasing presentation
			// times below.
			uint tempSendTime = BitConverter.ToUInt32(buffer, 0);
			// The output send time is the accumulated play time, so output packets start at zero
			// and rise by each packet's duration.
			stream.Write(BitConverter.GetBytes(_playMilliSeconds), 0, 4);
			if (hederStream.Read(buffer, 0, 2) < 2)
				throw new AMFWriterException("不完全なASFパケットです。");
			// The 16-bit duration field is copied unchanged and later added to the running clock
			// through UpdateHeder.
			uint duration = BitConverter.ToUInt16(buffer, 0);
			stream.Write(buffer, 0, 2);

			int numberOfPayloads = 1;
			int Payload_Length_Type = 0;
			if (Multiple_Payloads_Present > 0)
			{
				if (hederStream.Read(buffer, 0, 1) < 1)
					throw new AMFWriterException("不完全なASFパケットです。");
				// The low six bits give the payload count, and the top two bits give the width of
				// each payload's length field.
				numberOfPayloads = (buffer[0]) & 0x3F;
				Payload_Length_Type = (buffer[0] >> 6) & 0x3;
				stream.Write(buffer, 0, 1);
			}
			else
			{
				numberOfPayloads = 1;
			}
			// Each payload is copied as stream number, media object number, offset, replicated
			// data and payload bytes, in that order.
			for (int i = 0; i < numberOfPayloads; i++)
			{
				//Stream Number
				if (hederStream.Read(buffer, 0, 1) < 1)
					throw new AMFWriterException("不完全なASFパケットです。");
				stream.Write(buffer, 0, 1);

				// Type 0 means the field is absent, so it has no case.
				switch (Media_Object_Number_Length_Type)
				{
					case 1:
						if (hederStream.Read(buffer, 0, 1) < 1)
							throw new AMFWriterException("不完全なASFパケットです。");
						byte mediaObjectNumber = buffer[0];
						stream.Write(buffer, 0, 1);
						break;
					case 2:
						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("不完全なASFパケットです。");
						UInt16 mediaObjectNumber2 = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);
						break;
					case 3:
						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("不完全なASFパケットです。");
						UInt32 mediaObjectNumber3 = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);
						break;
				}
				switch (Offset_Into_Media_Object_Length_Type)
				{
					case 1:
						if (hederStream.Read(buffer, 0, 1) < 1)
							throw new AMFWriterException("不完全なASFパケットです。");
						byte offsetIntoMediaObject = buffer[0];
						stream.Write(buffer, 0, 1);
						break;
					case 2:
						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("不完全なASFパケットです。");
						UInt16 offsetIntoMediaObject2 = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);
						break;
					case 3:
						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("不完全なASFパケットです。");
						UInt32 offsetIntoMediaObject3 = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);
						break;
				}
				uint replicatedDataLength = 0;
				switch (Replicated_Data_Length_Type)
				{
					case 1:
						if (hederStream.Read(buffer, 0, 1) < 1)
							throw new AMFWriterException("不完全なASFパケットです。");
						replicatedDataLength = (uint)buffer[0];
						stream.Write(buffer, 0, 1);
						break;
					case 2:
						if (hederStream.Read(buffer, 0, 2) < 2)
							throw new AMFWriterException("不完全なASFパケットです。");
						replicatedDataLength = BitConverter.ToUInt16(buffer, 0);
						stream.Write(buffer, 0, 2);
						break;
					case 3:
						if (hederStream.Read(buffer, 0, 4) < 4)
							throw new AMFWriterException("不完全なASFパケットです。");
						replicatedDataLength = BitConverter.ToUInt32(buffer, 0);
						stream.Write(buffer, 0, 4);
						break;
				}
				// A replicated data length of 1 denotes compressed payloads, which are rejected
				// here.
				if (replicatedDataLength == 1u)
					throw new AMFWriterException("圧縮には未対応です。");
				// The replicated data length is checked against the remaining input, and the
				// buffer is enlarged if needed.
				buffer = PrepareBuffer(buffer, hederStream, replicatedDataLength, "不完全なASFパケットです。");

				if (hederStream.Read(buffer, 0, (int)replicatedDataLength) < replicatedDataLength)
					throw new AMFWriterException("不完全なASFパケットです。");
				// When replicated data holds at least 8 bytes, the first 4 (media object size) are
				// copied and the next 4, the presentation time, are rebased.
				if (replicatedDataLength >= 8u)
				{
					stream.Write(buffer, 0, 4);

					uint PresentationTime = BitConverter.ToUInt32(buffer, 4);
					// The time keeps its offset from the packet's original send time. For example,
					// with send time 120000, presentation time 120300 and a play clock of 5000,
					// the result is 5300; 32-bit arithmetic wraps if the presentation time is
					// earlier than the send time.
					PresentationTime = _playMilliSeconds + (PresentationTime - tempSendTime);

					stream.Write(BitConverter.GetBytes(PresentationTime), 0, 4);
					stream.Write(buffer, 8, (int)replicatedDataLength - 8);
				}
				else
				{
					stream.Write(buffer, 0, (int)replicatedDataLength);
				}

				// Multiple payloads carry explicit lengths; a single payload fills the rest of the
				// packet minus padding.
				uint payloadLength = 0;
				if (Multiple_Payloads_Present > 0)
				{
					switch (Payload_Length_Type)
					{
						case 1:
							if (hederStream.Read(buffer, 0, 1) < 1)
								throw new AMFWriterException("不完全なASFパケットです。");
							payloadLength = (uint)buffer[0];
							stream.Write(buffer, 0, 1);
							break;
						case 2:
							if (hederStream.Read(buffer, 0, 2) < 2)
								throw new AMFWriterException("不完全なASFパケットです。");
							payloadLength = BitConverter.ToUInt16(buffer, 0);
							stream.Write(buffer, 0, 2);
							break;
						case 3:
							if (hederStream.Read(buffer, 0, 4) < 4)
								throw new AMFWriterException("不完全なASFパケットです。");
							payloadLength = BitConverter.ToUInt32(buffer, 0);
							stream.Write(buffer, 0, 4);
							break;
					}
				}
				else
				{
					// Payload header bytes are counted from payloadStartPostion, so
					// error-correction bytes are excluded.
					long payloadHederSize = hederStream.Position - payloadStartPostion;
					uint packetSize = packetLength;
					// Without an explicit packet length, the minimum packet size from File
					// Properties is used, minus the error-correction bytes. For example, 2888 - 3
					// = 2885.
					if (packetSize == 0)
						packetSize = _minimumDataPacketSize - (uint)(payloadStartPostion - packetStartPosition);
					// Continuing the example: with 14 header bytes and 10 padding bytes, the
					// payload is 2885 - 14 - 10 = 2861 bytes.
					payloadLength = (uint)(packetSize - payloadHederSize - paddingLength);
				}
				// Payload bytes are copied in chunks of at most the buffer length, directly to
				// payloadStream.
				while (payloadLength > 0)
				{
					int readSize = (payloadLength < buffer.Length) ? (int)payloadLength : buffer.Length;
					int length = hederStream.Read(buffer, 0, readSize);
					// For a single payload, running out of input ends the copy quietly, since the
					// computed length can exceed what the message carries. For multiple payloads,
					// it is an error.
					if (length <= 0)
					{
						if (Multiple_Payloads_Present == 0)
						{
							break;
						}
						throw new AMFWriterException("不完全なASFパケットです。");
					}
					payloadStream.Write(buffer, 0, length);
					payloadLength -= (uint)length;
				}
			}

			//Padding Data
			buffer = PrepareBuffer(buffer, hederStream, paddingLength, "不完全なASFパケットです。");
			// Padding bytes declared in the header are copied from the input; PrepareBuffer first
			// checks they are present.
			if (hederStream.Read(buffer, 0, (int)paddingLength) < paddingLength)
				throw new AMFWriterException("不完全なASFパケットです。");
			stream.Write(buffer, 0, (int)paddingLength);
			// With an explicit packet length, any shortfall between the bytes consumed and that
			// length is filled with zeros. The count is added to size so the Data Object total
			// includes them.
			if (packetLength > 0)
			{
				int paddingSize = (int)(packetLength - (hederStream.Position - payloadStartPostion));
				// size starts as the body length minus the two leading bytes and becomes the byte
				// count reported to UpdateHeder.
				size += paddingSize;
				for (; paddingSize > 0; paddingSize--)
				{
					stream.WriteByte(0);
				}
			}
			// This is the only place the play clock advances for data; header writes pass a zero
			// duration.
			UpdateHeder(size, duration);
		}

		/// <summary>
		/// Throws the given message when length exceeds the bytes left in source. Otherwise it
		/// returns a larger array if needed, or the same one, so callers must reassign their
		/// buffer. For example, a 1500-byte request with a 1024-byte buffer yields a new 1500-byte
		/// array.
		/// </summary>
		private static byte[] PrepareBuffer(byte[] buffer, MemoryStream source, long length, string message)
		{
			if (length > source.Length - source.Position)
				throw new AMFWriterException(message);
			if (length > buffer.Length)
				return new byte[length];
			return buffer;
		}

        /// <summary>
        /// Builds a "WM/Picture" value: picture-type byte, 4-byte image length, UTF-16 MIME type,
        /// UTF-16 description, then the encoded image. Returns null when GDI+ raises an
        /// ExternalException; a missing codec raises AMFWriterException to the caller.
        /// </summary>
        static WMAAMF_To_WMAWriter.ContentDescriptionItem CreateWM_Picture(System.Drawing.Image im)
        {
            try
            {
                // Only the low byte of the short is written, giving a single type byte of 3; the
                // length placeholder at offset 1 is patched after the image is saved.
                using (MemoryStream stream = new MemoryStream())
                {
                    //タイプはFront Cover
                    stream.Write(BitConverter.GetBytes((short)3), 0, 1);
                    //画像の長さ。後で更新する
                    stream.Write(BitConverter.GetBytes((uint)0), 0, 4);

                    // JPEG and PNG images keep their format; any other format is re-encoded as
                    // JPEG.
                    var jpeg = im.RawFormat;
                    if ((im.RawFormat.Guid != System.Drawing.Imaging.ImageFormat.Jpeg.Guid) && (im.RawFormat.Guid != System.Drawing.Imaging.ImageFormat.Png.Guid))
                        jpeg = System.Drawing.Imaging.ImageFormat.Jpeg;

                    string mime = null;
                    // The MIME subtype is the lowercased description of the matching decoder; if
                    // several decoders match, the last one wins.
                    foreach (System.Drawing.Imaging.ImageCodecInfo ici in System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders())
                    {
                        if (ici.FormatID == jpeg.Guid)
                            mime = ici.FormatDescription.ToLower();
                    }
                    if (string.IsNullOrEmpty(mime))
                        throw new AMFWriterException("該当するコーデック名が取得できませんでした。");
                    {
                        //入れる文字列、文字コードはUnicode
                        byte[] array_mime = System.Text.Encoding.Unicode.GetBytes("image/" + mime + '\0');
                        // The MIME string includes its own null terminator in UTF-16, so it takes
                        // 2 bytes per character plus 2.
                        stream.Write(array_mime, 0, array_mime.Length);

                        //文字列終端なので、画像の前に\0を入れる
                        byte[] array_end = System.Text.Encoding.Unicode.GetBytes("\0");
                        // These 2 bytes form the empty, null-terminated description string that
                        // sits between the MIME type and the image.
                        stream.Write(array_end, 0, array_end.Length);

                        //画像ファイルを書き込む
                        using (var ima = new System.Drawing.Bitmap(im))
                        {
                            // Copying into a new Bitmap lets Save encode from a fresh bitmap
                            // rather than the caller's image.
                            ima.Save(stream, jpeg);
                        }

                        //画像の長さを更新
                        stream.Position = 1;
                        // Image length = total length minus the 5 fixed bytes and both strings,
                        // written back at offset 1 over the placeholder.
                        stream.Write(BitConverter.GetBytes((uint)(stream.Length - (5 + array_mime.Length + array_end.Length))), 0, 4);
                    }
                    // The byte-array constructor gives the value type 1.
                    return new ContentDescriptionItem("WM/Picture", stream.ToArray());
                }
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
            }
            return null;
        }

        /// <summary>
        /// A picture comes from tag.Image when set; otherwise it comes from the first listed file
        /// that opens and decodes.
        /// </summary>
        static WMAAMF_To_WMAWriter.ContentDescriptionItem CreateWM_Picture(AudioTag tag)
        {
            if (tag == null)
                return null;
            if (tag.Image != null)
                return CreateWM_Picture(tag.Image);
            // Files that fail to open or decode are skipped. Once one decodes, its result is
            // returned even if it is null, so later files are not tried.
            if (tag.ImageFiles.Length > 0)
            {
                foreach (string f in tag.ImageFiles)
                {
                    if (!string.IsNullOrEmpty(f))
                    {
                        try
                        {
                            using (System.IO.FileStream fs = new System.IO.FileStream(f, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            using (System.Drawing.Image im = System.Drawing.Image.FromStream(fs))
                            {
                                // Both the file and the decoded image are disposed when this
                                // returns, after the picture bytes have been copied into the item.
                                return CreateWM_Picture(im);
                            }
                        }
                        catch (System.Runtime.InteropServices.ExternalException)
                        {
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// A write-only sink that discards all bytes. In wave mode it receives packet framing so
		/// that only payload data reaches the real output.
		/// </summary>
		public class DummyStream : Stream
		{
			public DummyStream()
			{

			}
			public override bool CanRead
			{
				get { return false; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return true; }
			}

			public override void Flush()
			{
				
			}

			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get
				{
					throw new NotSupportedException();
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Discarding writes is the whole purpose; every other member that would need stored
			/// data throws NotSupportedException.
			/// </summary>
			public override void Write(byte[] buffer, int offset, int count)
			{
				//なにもしない
			}
		}

		#endregion
	}
}
