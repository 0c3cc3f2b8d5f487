/*
 * Decodes a WMA stream by buffering its ASF header, extracting the audio format and handing it to
 * the base ACM decoder. InitializeCore appends each incoming chunk to a memory buffer and reads
 * the header GUID and size as soon as enough bytes exist. Once the whole header length is
 * buffered, it parses the format and initializes ACM. ReadWMAFormat walks the header objects from
 * the buffer start and returns the type-specific bytes of the first stream properties object.
 */
using DorteRa.Sound;
using System;
using System.IO;
using System.Linq;

namespace radika
{
    public class WMAACMDecodeStream:ACMAudioDecoderDecodeStream
    {
        /// <summary>
        /// Holds every chunk passed to InitializeCore; _hederSize stays 0 until the header size is
        /// known.
        /// </summary>
        MemoryStream _hederBuffer = new MemoryStream();
        int _hederSize;
        byte[] _wmaFormat;
        public WMAACMDecodeStream(Stream stream):base(stream)
        {
        }

        protected override int InitializeCore(byte[] buff, int offset, int size)
        {
            if (InitializedFormat)
                throw new System.InvalidProgramException();

            _hederBuffer.Write(buff, offset, size);

            // The 16-byte GUID and 8-byte size need 24 bytes; this waits for more than 24 and runs
            // only while _hederSize is 0.
            if (_hederSize==0 && _hederBuffer.Length >24)
            {
                Guid GUID_ASF_Header = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
                var curheader = new Guid(_hederBuffer.GetBuffer().Take(16).ToArray());
                if(curheader!= GUID_ASF_Header)
                {
                    throw new IOException("ASFファイルヘッダGUIDが一致しませんでした。");
                }
                ulong headerObjectSize = BitConverter.ToUInt64(_hederBuffer.GetBuffer(), 16);
                // Caps the size so adding 50 cannot overflow int.
                if (headerObjectSize > (ulong)(int.MaxValue - 50))
                    throw new IOException("ASFファイルヘッダサイズが不正です。");
                // Required length is the header object size plus 50; e.g. a size of 5000 waits for
                // 5050 buffered bytes.
                _hederSize = (int)headerObjectSize;
                _hederSize += 50;
            }
            if (_hederSize > 0 && _hederBuffer.Length >= _hederSize)
            {
                _wmaFormat = ReadWMAFormat(_hederBuffer);
                if (_wmaFormat == null || _wmaFormat.Length < 18)
                    throw new IOException("WMAWAVEFORMATが取得できませんでした。");
                this.InitializeACMFormat(_wmaFormat);
                // Returns the bytes buffered past the required length, e.g. 6000 buffered with
                // 5050 required gives 950; 0 means more input is needed.
                return (int)(_hederBuffer.Length - _hederSize);
            }
            return 0;
        }


        private byte[] ReadWMAFormat(MemoryStream hederStream)
        {
            // Rewinds because the header is parsed from the start once all of it is buffered.
            hederStream.Position = 0;
            byte[] buf = new byte[1024 * 1];

            // GUID
            if (hederStream.Read(buf, 0, 16) < 16)
                throw new IOException("ASFファイルヘッダGUIDが読み込めませんでした。");
            Guid GUID_ASF_Header = new Guid(buf.Take(16).ToArray());
            if (GUID_ASF_Header != new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C"))
            {
                throw new IOException("ASFファイルヘッダGUIDが一致しませんでした。");
            }
            // サイズ
            if (hederStream.Read(buf, 0, 8) < 8)
                throw new IOException("ASFファイルヘッダサイズが読み込めませんでした。");
            // オブジェクト数
            if (hederStream.Read(buf, 0, 4) < 4)
                throw new IOException("ASFファイルヘッダのオブジェクト数が読み込めませんでした。");
            // Only the object count is kept; the size and reserved bytes are read and dropped.
            uint _ASFSubObgNumber = BitConverter.ToUInt32(buf, 0);
            // リザーブ
            if (hederStream.Read(buf, 0, 2) < 2)
                throw new IOException("ASFファイルヘッダのリザーブが読み込めませんでした。");
            for (ulong c = 0; c < _ASFSubObgNumber; c++)
            {
                // オブジェクトGUID
                if (hederStream.Read(buf, 0, 16) < 16)
                    throw new IOException("ASFオブジェクトGUIDが読み込めませんでした。");
                Guid ASFObjectGUID = new Guid(buf.Take(16).ToArray());
                // オブジェクトサイズ
                if (hederStream.Read(buf, 0, 8) < 8)
                    throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                ulong ASFObjectGUIDSize = BitConverter.ToUInt64(buf, 0);
                // ストリームプロパティオブジェクト
                if (ASFObjectGUID == new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365"))
                {
                    if (hederStream.Read(buf, 0, 16) < 16)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    Guid ASFAudioObjectClassGUID = new Guid(buf.Take(16).ToArray());
                    if (hederStream.Read(buf, 0, 16) < 16)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    Guid ASFAudioObjectCharacterCategoryGUID = new Guid(buf.Take(16).ToArray());
                    if (hederStream.Read(buf, 0, 8) < 8)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    ulong AudioObjectSize = BitConverter.ToUInt64(buf, 0);
                    if (hederStream.Read(buf, 0, 4) < 4)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    uint AudioContentDescriptionSize = BitConverter.ToUInt32(buf, 0);
                    if (hederStream.Read(buf, 0, 4) < 4)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    uint AudioObjectErrorCorrectionDescriptionLen = BitConverter.ToUInt32(buf, 0);
                    if (hederStream.Read(buf, 0, 2) < 2)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    ushort AudioFlags = BitConverter.ToUInt16(buf, 0);
                    if (hederStream.Read(buf, 0, 4) < 4)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    uint AudioReserved = BitConverter.ToUInt32(buf, 0);

                    // WMAAudioFormat
                    if (AudioContentDescriptionSize > hederStream.Length - hederStream.Position)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    byte[] WMAAudioFormatBuffer = new byte[AudioContentDescriptionSize];
                    if (hederStream.Read(WMAAudioFormatBuffer, 0, (int)AudioContentDescriptionSize) < AudioContentDescriptionSize)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    // WMAAudioForErrorRec
                    if (AudioObjectErrorCorrectionDescriptionLen > hederStream.Length - hederStream.Position)
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    hederStream.Position += AudioObjectErrorCorrectionDescriptionLen;
                    return WMAAudioFormatBuffer;
                }
                // オブジェクトGUIDとサイズの分を除いて読み飛ばす
                if (ASFObjectGUIDSize < 16 + 8)
                    throw new IOException("ASFオブジェクトサイズが不正です。");
                ASFObjectGUIDSize -= 16 + 8;
                while (ASFObjectGUIDSize > 0)
                {
                    int len = hederStream.Read(buf, 0, (int)((uint)buf.Length < ASFObjectGUIDSize ? (ulong)buf.Length : ASFObjectGUIDSize));
                    // A zero-length read means the buffer ended inside the object.
                    if (len == 0)
                        throw new IOException("ASFヘッダが完全ではありません。");
                    ASFObjectGUIDSize -= (ulong)len;
                }

            }
            // No stream properties object among the counted objects gives null, which
            // InitializeCore rejects.
            return null;
        }
    }
}
