/*
 * Holds the pieces of a chunked stream message: AMFPacket pairs a parsed header with its raw body
 * bytes, and AMFHeader packs and unpacks the variable-length chunk header. The top two bits of the
 * first header byte pick a header size of 1, 4, 8 or 12 bytes, and the low six bits carry the
 * channel id. Both ReadHeader and GetHeader handle only as many fields as that size allows: a
 * 24-bit timestamp, a 24-bit body size, a packet type byte and a 32-bit endpoint. The endpoint is
 * little-endian, while the other multi-byte fields are big-endian.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;


namespace radika
{
    public class AMFPacket
    {
        public AMFHeader Header
        {
            get;
            private set;
        }
        public AMFHeader NormalaizedHeader
        {
            get;
            private set;
        }
        public byte[] Body
        {
            get;
            private set;
        }
        public bool InitializePacket
        {
            get;
            private set;
        }

        /// <summary>
        /// A header is required in every constructor, while the body and the normalized header may
        /// be left null.
        /// </summary>
        public AMFPacket(AMFHeader header, byte[] body)
        {
            if (header == null)
            {
                throw new ArgumentNullException("heder");
            }

            Header = header;
            Body = body;
        }
        public AMFPacket(AMFHeader header, AMFHeader nHeader, byte[] body)
        {
            if (header == null)
            {
                throw new ArgumentNullException("heder");
            }

            Header = header;
            NormalaizedHeader = nHeader;
            Body = body;
        }
        public AMFPacket(AMFHeader header, AMFHeader nHeader, byte[] body, bool initializePacket)
        {
            if (header == null)
            {
                throw new ArgumentNullException("heder");
            }

            Header = header;
            NormalaizedHeader = nHeader;
            Body = body;
            InitializePacket = initializePacket;
        }

        /// <summary>
        /// Returns a copy of the body bytes only; the header is not included.
        /// </summary>
        public byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(Body, 0, Body.Length);
            return stream.ToArray();

        }

        public override string ToString()
        {
            // Falls back to Object.ToString, which gives the type name.
            return base.ToString();
        }

    }
    public class AMFHeader
    {
        public byte HeaderByte
        {
            get
            {
                // Because & binds tighter than |, only the low six bits of the channel id are
                // kept. For example, MEDIUM_8 (0x40) with channel 3 gives 0x43.
                return (byte)((byte)HeaderSizeType | ChannelId & 0x3f);
            }
        }
        public int HeaderSize
        {
            get
            {
                return GetHeaderSize(HeaderSizeType);
            }
        }

        public RTMPHeaderSizeType HeaderSizeType { get; set; }
        public int ChannelId { get; set; }
        public int TimeStamp { get; set; }
        public int BodySize { get; set; }
        public RTMPPacketType PacketType { get; set; }
        public int EndPoint { get; set; }
        public bool HasABSTimeStmp { get; set; }

        public AMFHeader()
        {
        }
        public AMFHeader(RTMPHeaderSizeType headerType, byte channelId)
        {
            HeaderSizeType = headerType;
            ChannelId = channelId;
        }

        /// <summary>
        /// All twelve header bytes are written and then cut to HeaderSize, so a SMALL_4 header
        /// emits only the first byte and the timestamp.
        /// </summary>
        public byte[] GetHeader()
        {
            MemoryStream body = new MemoryStream();
            body.WriteByte((byte)HeaderByte);
            body.WriteByte((byte)(TimeStamp >> 16));
            body.WriteByte((byte)(TimeStamp >> 8));
            body.WriteByte((byte)(TimeStamp));
            body.WriteByte((byte)(BodySize >> 16));
            body.WriteByte((byte)(BodySize >> 8));
            body.WriteByte((byte)(BodySize));
            body.WriteByte((byte)(PacketType));
            body.WriteByte((byte)(EndPoint));
            body.WriteByte((byte)(EndPoint >> 8));
            body.WriteByte((byte)(EndPoint >> 16));
            body.WriteByte((byte)(EndPoint >> 24));
            return body.GetBuffer().Take(HeaderSize).ToArray();
        }
        /// <summary>
        /// Fields beyond the size chosen by the first byte keep their default of 0. For example, a
        /// first byte of 0x43 gives channel 3 and MEDIUM_8, so the timestamp, body size and packet
        /// type are read, but not the endpoint. The caller must supply at least HeaderSize bytes
        /// from the offset onward.
        /// </summary>
        public static AMFHeader ReadHeader(byte[] data, int offset)
        {
            AMFHeader h = new AMFHeader();
            h.ChannelId = (byte)(data[offset] & 0x3f);
            // The masked two bits always match one of the four enum values, so HeaderSize here is
            // 1, 4, 8 or 12.
            h.HeaderSizeType = (RTMPHeaderSizeType)(byte)(data[offset] & 0xc0);
            offset++;
            if (h.HeaderSize >= 4)
            {
                h.TimeStamp |= data[offset] << 16;
                h.TimeStamp |= data[offset + 1] << 8;
                h.TimeStamp |= data[offset + 2];
                offset += 3;
            }
            if (h.HeaderSize >= 8)
            {
                h.BodySize |= data[offset] << 16;
                h.BodySize |= data[offset + 1] << 8;
                h.BodySize |= data[offset + 2];
                offset += 3;
            }
            if (h.HeaderSize >= 8)
            {
                h.PacketType = (RTMPPacketType)data[offset]; offset++;
            }
            // The endpoint is the only little-endian field in the header.
            if (h.HeaderSize >= 12)
            {
                h.EndPoint |= data[offset];
                h.EndPoint |= data[offset + 1] << 8;
                h.EndPoint |= data[offset + 2] << 16;
                h.EndPoint |= data[offset + 3] << 24;
            }
            return h;

        }


        /// <summary>
        /// Any value outside the four enum members maps to 0, which then skips every optional
        /// field.
        /// </summary>
        public static int GetHeaderSize(RTMPHeaderSizeType headerBits)
        {
            switch (headerBits)
            {
                case RTMPHeaderSizeType.MINIMUM_1: return 1;
                case RTMPHeaderSizeType.SMALL_4: return 4;
                case RTMPHeaderSizeType.MEDIUM_8: return 8;
                case RTMPHeaderSizeType.LARGE_12: return 12;
                default: return 0;
            }
        }


        /// <summary>
        /// The fields are listed following the same size thresholds as ReadHeader, so it prints
        /// only the fields that the header size carries.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{");
            builder.Append(string.Format("HeaderSize={0}", HeaderSize));
            builder.Append(string.Format((",ChannelId={0}"), ChannelId));
            if (HeaderSize >= 4)
            {
                builder.Append(string.Format((",TimeStamp={0}"), TimeStamp));
            }
            if (HeaderSize >= 8)
            {
                builder.Append(string.Format((",BodySize={0}"), BodySize));
            }
            if (HeaderSize >= 8)
            {
                builder.Append(string.Format((",PacketType={0}"), PacketType));
            }
            if (HeaderSize >= 12)
            {
                builder.Append(string.Format((",EndPoint={0}"), EndPoint));
            }
            builder.Append(string.Format((",HasABSTimeStmp={0}"), HasABSTimeStmp));
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// These values are the top two bits of the first header byte, already shifted into place.
        /// </summary>
        public enum RTMPHeaderSizeType : byte
        {
            LARGE_12 = 0x0,
            MEDIUM_8 = 0x40,
            SMALL_4 = 0x80,
            MINIMUM_1 = 0xC0
        }
        /// <summary>
        /// Message type byte values as carried in headers of 8 or more bytes.
        /// </summary>
        public enum RTMPPacketType : byte
        {
            Unknown0 = 0,
            Chunk_Size = 1,
            Unknown2 = 2,
            Byte_Read = 3,
            UserControlMessage = 4,
            Server_BW = 5,
            Client_BW = 6,
            Unknown7 = 7,
            Audio = 8,
            Video = 9,
            Unknown0a = 10,
            Unknown0b = 11,
            Unknown0c = 12,
            Unknown0d = 13,
            Unknown0e = 14,
            FlexStream = 15,
            FlexSharedObject = 16,
            FlexMessage = 17,
            Notify_Metadata = 18,
            SharedObject = 19,
            Invoke = 20,
            FLV = 22

        }


    }
}
