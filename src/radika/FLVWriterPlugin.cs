/*
 * Writes incoming RTMP/AMF packets as an FLV file, and provides the plugin that creates such
 * writers and moves them to new files. BaseAMFWriter turns each packet's timestamp into a
 * per-channel running time, unpacks FLV aggregate packets into separate tags and passes audio,
 * video and metadata to WriteCore. FLVWriter writes the FLV header on construction, then one tag
 * with its leading size field per accepted body, and a closing size field on Dispose. It holds
 * back AAC data until a sequence header has been written, and remembers that header so Clone can
 * repeat it at the start of a new file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// Serves AAC, MP3 and PCM packet streams alike, because packet bodies are copied into FLV tags
    /// as they are, without decoding.
    /// </summary>
    [Guid("5050E1C4-D8E2-41c2-B463-44431138BE3D")]
    public class FLVWriterPlugin : BaseAMFWriterPlugin, IAMFAACPacketWriterPlugin, IAMFMP3PacketWriterPlugin, IAMFPCMPacketWriterPlugin
    {
        /// <summary>
        /// このプラグインが提供する変換機能の簡易タイトルを取得します。
        /// </summary>
        public override string Title
        {
            get { return "FLV"; }
        }

        public override string Description
        {
            get { return "AMFパケットをFLVファイルとして出力します。"; }
        }

        public override string Extension
        {
            get { return ".flv"; }
        }

        public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            // Only the audio flag is set and metadata is off, so WriteCore drops video and
            // metadata tags.
            return new FLVWriter(CreateStream(ref outputFileName, numberDigits), FLVWriter.FLVFlag.audio, false);
        }

        public override DialogResult ShowDialog(IWin32Window window)
        {
            // Nothing to configure, so this reports OK without showing a window.
            return DialogResult.OK;
        }

        /// <summary>
        /// Unlike the LAME plugins, this replaces the caller's writer. The clone writes the
        /// remembered AAC sequence headers into the new numbered file, then the old writer is
        /// disposed, which writes its closing size field and closes the old file.
        /// </summary>
        protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            var flvWriter = writer as FLVWriter;
            if (flvWriter == null)
            {
                return false;
            }
            // CreateStream runs first; if it throws, the old writer is still open and writer is
            // unchanged.
            writer = flvWriter.Clone(CreateStream(ref outputFileName, numberDigits));
            flvWriter.Dispose();
            return true;
        }
    }



    /// <summary>
    /// Subclasses write single tags in WriteCore. Write here handles timestamps and splits
    /// aggregate packets before calling it.
    /// </summary>
    public abstract class BaseAMFWriter : IAMFWriter
    {
        public enum FLVPacketType : byte
        {
            Non = 00,
            Audio = 0x08,
            Video = 0x09,
            Metadata = 0x12,
            FLV = 0x16
        }

        /// <summary>
        /// _lastTimeStamp holds the last computed time for each channel id, while
        /// _offsetPacketCount is one counter shared by all channels.
        /// </summary>
        Dictionary<int, uint> _lastTimeStamp = new Dictionary<int, uint>();
        int _offsetPacketCount = 0;

        public abstract bool Initialized
        {
            get;
        }
        protected abstract void WriteCore(byte[] body, int ch, uint timestmp, AMFHeader.RTMPPacketType packetType);

        public abstract void Dispose();

        /// <summary>
        /// <see cref="BaseAMFWriter"/>クラスのインスタンスを初期化します。
        /// </summary>
        protected BaseAMFWriter()
        {
        }

        /// <summary>
        /// A channel's first packet is stamped 0, whatever its header says. A relative packet adds
        /// its delta to the channel's last time and increments the counter. An absolute packet on a
        /// known channel gets last + last / counter when the counter is non-zero and otherwise
        /// keeps its own value. A non-zero absolute packet also increments the counter.
        /// </summary>
        public virtual void Write(AMFPacket packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }

            uint ts = (uint)packet.NormalaizedHeader.TimeStamp;
            if (!_lastTimeStamp.ContainsKey(packet.NormalaizedHeader.ChannelId))
            {
                ts = 0;
            }
            else if (!packet.NormalaizedHeader.HasABSTimeStmp)
            {
                _offsetPacketCount++;
                ts += _lastTimeStamp[packet.NormalaizedHeader.ChannelId];
            }
            else if (ts == 0)
            {
                var lts = _lastTimeStamp[packet.NormalaizedHeader.ChannelId];
                if (_offsetPacketCount != 0)
                {
                    // Example: last time 1000 after 4 counted packets gives 1000 + 250 = 1250.
                    ts = lts + (uint)(lts / _offsetPacketCount);
                }
            }
            else
            {
                var lts = _lastTimeStamp[packet.NormalaizedHeader.ChannelId];
                if (_offsetPacketCount != 0)
                {
                    ts = lts + (uint)(lts / _offsetPacketCount);
                }
                _offsetPacketCount++;
            }
            // Stored before the empty-body check, so even a packet with no body advances the
            // channel's time.
            _lastTimeStamp[packet.NormalaizedHeader.ChannelId] = ts;

            if (packet.Body == null
                || packet.Body.Length == 0)
            {
                return;
            }

            switch (packet.NormalaizedHeader.PacketType)
            {
                case AMFHeader.RTMPPacketType.Audio:
                case AMFHeader.RTMPPacketType.Video:
                case AMFHeader.RTMPPacketType.Notify_Metadata:
                    WriteCore(packet.Body, packet.NormalaizedHeader.ChannelId, ts, packet.NormalaizedHeader.PacketType);
                    break;
                // The body is a run of FLV tags. Each has 1 type byte, a 3-byte big-endian length,
                // a 3-byte timestamp plus 1 extension byte, a 3-byte stream id, the data, and a
                // 4-byte previous-tag size, which is skipped.
                case AMFHeader.RTMPPacketType.FLV:
                    {
                        using (MemoryStream buffer = new MemoryStream(packet.Body))
                        {
                            long firstts = -1;
                            //Bodyでループさせる
                            while(true)
                            {
                                if (buffer.Length <= buffer.Position)
                                {
                                    break;
                                }

                                FLVPacketType type = (FLVPacketType)((byte)buffer.ReadByte());
                                // Byte 0 stays zero, and each 3-byte field is read into bytes 1 to
                                // 3. Reversing gives the little-endian order BitConverter reads on
                                // a little-endian machine. Example: 00 01 02 becomes 258.
                                byte[] bytetmp = new byte[] { 0, 0, 0, 0 };
                                buffer.Read(bytetmp, 1, 3);
                                UInt32 length = BitConverter.ToUInt32(bytetmp.Take(4).Reverse().ToArray(), 0);
                                buffer.Read(bytetmp, 1, 3);
                                UInt32 timestamp = BitConverter.ToUInt32(bytetmp.Take(4).Reverse().ToArray(), 0);
                                byte tshigh = (byte)buffer.ReadByte();
                                // The extension byte supplies bits 24 to 31 of the timestamp.
                                timestamp |= (UInt32)tshigh << 24;
                                if (firstts < 0)
                                {
                                    firstts = timestamp;
                                }
                                // Tags are rebased so the first one lands on the packet's own
                                // time. Example: ts 200 with inner times 5000 and 5023 gives tags
                                // at 200 and 223.
                                timestamp = (uint)(timestamp - firstts) + ts;
                                buffer.Read(bytetmp, 1, 3);
                                UInt32 streamid = BitConverter.ToUInt32(bytetmp.Take(4).Reverse().ToArray(), 0);

                                var body = new byte[length];
                                buffer.Read(body, 0, (int)length);
                                switch(type)
                                {
                                    case FLVPacketType.Audio:
                                    case FLVPacketType.Video:
                                    case FLVPacketType.Metadata:
                                        // The cast keeps the numeric tag type (8, 9 or 0x12).
                                        // FLVWriter.WriteCore compares it with RTMPPacketType
                                        // members and casts it back to write the tag type byte.
                                        WriteCore(body, packet.NormalaizedHeader.ChannelId, timestamp, (AMFHeader.RTMPPacketType)type);
                                        break;
                                    default:
                                        break;
                                }
                                buffer.Seek(4, SeekOrigin.Current);
                            }
                        }
                    }
                    break;
            }
        }
    }
    public class FLVWriter : BaseAMFWriter
    {
#pragma warning disable
        [Flags]
        public enum FLVFlag : byte
        {
            video = 1,
            audio = 4,
            audio_video = video | audio,
        }
#pragma warning restore

        /// <summary>
        /// FLV header length: 3 signature bytes, the version byte, the flags byte and this 4-byte
        /// size field.
        /// </summary>
        const UInt32 _headerSize = 9;

        public Stream Stream
        {
            get;
            private set;
        }
        public FLVFlag Flag
        {
            get;
            private set;
        }

        public override bool Initialized
        {
            get { return _initialized; }
        }
        bool _initialized = false;
        bool _saveMetadata = true;
        /// <summary>
        /// Written in front of each tag and once more in Dispose. After a tag it holds that tag's
        /// size.
        /// </summary>
        UInt32 _previousTagSize = _headerSize;
        /// <summary>
        /// AAC sequence header packets seen before initialization. Clone replays them into a new
        /// file.
        /// </summary>
        List<AMFPacket> _initializePacket = new List<AMFPacket>();
        public FLVWriter(Stream stream, FLVFlag flag, bool saveMetadata)
            : base()
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            this.Stream = stream;
            this.Flag = flag;
            _saveMetadata = saveMetadata;

            //とりあえずヘッダ書こう
            Stream.Write(new byte[] { (byte)'F', (byte)'L', (byte)'V' }, 0, 3); //Signature
            Stream.Write(new byte[] { 0x01 }, 0, 1); //Version
            Stream.Write(new byte[] { (byte)Flag }, 0, 1); //TypeFlags
            // On a little-endian machine BitConverter gives the low byte first, and Reverse turns
            // it into the big-endian order FLV uses.
            Stream.Write(BitConverter.GetBytes(_headerSize).Reverse().ToArray(), 0, sizeof(UInt32)); //Size of Header is 9.   
        }

        public override void Write(AMFPacket packet)
        {
            // Sound format 10 in the high nibble marks AAC, and a second byte of 0 marks the
            // sequence header. Each such packet that arrives while _initialized is false is kept,
            // including the one that then initializes the writer, since base.Write runs
            // afterwards.
            if (packet.Body != null && packet.Body.Length > 1
                && (packet.Body[0] & 0xf0) >> 4 == 10 //AAC
                && packet.Body[1] == 0 //シーケンスヘッダ 
                && !_initialized)
            {
                _initializePacket.Add(packet);
            }
            base.Write(packet);
        }

        /// <summary>
        /// The replayed packets go through Write again, so on the new writer each is the first
        /// packet of its channel and is stamped 0. They are also stored again, so a clone of the
        /// clone still has them.
        /// </summary>
        public FLVWriter Clone(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            FLVWriter wr = new FLVWriter(stream, Flag, _saveMetadata);
            wr._saveMetadata = _saveMetadata;
            foreach (var item in _initializePacket)
            {
                wr.Write(item);
            }
            return wr;
        }

        /// <summary>
        /// Writes the closing size field, then closes the file. A second call finds Stream null and
        /// does nothing, and any later WriteCore throws ObjectDisposedException.
        /// </summary>
        public override void Dispose()
        {
            if(Stream != null)
            {
                //最後のPreviousTagSizeを書込
                Stream.Write(BitConverter.GetBytes(_previousTagSize).Reverse().ToArray(), 0, sizeof(UInt32));
                Stream.Dispose();
                Stream = null;
            }
        }


        protected override void WriteCore(byte[] body, int ch, uint timestmp, AMFHeader.RTMPPacketType packetType)
        {
            if (Stream == null)
            {
                throw new ObjectDisposedException("Stream");
            }

            // Drops audio when Flag lacks audio, video when it lacks video, metadata unless
            // _saveMetadata is set, and every other packet type.
            switch (packetType)
            {
                case AMFHeader.RTMPPacketType.Audio:
                    if ((this.Flag & FLVFlag.audio) != FLVFlag.audio)
                    {
                        return ;
                    }
                    break;
                case AMFHeader.RTMPPacketType.Video:
                    if ((this.Flag & FLVFlag.video) != FLVFlag.video)
                    {
                        return ;
                    }
                    break;
                case AMFHeader.RTMPPacketType.Notify_Metadata:
                    if (!_saveMetadata)
                    {
                        return ;
                    }
                    break;
                default:
                    return ;
            }
            if (body == null || body.Length == 0)
            {
                return ;
            }

            // Raw AAC frames are dropped until a sequence header has been written, and only the
            // first sequence header is written. Any body whose high nibble isn't 10, video or
            // metadata included, also sets _initialized.
            if ((body[0] & 0xf0) >> 4 == 10) //AAC
            {
                if (body.Length > 1 && body[1] == 0) //シーケンスヘッダ
                {
                    if (_initialized)
                    {
                        return ;
                    }
                    _initialized = true;
                }
                else if (!_initialized)
                {
                    return ;
                }
            }
            else
            {
                _initialized = true;
            }

            Stream.Write(BitConverter.GetBytes(_previousTagSize).Reverse().ToArray(), 0, sizeof(UInt32));
            FLVPacketType type = (FLVPacketType)packetType;
            Stream.Write(new byte[] { (byte)type }, 0, sizeof(byte)); //Audio tag is 8, Video tag is 9, and Meta data tag is 18.
            // 24-bit big-endian length field, taken from the low three bytes of the body length.
            Stream.Write(BitConverter.GetBytes((uint)body.Length).Take(3).Reverse().ToArray(), 0, 3); //Stream bodyの長さ
            Stream.Write(BitConverter.GetBytes(timestmp).Take(3).Reverse().ToArray(), 0, 3); //Timestampはミリ秒単位です。
            // Timestamp bits 24 to 31 go in the extension byte. Example: 0x01020304 is written as
            // 02 03 04, then 01.
            Stream.Write(BitConverter.GetBytes(timestmp).Take(4).Skip(3).Reverse().ToArray(), 0, 1); //上位Timestampで4バイト目！
            Stream.Write(BitConverter.GetBytes((UInt32)0).Take(3).Reverse().ToArray(), 0, 3); //Streamidは0固定。
            Stream.Write(body, 0, body.Length);

            // 11 is the tag header just written: type 1 + length 3 + timestamp 3 + extension 1 +
            // stream id 3. Example: a 100-byte body gives 111.
            _previousTagSize = (uint)(body.Length + 11);
        }
    }
}
