/*
 * Carries RTMP traffic over HTTP POST requests by overriding the connect, send and receive hooks
 * of BaseRMTPClient. Connect asks the server for an address and a session id, which every later
 * request path uses. Each send posts to /send/ and reads only the response header and its first
 * body byte; the rest of the body stays on the socket, counted by _contentsLength and _readSize.
 * Receives read that remainder, or poll /idle/ when none is left. Before the next send, any unread
 * remainder is moved into _tempRecvBuff, and the next receive serves it first. Both send paths
 * share the one _sendCount sequence.
 */
using System;
using System.Text;
using System.Net.Sockets;

using DorteRa.Core;

namespace radika
{
    /// <summary>
    /// RMTPTクライアントのプロトコル別実装クラス
    /// </summary>
    public class RTMPTClient : BaseRMTPClient
    {
        /// <summary>
        /// プロトコル名
        /// </summary>
        protected override string Protocol
        {
            get { return "rtmpt"; }
        }
    
        /// <summary>
        /// テンポラリ受信バッファ
        /// </summary>
        private RingBuffer<byte> _tempRecvBuff = new RingBuffer<byte>(1);
        
        /// <summary>
        /// 送信カウンタ
        /// </summary>
        private int _sendCount = 0;

        /// <summary>
        /// ID
        /// </summary>
        private string _id = null;

        /// <summary>
        /// IP
        /// </summary>
        private string _ip = null;

        /// <summary>
        /// コンテンツの長さ
        /// </summary>
        private int _contentsLength = 0;

        /// <summary>
        /// 読み込みサイズ
        /// </summary>
        private int _readSize = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="swfUrl">SWFのURL</param>
        /// <param name="pageUrl">ページのURL</param>
        /// <param name="streamName">ストリーム名</param>
        /// <param name="args">引数</param>
        /// <param name="timeout">タイムアウト</param>
        public RTMPTClient(string url, string swfUrl, string pageUrl, string streamName, string[] args, int timeout)
            : base(url, swfUrl, pageUrl, streamName, args, timeout)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="uri">URI</param>
        /// <param name="swfUrl">SWFのURL</param>
        /// <param name="pageUrl">ページのURL</param>
        /// <param name="streamName">ストリーム名</param>
        /// <param name="args">引数</param>
        /// <param name="timeout">タイムアウト</param>
        public RTMPTClient(Uri uri, string swfUrl, string pageUrl, string streamName, string[] args, int timeout)
            : base(uri, swfUrl, pageUrl, streamName, args, timeout)
        {
        }

        /// <summary>
        /// POSTメソッドでリクエストを送る。
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="host">ホスト名</param>
        /// <param name="port">ポート番号</param>
        /// <param name="contentLength">コンテンツ長</param>
        protected void Post_HTTPMethod(string path, string host, int port, int contentLength) 
        {
            // Encoding.Default is the system ANSI code page; the header text is ASCII, so its
            // bytes come out the same.
            System.Text.Encoding encoding = System.Text.Encoding.Default;
            // Content-Length must match the body the caller sends next, and Keep-Alive lets the
            // same socket carry every request.
            Send(encoding.GetBytes("POST " + path + " HTTP/1.1\r\n"
                    + "Content-Type: application/x-fcs\r\n" + "User-Agent: Shockwave Flash\r\n"
                    + "Host: " + host + ":" + port + "\r\n" + "Content-Length: " + contentLength + "\r\n"
                    + "Connection: Keep-Alive\r\n" + "Cache-Control: no-cache\r\n\r\n"));
        }

        /// <summary>
        /// POSTメソッドでリクエストを送る。
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="index">データのインデックス</param>
        /// <param name="size">データのサイズ</param>
        /// <param name="path">パス</param>
        /// <param name="host">ホスト名</param>
        /// <param name="port">ポート番号</param>
        protected void Post_HTTPMethod(byte[] data, int index, int size, string path, string host, int port)
        {
            // The header goes first with size as its Content-Length, then exactly that many body
            // bytes.
            Post_HTTPMethod(path, host, port, size);
            Send(data, index, size);
        }

        /// <summary>
        /// HTTPレスポンス受信
        /// </summary>
        /// <param name="readBody">ボデーデータを読み込むかどうか</param>
        /// <returns>HttpResponse</returns>
        protected HttpResponse Recve_HTTPResponse(bool readBody)
        {
            // With readBody false, the body stays on the socket to be consumed by Recv and counted
            // through _readSize.
            return new HttpResponse(this._socket, readBody);
        }

        /// <summary>
        /// 送信ラップ
        /// </summary>
        /// <param name="buff">バッファ</param>
        /// <param name="offset">送信位置オフセット</param>
        /// <param name="size">送信サイズ</param>
        protected override void SendWrap(byte[] buff, int offset, int size)
        {
            // The previous response body still has unread bytes; they must leave the socket before
            // the next response arrives, or they would be read as part of it.
            if (_readSize < _contentsLength)
            {
                byte[] tmp = new byte[_contentsLength - _readSize];
                Recv(tmp, 0, tmp.Length);
                _readSize += tmp.Length;
                _recvSize += tmp.Length;

                if (_tempRecvBuff.WritableSize < tmp.Length)
                {
                    // When the bytes do not fit, the buffer is rebuilt at exactly the needed size:
                    // 2 bytes waiting plus 3 new gives capacity 5, the old 2 copied first to keep
                    // their order.
                    RingBuffer<byte> bak = new RingBuffer<byte>(tmp.Length + (int)_tempRecvBuff.ReadableSize);
                    bak.Write(_tempRecvBuff, (int)_tempRecvBuff.ReadableSize);
                    _tempRecvBuff = bak;
                }

                _tempRecvBuff.Write(tmp, 0, (uint)tmp.Length);
            }            

            // The path carries the session id and a counter; with id abc and counter 7 it is
            // /send/abc/7, and the counter then becomes 8.
            Post_HTTPMethod(buff, offset, size, "/send/" + _id + "/" + _sendCount++, this._ip, this.Port);
            HttpResponse res = Recve_HTTPResponse(false);

            // At least one body byte is required, because the first byte is consumed just below.
            if (res.SecondWord != "200" || res.ContentsLength < 1)
            {
                throw new AMFReaderException(res.ToString());
            }

            // The first body byte is discarded here; in RecvWrap the same byte is used as a wait
            // time.
            RecvByte();
            // For a response with Content-Length 5, one byte is consumed, so 4 remain to be read.
            _contentsLength = res.ContentsLength - 1;
            _readSize = 0;
        }

        /// <summary>
        /// 受信ラップ
        /// </summary>
        /// <param name="buff">バッファ</param>
        /// <param name="offset">受信位置オフセット</param>
        /// <param name="size">受信サイズ</param>
        protected override void RecvWrap(byte[] buff, int offset, int size)
        {
           // Buffered bytes drained before a send come first, so the data keeps its order; when
           // they cover the whole request, nothing is read from the socket.
           if (_tempRecvBuff.ReadableSize > 0)
           {
               int tempRedaSize = (int)_tempRecvBuff.Read(buff, (uint)offset, (uint)size);
               offset += tempRedaSize;
               size -= tempRedaSize;

               if (size == 0)
               {
                   return;
               }
           }

            long timeuotStartTime = 0;
            byte backoffTime = 0;
            // Loops while the current response body is used up, polling the server until a
            // response carries data.
            while (_readSize >= _contentsLength)
            {
                if (backoffTime != 0)
                {
                    System.Threading.Thread.Sleep(backoffTime);
                }

                // The timeout clock starts only once the server's wait value reaches 33, so short
                // waits never count toward the timeout; a TimeuotMilliSeconds of 0 turns the
                // timeout off.
                if (backoffTime >= 33)
                {
                    if (timeuotStartTime == 0)
                    {
                        timeuotStartTime = Environment.TickCount;
                    }

                    if (TimeuotMilliSeconds != 0
                        && Environment.TickCount - timeuotStartTime > TimeuotMilliSeconds)
                    {
                        // 10060 is the Winsock connection-timed-out error code.
                        throw new SocketException(10060);
                    }
                }

                // An idle poll posts a single zero byte and advances the same counter used by
                // sends.
                Post_HTTPMethod(new byte[] { 0 }, 0, 1,
                        "/idle/" + _id + "/" + _sendCount++, this._ip, this.Port);
                HttpResponse response = Recve_HTTPResponse(false);

                if (response.SecondWord != "200" || response.ContentsLength < 1)
                {
                    throw new AMFReaderException(response.ToString());
                }

                // The server's first body byte becomes the sleep in milliseconds before the next
                // poll, if that poll's body is empty too.
                backoffTime = RecvByte();
                _contentsLength = response.ContentsLength - 1;
                _readSize = 0;
            }
            // The read is counted against the current response body and the running total for
            // acknowledgements.
            Recv(buff, offset, size);
            _readSize += size;
            _recvSize += size;

            // An acknowledgement is sent only at a response boundary; with _clientBW 1000 and 500
            // bytes last acknowledged, it goes once _recvSize passes 1000.
            if (_readSize >= _contentsLength && _recvSize > _bytesReceivedSize + _clientBW / 2)
            {
                this.Send_BytesReceived();
            }
        }

        /// <summary>
        /// コネクト
        /// </summary>
        protected override void Connect() 
        {
            try
            {
                // The first request goes to the configured Host; the response body names the
                // address used for all later requests.
                this.Post_HTTPMethod(new byte[] { 0 }, 0, 1, "/fcs/ident2", Host, this.Port);
                HttpResponse response = Recve_HTTPResponse(true);

                if (response.SecondWord != "200")
                {
                    throw new AMFReaderException(response.ToString());
                }

                _ip = response.ToBodyString();

                Post_HTTPMethod(new byte[] { 0 }, 0, 1, "/open/1", _ip, this.Port);
                response = Recve_HTTPResponse(true);

                if (response.SecondWord != "200")
                {
                    throw new AMFReaderException(response.ToString());
                }
                // Whitespace is trimmed because the id is embedded in every later request path.
                _id = response.ToBodyString().Trim();
            }
            catch (SocketException e)
            {
                // Failures are stored in Error instead of thrown, and base.Connect still runs
                // afterwards.
                this.Error = new AMFReaderException(e);
            }
            catch (Exception e)
            {
                this.Error = new AMFReaderException(e);
            }

            base.Connect();
        }

    }
}
