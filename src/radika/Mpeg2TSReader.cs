/*
 * Reads an MPEG-2 transport stream from a Stream one 188-byte packet at a time and attaches a
 * decoded payload to each packet. Read first hunts for the 0x47 sync byte, then hands the packet
 * bytes to TSPacket, which splits out the header fields, the adaptation field and the payload.
 * Read keeps two tables between calls: a packet on PID 0 is parsed as a PAT, and the PIDs it lists
 * seed the PMT table. PMT packets then map each elementary PID to its program and stream type, and
 * packets on those PIDs are wrapped as PES objects. Packets on PIDs that no earlier packet
 * announced come back with PayloadObject null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace radika
{
    public class Mpeg2TSReader : IDisposable
    {
        /// <summary>
        /// Source of the packet bytes; Dispose disposes it only when _ownerStream is set.
        /// </summary>
        Stream _stream;
        bool _ownerStream;

        public enum MPEG2StreamType
        {
            // int definitions
            Reserved1 = 0,
            ISO_IEC_11172_2_VIDEO = 1, // Video
            ISO_IEC_13818_2_VIDEO = 2, // Video
            ISO_IEC_11172_3_AUDIO = 3, // Audio
            ISO_IEC_13818_3_AUDIO = 4, // Audio
            ISO_IEC_13818_1_PRIVATE_SECTION = 5,
            ISO_IEC_13818_1_PES = 6, // Packetized Elementary Stream.
            ISO_IEC_13522_MHEG = 7,
            ANNEX_A_DSM_CC = 8,
            ITU_T_REC_H_222_1 = 9,
            ISO_IEC_13818_6_TYPE_A = 10,
            ISO_IEC_13818_6_TYPE_B = 11,
            ISO_IEC_13818_6_TYPE_C = 12,
            ISO_IEC_13818_6_TYPE_D = 13,
            ISO_IEC_13818_1_AUXILIARY = 14,
            ISO_IEC_13818_7_AUDIO = 15,
            ISO_IEC_14496_2_VISUAL = 16, // Video
            ISO_IEC_14496_3_AUDIO = 17, // Audio
            ISO_IEC_14496_1_IN_PES = 18,
            ISO_IEC_14496_1_IN_SECTION = 19,
            ISO_IEC_13818_6_DOWNLOAD = 20,
            METADATA_IN_PES = 21,
            METADATA_IN_SECTION = 22,
            METADATA_IN_DATA_CAROUSEL = 23,
            METADATA_IN_OBJECT_CAROUSEL = 24,
            METADATA_IN_DOWNLOAD_PROTOCOL = 25,
            IRPM_STREAMM = 26,
            ITU_T_H264 = 27,  // Video
            ISO_IEC_13818_1_RESERVED = 28,
            TEXT = 29,  // Text
            UNNOUN_VIDEO = 30,  // Video
            IPMP_STREAM = 127,
            USER_PRIVATE = 0x10,
            ISO_IEC_USER_PRIVATE = 0x80,
            DOLBY_AC3_AUDIO = 0x81,  // Audio
            DOLBY_DIGITAL_PLUS_AUDIO_ATSC = 0x87,	// Audio
            BDA_UNITIALIZED_MPEG2STREAMTYPE = -1
        }

        /// <summary>
        /// Per-PID record built from one PMT entry and handed to each TS_PESObject, so a consumer
        /// can tell which program and stream type a chunk belongs to.
        /// </summary>
        public class PIDData
        {
            public int ProgramNumber { get; private set; }

            public MPEG2StreamType StreamType { get; private set; }

            public PIDData(int programNumber, MPEG2StreamType streamType)
            {
                this.ProgramNumber = programNumber;
                this.StreamType = streamType;
            }
        }

        /// <summary>
        /// Keys are the PMT PIDs listed by the latest PAT. A value stays null until a PMT packet on
        /// that PID has been parsed. Read empties the table whenever a PID 0 packet arrives.
        /// </summary>
        Dictionary<int, TS_PMTObject> _pmtTable = new Dictionary<int, TS_PMTObject>();

        /// <summary>
        /// Maps an elementary PID to its program number and stream type, filled only from parsed
        /// PMTs. A later PMT that lists the same PID replaces the entry.
        /// </summary>
        Dictionary<int, PIDData> _streamTable = new Dictionary<int, PIDData>();

        /// <summary>
        /// ownerStream defaults to true, so by default disposing the reader also disposes the
        /// stream.
        /// </summary>
        public Mpeg2TSReader(Stream stream, bool ownerStream=true)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            this._stream = stream;
            this._ownerStream = ownerStream;
        }

        public void Dispose()
        {
            if (this._ownerStream)
            {
                this._stream.Dispose();
            }
        }

        /// <summary>
        /// Returns the next packet, or null when the stream ends before a sync byte or in the
        /// middle of a packet; a partly read packet is dropped. A packet's meaning depends on the
        /// tables built by earlier calls, so packets must be read in stream order.
        /// </summary>
        public TSPacket Read()
        {
            byte[] buff = new byte[188];
            // Any value other than 0x47 makes the sync loop below read at least one byte.
            buff[0] = 0;
            // find syncrounous byte
            int len;
            // Bytes before the sync byte are discarded one at a time, so a stream that starts
            // mid-packet is realigned at the next 0x47.
            while (buff[0] != 0x47)
            {
                len = _stream.Read(buff, 0, 1);
                if (len == 0)
                {
                    // end of stream
                    return null;
                }
            }
            int offset = 1;
            // Stream.Read may return fewer bytes than asked for, so this loop keeps reading until
            // all 187 bytes after the sync byte are in the buffer.
            while (offset < 188)
            {
                len = _stream.Read(buff, offset, 188 - offset);
                if (len <= 0)
                {
                    // stream close extraordinarily
                    return null;
                }
                offset += len;
            }

            TSPacket result = new TSPacket(buff);

            // A PAT starts a fresh program layout. Both tables are emptied before it is parsed, so
            // PMT and stream PIDs from the previous layout are not recognised again until new PMT
            // packets arrive.
            if (result.PID == 0)
            {
                // initialize
                _streamTable.Clear();
                _pmtTable.Clear();
                if (result.HasPayload)
                {
                    result.PayloadObject = new TS_PATObject(result);
                }
                var pat = result.PayloadObject as TS_PATObject;
                if (pat != null)
                {
                    // Storing null only registers the PID as a PMT PID; because the indexer is
                    // used, a PID listed twice does no harm.
                    pat.PMTTable.ToList().ForEach(x => 
                        {
                            _pmtTable[x] = null;
                        });
                }
            }
            else if (_pmtTable.ContainsKey(result.PID))
            {
                // A PMT packet without payload is returned with no payload object and leaves the
                // tables unchanged.
                if (result.HasPayload)
                {
                    var obj = new TS_PMTObject(result);
                    result.PayloadObject = obj;
                    _pmtTable[result.PID] = obj;

                    // Example: a PMT for program 1 that lists PID 0x100 with type 27 makes later
                    // packets on PID 0x100 decode as a TS_PESObject with ProgramNumber 1 and
                    // StreamType ITU_T_H264.
                    foreach (var s in obj.PIDTable)
                    {
                        _streamTable[s.Key] =
                            new PIDData(obj.ProgramNumber, s.Value);
                    }
                }
            }
            else if (_streamTable.ContainsKey(result.PID))
            {
                // Stream packets are recognised only after their PMT has been read, because
                // _streamTable is filled solely from parsed PMTs.
                result.PayloadObject =
                    new TS_PESObject(result, _streamTable[result.PID]);
            }
            return result;
        }

        /// <summary>
        /// One transport packet: the fields of its 4-byte header, plus the adaptation field and the
        /// payload, each copied into its own array.
        /// </summary>
        public class TSPacket
        {
            public int TransportIndicator { get; private set; }
            public bool PayloadUnitStartIndicator { get; private set; }
            public int TransportPriority { get; private set; }
            public int PID { get; private set; }
            public int TransportScrambleControl { get; private set; }
            public bool HasAdaptationField { get; private set; }
            public bool HasPayload { get; private set; }
            public int Counter { get; private set; }
            public byte[] AdaptationField { get; private set; }
            public byte[] Payload { get; private set; }
            /// <summary>
            /// Set by Mpeg2TSReader.Read according to the PID. It stays null when the packet's PID
            /// was not announced by a PAT or PMT, or when a PAT or PMT packet has no payload.
            /// </summary>
            public TSPayloadObject PayloadObject { get; internal set; }

            public TSPacket(byte[] buff)
            {
                if (buff == null)
                {
                    throw new ArgumentNullException("buff");
                }
                // Only the first 188 bytes are read, so a longer buffer is accepted and its extra
                // bytes are ignored.
                if (buff.Length < 188)
                {
                    throw new ArgumentException("buff");
                }
                // Example: header bytes 0x47 0x41 0x00 0x30 give PayloadUnitStartIndicator true,
                // PID (0x01 << 8) | 0x00 = 256, and both the adaptation field flag and the payload
                // flag set.
                TransportIndicator = (buff[1] & 0x80) >> 7;
                PayloadUnitStartIndicator = (((buff[1] & 0x40) >> 6) > 0);
                TransportPriority = (buff[1] & 0x20) >> 5;
                PID = ((buff[1] & 0x1f) << 8) | buff[2];
                TransportScrambleControl = (buff[3] & 0xc0) >> 6;
                HasAdaptationField = (((buff[3] & 0x20) >> 5) > 0);
                HasPayload = (((buff[3] & 0x10) >> 4) > 0);
                Counter = (buff[3] & 0x0f);

                int pos = 4;
                // Empty arrays rather than null, so callers can read Length when a field is
                // absent.
                AdaptationField = new byte[0];
                Payload = new byte[0];

                // adaptation field
                if (HasAdaptationField)
                {
                    // The length byte counts the bytes after itself, so one is added to keep the
                    // length byte in the copy, and the result is capped at the 184 bytes left
                    // after the header. Example: a length byte of 7 gives afLen 8, pos becomes 12
                    // and the payload is 176 bytes.
                    int afLen = Math.Min(buff[pos] + 1, 188 - pos);
                    AdaptationField = new byte[afLen];
                    Array.Copy(buff, pos, AdaptationField, 0, afLen);
                    pos += afLen;
                }

                // payload
                if (HasPayload)
                {
                    // The payload is whatever remains after the header and the adaptation field;
                    // after a capped 184-byte adaptation field it is empty.
                    int payloadLen = 188 - pos;
                    Payload = new byte[payloadLen];
                    Array.Copy(buff, pos, Payload, 0, payloadLen);
                }
            }
        }

        /// <summary>
        /// Common base for the decoded payload kinds stored in TSPacket.PayloadObject; callers tell
        /// them apart by their runtime type.
        /// </summary>
        public class TSPayloadObject
        {
            public TSPayloadObject()
            {

            }
        }

        // PAT
        public class TS_PATObject : TSPayloadObject
        {
            /// <summary>
            /// PMT PIDs in the order the PAT lists them. The array is empty when the payload is
            /// missing or too short.
            /// </summary>
            public int[] PMTTable { get; private set; }

            public TS_PATObject(TSPacket packet)
            {
                if (packet == null)
                {
                    throw new ArgumentNullException("packet");
                }
                this.PMTTable = new int[0];
                if (!packet.HasPayload)
                {
                    return;
                }
                // Nine bytes cover the pointer field and the eight section header bytes read
                // before the program loop.
                if (packet.Payload.Length < 9)
                {
                    // length error
                    return;
                }

                var buff = packet.Payload;

                // skip pointer field
                var pos = 1;
                var table_id = (int)(buff[pos]);
                pos++;

                var flg1 = buff[pos];
                pos++;
                var flg2 = buff[pos];
                pos++;

                // The section length is the low 12 bits of these two bytes. It counts the bytes
                // after the length field, CRC included.
                var sectionLength = ((flg1 & 0x0f) << 8) | flg2;

                var tsid = (buff[pos] << 8) | buff[pos + 1];
                pos += 2;

                flg1 = buff[pos];
                pos++;

                var currentNext = (flg1 & 0x01);
                var sectionHead = buff[pos];
                pos++;
                var lastSection = buff[pos];
                pos++;

                var PMTTable = new List<int>();

                // The bound (sectionLength + 3) - 4 leaves out the four CRC bytes, and each entry
                // takes 4 bytes. A section with one program has length 13, giving bound 12, so
                // only lp = 9 runs. The pos check stops at the end of this packet, so entries of a
                // section that continues in the next packet are not read.
                for (int lp = 9; lp < (sectionLength + 3) - 4 && pos + 4 <= buff.Length; lp += 4)
                {
                    int w1 = (buff[pos] << 8) | buff[pos + 1];
                    pos += 2;

                    var w2 = buff[pos];
                    pos++;

                    // Only the low 13 bits form the PID; the top three bits of w2 are masked off.
                    var pid = ((w2 & 0x1f) << 8) | buff[pos];
                    pos++;

                    // A program number of 0 names the network PID rather than a PMT, so it is
                    // not added.
                    if (w1 != 0)
                    {
                        PMTTable.Add(pid);
                    }
                }

                this.PMTTable = PMTTable.ToArray();

            }
        }

        // PMT
        public class TS_PMTObject : TSPayloadObject
        {
            /// <summary>
            /// Maps each elementary PID to the stream type byte of its entry; a PID listed twice
            /// keeps the type of its last entry.
            /// </summary>
            public Dictionary<int, MPEG2StreamType> PIDTable { get; private set; }

            public int ProgramNumber { get; private set; }

            public TS_PMTObject(TSPacket packet)
            {
                if (packet == null)
                {
                    throw new ArgumentNullException("packet");
                }
                this.PIDTable = new Dictionary<int, MPEG2StreamType>();
                if (!packet.HasPayload)
                {
                    return;
                }
                // Thirteen bytes cover the pointer field and the twelve header bytes up to and
                // including the program info length.
                if (packet.Payload.Length < 13)
                {
                    // length error
                    return;
                }

                var buff = packet.Payload;

                // skip pointer field
                var pos = 1;
                var table_id = (int)(buff[pos]);
                pos++;

                var flg1 = buff[pos];
                pos++;
                var flg2 = buff[pos];
                pos++;

                var sectionLength = ((flg1 & 0x0f) << 8) | flg2;

                var programNumber =
                    (buff[pos] << 8) | buff[pos + 1];
                pos += 2;
                this.ProgramNumber = programNumber;

                flg1 = buff[pos];
                pos++;

                var currentNext = (flg1 & 0x01);
                var sectionHead = buff[pos];
                pos++;
                var lastSection = buff[pos];
                pos++;

                flg1 = buff[pos];
                pos++;
                flg2 = buff[pos];
                pos++;

                var pcrPID = ((flg1 & 0x1f) << 8) | flg2;

                flg1 = buff[pos];
                pos++;
                flg2 = buff[pos];
                pos++;

                var piLength = ((flg1 & 0x0f) << 8) | flg2;
                // Program-level descriptors are skipped unread by moving past their length.
                pos += piLength;

                // Each entry is 5 fixed bytes plus its descriptor bytes. lp counts both, through
                // the step and the esInfoLength added in the body, and stops before the 4 CRC
                // bytes. Example: with no program info and one stream without descriptors, the
                // section length is 18 and the bound 17, so only lp = 13 runs.
                for (int lp = 13 + piLength; lp < (sectionLength + 3) - 4 && pos + 5 <= buff.Length; lp += 5)
                {
                    int w1 = buff[pos];
                    pos++;

                    // Any byte value is cast, including values with no named member, which then
                    // pass through as plain numbers.
                    var elementryDescriptorType = (MPEG2StreamType)w1;

                    var w2 = buff[pos];
                    pos++;
                    var w3 = buff[pos];
                    pos++;

                    var elementryPID = ((w2 & 0x1f) << 8) | w3;

                    var w4 = buff[pos];
                    pos++;
                    var w5 = buff[pos];
                    pos++;
                    var esInfoLength = ((w4 & 0x0f) << 8) | w5;

                    lp += esInfoLength;
                    pos += esInfoLength;

                    this.PIDTable[elementryPID] = elementryDescriptorType;
                }
            }
        }

        // PES
        public class TS_PESObject : TSPayloadObject
        {
            /// <summary>
            /// Program and stream type of this packet's PID, taken from the reader's stream table.
            /// </summary>
            public PIDData PIDData { get; private set; }
            /// <summary>
            /// Elementary stream bytes carried by this packet. The array is empty when the packet
            /// has no payload or its PES header is too short.
            /// </summary>
            public byte[] Payload { get; private set; }

            public TS_PESObject(TSPacket packet, PIDData data)
            {
                if (packet == null)
                {
                    throw new ArgumentNullException("packet");
                }
                if (data == null)
                {
                    throw new ArgumentNullException("data");
                }
                this.PIDData = data;
                this.Payload = new byte[0];

                if (!packet.HasPayload)
                {
                    return;
                }
                // Without the start indicator, the packet continues a PES packet begun earlier.
                // Its whole TS payload is therefore elementary data, and the same array is kept
                // rather than copied.
                if (!packet.PayloadUnitStartIndicator)
                {
                    this.Payload = packet.Payload;
                    return;
                }

                // MPEG2-TS
                var buff = packet.Payload;
                // Nine bytes cover the start code prefix, the stream id, the length, the two flag
                // bytes and the header data length.
                if (buff.Length < 9)
                {
                    // length error
                    return;
                }
                int pos = 0;
                int sb1 = buff[pos];
                pos++;
                int sb2 = buff[pos];
                pos++;
                int sb3 = buff[pos];
                pos++;
                var streamId = buff[pos];
                pos++;
                var by1 = buff[pos];
                pos++;
                var by2 = buff[pos];
                pos++;

                var len = by1 * 256 + by2;

                var flg1 = buff[pos];
                pos++;
                var flg2 = buff[pos];
                pos++;

                var hln = buff[pos];
                pos++;

                // skip
                var pLen = hln + (pos);
                // Elementary data starts after the 9 fixed bytes plus the optional header bytes
                // counted by hln. Example: hln 5 gives pLen 14, so a 184-byte TS payload yields
                // 170 bytes. If pLen runs past the buffer, Payload stays empty.
                if (pLen > buff.Length)
                {
                    // length error
                    return;
                }

                // PES-Payload
                this.Payload = new byte[packet.Payload.Length - pLen];
                Array.Copy(packet.Payload, pLen, this.Payload, 0, this.Payload.Length);
            }

        }
    }
}
