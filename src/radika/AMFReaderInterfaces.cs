using System;
using DorteRa.Core;

namespace radika
{
    /// <summary>
    /// AMFパケットを読み出すリーダー
    /// </summary>
    public interface IAMFReader : IDisposable
    {
        /// <summary>
        /// 次のパケットが来るまで待って返す。ストリームが終わったらnull。
        /// 失敗したときはAMFReaderException。別スレッドからDisposeすると待機が解ける。
        /// </summary>
        AMFPacket ReadPacket();

        /// <summary>
        /// 受信速度(Bytes/sec)
        /// </summary>
        int ByteSpeed { get; }

        /// <summary>
        /// Disposeされていればtrue
        /// </summary>
        bool Disposed { get; }
    }

    /// <summary>
    /// 接続数の上限で、後から来た接続のために切断できるリーダー
    /// </summary>
    public interface IAMFReader_ConnectionControllable : IAMFReader
    {
        /// <summary>
        /// 接続数の上限のため切断する。以後のReadPacketはAMFReaderMaxConnectionExceptionで終わる
        /// </summary>
        void MaxConnectionCancel(PriorityMode priorityMode);
    }

    /// <summary>
    /// リーダーの失敗
    /// </summary>
    public class AMFReaderException : CheckedException
    {
        /// <summary>
        /// Failure of the reader itself, such as a protocol or server error.
        /// </summary>
        public AMFReaderException(string mss)
            : base(mss)
        {
        }
        /// <summary>
        /// Wraps a socket or I/O exception so that callers catch only AMFReaderException.
        /// </summary>
        public AMFReaderException(Exception err)
            : base(err)
        {
        }
        public AMFReaderException(string mss, Exception err)
            : base(mss, err)
        {
        }
    }

    /// <summary>
    /// 接続数の上限に達した(または上限のため切断された)。PriorityModeはその時のモード
    /// </summary>
    public class AMFReaderMaxConnectionException : AMFReaderException
    {
        /// <summary>
        /// The mode in effect when the limit was hit, so that the caller can tell which priority
        /// rule cut the connection.
        /// </summary>
        public PriorityMode PriorityMode { get; private set; }

        public AMFReaderMaxConnectionException(string mss, PriorityMode priorityMode)
            : base(mss)
        {
            PriorityMode = priorityMode;
        }
    }
}
