/*
 * Turns the start of an ASF/WMA stream into the format data the ACM decoder needs. InitializeCore
 * buffers incoming bytes until the whole ASF header plus 50 more bytes are present. ReadWMAFormat
 * then walks the header objects to find the matching stream's type-specific data, which is passed
 * to InitializeACMFormat. InitializeCore returns 0 while more data is needed, and afterwards the
 * count of buffered bytes beyond that point.
 */
using System;
using System.Linq;
using System.IO;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// Acmのフォーマットを変換します。
    /// </summary>
    public class WMAACMDecodeStream2 : ACMAudioDecoderDecodeStream
    {
        /// <summary>
        /// Stays 0 until the header size field has been read; then it holds the ASF header size
        /// plus 50, which is the number of buffered bytes needed before parsing.
        /// </summary>
        private int _hederSize = 0;

        /// <summary>
        /// Accumulates every chunk given to InitializeCore, because a single call may hold only
        /// part of the header.
        /// </summary>
        private MemoryStream _hederBuffer = new MemoryStream();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="stream"></param>
        public WMAACMDecodeStream2(Stream stream)
            : base(stream)
        {
        }

        private byte[] _wmaFormat;

        /// <summary>
        /// フォーマットの初期化。
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns>フォーマットの解析に使用したバイト数</returns>
        protected override int InitializeCore(byte[] buff, int offset, int size)
        {
            // A call after the format has been set up is a program error, not bad input.
            if (InitializedFormat)
                throw new InvalidProgramException();

            _hederBuffer.Write(buff, offset, size);

            // Needs more than 24 bytes: the 16-byte GUID plus the 8-byte little-endian size field
            // at offset 16.
            if (_hederSize == 0 && _hederBuffer.Length > 24)
            {
                Guid asfHead = new Guid(_hederBuffer.GetBuffer().Take(16).ToArray());

                if (asfHead != new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C"))
                {
                    throw new IOException("ASFファイルヘッダGUIDが一致しませんでした。");
                }

                ulong asfHederSize = BitConverter.ToUInt64(_hederBuffer.GetBuffer(), 16);

                // The size must be at least 30 bytes, the length of the fixed fields that
                // ReadWMAFormat reads (16+8+4+2). The upper bound keeps the size plus 50 within
                // int.
                if (asfHederSize < 30 || asfHederSize > (ulong)(int.MaxValue - 50))
                {
                    throw new IOException("ASFファイルヘッダサイズが不正です。");
                }

                _hederSize = (int)asfHederSize;

                _hederSize += 50;
            }

            if (_hederSize > 0 && _hederBuffer.Length >= _hederSize)
            {
                _wmaFormat = ReadWMAFormat(_hederBuffer);

                if (_wmaFormat == null || _wmaFormat.Length < 18)
                {
                    throw new IOException("WMAWAVEFORMATが取得できませんでした。");
                }

                InitializeACMFormat(_wmaFormat);

                // For example, a 5000-byte header gives _hederSize 5050; with 6000 bytes buffered
                // this returns 950.
                return (int)(_hederBuffer.Length - _hederSize);
            }
            return 0;
        }

        private byte[] ReadWMAFormat(MemoryStream hederStream)
        {
            // Parses from the start of the buffer on its own, separately from the check done in
            // InitializeCore.
            hederStream.Position = 0;

            byte[] buffer = new byte[1024];

            if (hederStream.Read(buffer, 0, 16) < 16)
            {
                throw new IOException("ASFファイルヘッダGUIDが読み込めませんでした。");
            }

            Guid asfHead = new Guid(buffer.Take(16).ToArray());

            if (asfHead != new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C"))
            {
                throw new IOException("ASFファイルヘッダGUIDが一致しませんでした。");
            }

            if (hederStream.Read(buffer, 0, 8) < 8)
            {
                throw new IOException("ASFファイルヘッダサイズが読み込めませんでした。");
            }

            ulong hederSize = BitConverter.ToUInt64(buffer, 0);

            if (hederStream.Read(buffer, 0, 4) < 4)
            {
                throw new IOException("ASFファイルヘッダのオブジェクト数が読み込めませんでした。");
            }

            uint objectNum = BitConverter.ToUInt32(buffer, 0);

            if (hederStream.Read(buffer, 0, 2) < 2)
            {
                throw new IOException("ASFファイルヘッダのリザーブが読み込めませんでした。");
            }

            // Each object starts with a 16-byte GUID and an 8-byte size that includes those 24
            // bytes.
            for (int i = 0; i < objectNum; i++)
            {
                if (hederStream.Read(buffer, 0, 16) < 16)
                {
                    throw new IOException("ASFオブジェクトGUIDが読み込めませんでした。");
                }

                Guid objGuid = new Guid(buffer.Take(16).ToArray());

                if (hederStream.Read(buffer, 0, 8) < 8)
                {
                    throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                }

                ulong objSize = BitConverter.ToUInt64(buffer, 0);

                // Objects with this GUID are read field by field instead of skipped; only one
                // whose stream type matches the second GUID below yields the result.
                if (objGuid == new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365"))
                {
                    if (hederStream.Read(buffer, 0, 16) < 16)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    Guid streamType = new Guid(buffer.Take(16).ToArray());

                    if (hederStream.Read(buffer, 0, 16) < 16)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    Guid eccType = new Guid(buffer.Take(16).ToArray());

                    if (hederStream.Read(buffer, 0, 8) < 8)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    ulong timeExOffset = BitConverter.ToUInt64(buffer, 0);

                    if (hederStream.Read(buffer, 0, 4) < 4)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    uint typeSpFsLen = BitConverter.ToUInt32(buffer, 0);

                    if (hederStream.Read(buffer, 0, 4) < 4)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    uint eccDataLen = BitConverter.ToUInt32(buffer, 0);

                    if (hederStream.Read(buffer, 0, 2) < 2)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    UInt16 flagsAndIndex = BitConverter.ToUInt16(buffer, 0);

                    // Four bytes are read and discarded before the type-specific data.
                    if (hederStream.Read(buffer, 0, 4) < 4)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    // Lengths are checked against the bytes left before allocating or seeking, so
                    // an oversized length raises IOException.
                    if (typeSpFsLen > hederStream.Length - hederStream.Position)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    byte[] typeSpFs = new byte[typeSpFsLen];

                    if (hederStream.Read(typeSpFs, 0, (int)typeSpFsLen) < typeSpFsLen)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    if (eccDataLen > hederStream.Length - hederStream.Position)
                    {
                        throw new IOException("ASFオブジェクトサイズが読み込めませんでした。");
                    }

                    // Error-correction data is skipped by moving Position.
                    hederStream.Position += eccDataLen;

                    // Records that don't match continue with the next object, with Position left
                    // after their error-correction data.
                    if (streamType == new Guid("F8699E40-5B4D-11CF-A8FD-00805F5C442B"))
                    {
                        return typeSpFs;
                    }
                }
                else
                {
                    // Other objects are skipped by reading their size minus 24 in chunks of up to
                    // 1024 bytes; for example, a 2100-byte object reads 1024, 1024 and 28.
                    if (objSize < 24)
                    {
                        throw new IOException("ASFヘッダが完全ではありません。");
                    }
                    objSize -= 24;
                    while (objSize > 0)
                    {
                        int read = hederStream.Read(buffer, 0, (int)((ulong)buffer.Length < objSize ? (ulong)buffer.Length : objSize));

                        if (read == 0)
                        {
                            throw new IOException("ASFヘッダが完全ではありません。");
                        }

                        objSize -= (ulong)read;
                    }
                }
            }
            // If no matching stream is found among objectNum objects, the result is null, which
            // InitializeCore reports as an IOException.
            return null;
        }
    }
}
