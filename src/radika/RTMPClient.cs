/*
 * Selects the plain "rtmp" protocol for the shared client base, counts received bytes and sends a
 * bytes-received acknowledgement once enough data has arrived.
 */
using System;

namespace radika
{
    class RTMPClient:BaseRMTPClient
    {
        protected override string Protocol { get { return "rtmp"; } }

        public RTMPClient(string url,
            string swfUrl, string pageUrl, string streamName, string[] args, int timeout)
            : base(url, swfUrl, pageUrl, streamName, args, timeout)
        {
        }
        public RTMPClient(Uri uri,
            string swfUrl, string pageUrl, string streamName, string[] args, int timeout)
            : base(uri, swfUrl, pageUrl, streamName, args, timeout)
        {
        }


        protected override void RecvWrap(byte[] buff, int offset, int size)
        {
            Recv(buff, offset, size);
            _recvSize += size;
            // An acknowledgement is sent once the total received passes the last acknowledged size
            // by more than half the client bandwidth. For example, with a bandwidth of 2,500,000
            // and 0 acknowledged, it is sent after more than 1,250,000 bytes.
            if (_recvSize > _bytesReceivedSize + _clientBW / 2)
            {
                Send_BytesReceived();
            }
        }

        protected override void SendWrap(byte[] buff, int offset, int size)
        {
            Send(buff, offset, size);
        }

    }
}
