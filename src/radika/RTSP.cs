/*
 * Plays an RTSP stream over one TCP control connection and turns the incoming RTP data into packet
 * objects for a consumer. The constructor checks its arguments, connects, and starts a worker
 * thread; ReadPacket then blocks on a queue that the thread fills. On the thread the order is
 * fixed: DESCRIBE reads the SDP to find the control URLs, SETUP is sent once per requested medium
 * and fixes the session and transport, and PLAY starts the receive loop. The loop reads
 * TCP-interleaved frames or UDP datagrams, whichever the server's Transport reply chose, and sends
 * GET_PARAMETER whenever _timeuot seconds pass. When the thread ends it stores any failure in
 * _err, disposes, and releases the queue so that ReadPacket returns or rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using DorteRa.Core;
using System.Threading;
using System.IO;
using System.Net;

namespace radika {
    /// <summary>
    /// Thrown for protocol failures; PlayThread also wraps IO and socket errors in this type before
    /// storing them.
    /// </summary>
    public class RTSPException : CheckedException {
        public RTSPException(string mss) : base(mss) { }
        public RTSPException(Exception err) : base(err) { }
        public RTSPException(string mss, Exception err) : base(mss, err) { }
    }

    public class RTSPClient : IDisposable {
        /// <summary>
        /// Full is Audio and Video together; the constructor rejects any value with neither bit
        /// set, such as Non.
        /// </summary>
        [Flags]
        public enum RTSPMode { Non = 0, Audio = 0x01, Video = 0x02, Full = 0x03 };
        private RTSPMode _mode;

        /// <summary>
        /// Written by the worker thread when it fails and rethrown by ReadPacket once the queue
        /// yields null.
        /// </summary>
        private Exception _err;
        private string _url;
        private TcpClient _socket;
        public WaitHandle Stop { get { return this._stop; } }
        private NetworkStream _stream;
        private int _port;
        private Thread _thread;

        /// <summary>
        /// The single handoff point between the worker thread, which enqueues, and ReadPacket,
        /// which dequeues.
        /// </summary>
        private BlockingQueue<RTPPacket> _packets = new BlockingQueue<RTPPacket>();
        /// <summary>
        /// Sum of sequence-number gaps over every channel, kept by AddRTPPacket.
        /// </summary>
        public int LostCount { get; private set; }
        public List<SDP> SDPList { get; private set; }

        /// <summary>
        /// Taken from the DESCRIBE response; SETUP sends it back under the X_Playlist_Gen_Id header
        /// and PLAY sends it as X-Playlist-Seek-Id.
        /// </summary>
        private string _x_Playlist_Gen_Id;

        /// <summary>
        /// Starts as the request URL and may be replaced by a session-level control attribute in
        /// DESCRIBE; SETUP appends the per-medium control to it, while PLAY and GET_PARAMETER use
        /// it as is.
        /// </summary>
        private string _controlURL;
        private string _control_audio;
        private string _control_video;

        private ManualResetEvent _stop = new ManualResetEvent(false);

        /// <summary>
        /// The first ';' part of the Session header from SETUP, repeated on every later request.
        /// </summary>
        private string _session;
        /// <summary>
        /// Incremented after each request is built, so requests carry 1, 2, 3 and so on.
        /// </summary>
        private int _cseq = 1;
        /// <summary>
        /// Keepalive interval in seconds: 60 unless a SETUP reply's Session header carries
        /// timeout=.
        /// </summary>
        private int _timeuot = 60;
        /// <summary>
        /// Set by the last interleaved= or client_port= parameter in a SETUP reply; it decides
        /// whether RecvPacket reads over TCP or UDP.
        /// </summary>
        private bool _interleaved = true;
        /// <summary>
        /// When a Transport reply names a source, UDP datagrams from any other address are dropped.
        /// </summary>
        IPAddress _source;

        private List<RTSPChannel> _channelList = new List<RTSPChannel>();

        /// <summary>
        /// Becomes true once the worker thread has finished, by error or by stop.
        /// </summary>
        public bool Disposed {
            get {
                return !(_thread.IsAlive);
            }
        }

        /// <summary>
        /// Uses a 10000 ms send and receive timeout.
        /// </summary>
        public RTSPClient(string url, RTSPMode mode)
            : this(url, mode, 10000) {
        }

        /// <summary>
        /// 52168 is the first local UDP port: audio offers 52168-52169 and video 52170-52171.
        /// </summary>
        public RTSPClient(string url, RTSPMode mode, int timeoutMilliSeconds)
            : this(url, mode, timeoutMilliSeconds, 52168) {
        }

        public RTSPClient(string url, RTSPMode mode, int timeoutMilliSeconds, int port) {
            // Mode is checked first, so an empty url with a bad mode reports the mode.
            if ((mode & (RTSPMode.Audio | RTSPMode.Video)) == 0) throw new ArgumentNullException("mode");
            if (String.IsNullOrEmpty(url)) { throw new ArgumentNullException("url"); }

            _controlURL = _url = url;
            _port = port;
            _mode = mode;

            // A malformed URL throws here, before any connection is made.
            var uri = new Uri(_url);

            var protocol = uri.Scheme != null ? uri.Scheme.ToLower() : "";
            switch (protocol) {
                case "rtsp":
                    break;
                default:
                    throw new ArgumentException(String.Format("非対応のProtocolです。  {0}", uri.Scheme));
            }

            // Uri gives -1 for a port that the rtsp scheme does not specify, so the default RTSP
            // port 554 is used then.
            _socket = OpenConnectSocket(uri.Host, (uri.Port < 0) ? 554 : uri.Port, timeoutMilliSeconds);
            _stream = _socket.GetStream();

            // Everything after connecting runs on this thread, so later failures reach the caller
            // only through ReadPacket.
            _thread = new Thread(PlayThread);
            _thread.Start();

        }

        /// <summary>
        /// Waits without a time limit; a null packet with a stored error becomes a throw, and a
        /// null without one is returned as the end of the stream.
        /// </summary>
        public RTPPacket ReadPacket() {
            var packet = _packets.Dequeue(-1);

            if (packet == null) {
                if (_err != null) {
                    throw _err;
                }
            }
            return packet;
        }

        private void PlayThread() {
            try {

                // DESCRIBE must come first, because SETUP needs the control names it fills in and
                // the session from the first SETUP is reused by the second.
                DESCRIBE();
                {
                    string ssrc; 
                    int rtpch, rtcpch;

                    if ((_mode & RTSPMode.Audio) != 0) {
                        // Audio requests interleaved channels 0-1 and ports _port.._port+1. The
                        // channel or port numbers stored are the ones the server answered with,
                        // not the ones requested.
                        this.SETUP(_control_audio, 0, this._port, out ssrc, out rtpch, out rtcpch);
                        this._channelList.Add(new RTSPChannel { Mode = RTSPMode.Audio, SSRC = ssrc, RTPChannel = rtpch, RTCPChannel = rtcpch });
                    }

                    if ((_mode & RTSPMode.Video) != 0) {
                        // Video requests channels 2-3 and ports _port+2.._port+3, so both media
                        // can run on one connection.
                        this.SETUP(_control_video, 2, this._port + 2, out ssrc, out rtpch, out rtcpch);
                        this._channelList.Add(new RTSPChannel { Mode = RTSPMode.Video, SSRC = ssrc, RTPChannel = rtpch, RTCPChannel = rtcpch });
                    }
                }

                RecvPacket();

            } catch (IOException err) {
                // Only IO, socket and RTSP exceptions are recorded here; the finally block runs
                // for any exception.
                _err = new RTSPException(err);
            } catch (SocketException err) {
                _err = new RTSPException(err);
            } catch (RTSPException err) {
                _err = err;
            } finally {
                // Dispose runs on this same thread here, so it skips its joins; WaitRead false
                // then wakes a ReadPacket that is blocked on an empty queue.
                this.Dispose();
                _packets.WaitRead = false;
            }

        }


        private void DESCRIBE() {
            var http = new StringBuilder();
            http.AppendLine("DESCRIBE " + this._url + " RTSP/1.0");
            http.AppendLine("User-Agent: test");
            http.AppendLine("Accept: application/sdp");
            http.AppendLine("CSeq: " + this._cseq++);
            http.AppendLine("");

            Send(this._stream, http.ToString());

            var response = new RTSPHeader(this._stream);

            // Any status outside 200-299 aborts the session through PlayThread.
            if (response.Response < 200 || response.Response >= 300) {
                throw new RTSPException("RTSPエラー" + response.Response);
            }

            var SDPList = new List<SDP>();
            {
                var sdptext = response.ToBodyString();

                // The body is parsed only if it starts with "v=0"; otherwise SDPList stays empty
                // and the media checks below throw.
                if (sdptext.StartsWith("v=0")) {

                    foreach (var item in sdptext.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                        // Each "x=value" line becomes one entry: "m=audio 0 RTP/AVP 96" gives Name
                        // 'm' and Value "audio 0 RTP/AVP 96"; shorter or malformed lines are
                        // skipped.
                        if (item.Length >= 3 && item[1] == '=') {
                            SDPList.Add(new SDP { Name = item[0], Value = item.Substring(2) });
                        }
                    }

                }

                this.SDPList = SDPList;
            }

            if (response.Heder.ContainsKey("X-Playlist-Gen-Id")) {
                _x_Playlist_Gen_Id = response.Heder["X-Playlist-Gen-Id"];
            }

            {
                // m holds the most recent media line, so an 'a' line is tied to the m= line above
                // it, and while m is empty it is session level.
                string m = "";
                foreach (var item in SDPList) {

                    switch (item.Name) {
                        case 'a':

                            if (String.IsNullOrEmpty(m)) {
                                if (item.Value.StartsWith("control:rtsp:")) {
                                    var path = item.Value.Substring(8);
                                    if (path != "*") {
                                        _controlURL = path;
                                    }
                                }
                            }

                            if (m.StartsWith("audio") && item.Value.StartsWith("control:")) {
                                // For example "control:trackID=1" under an m=audio line stores
                                // "trackID=1"; a later control for the same medium overwrites the
                                // earlier one.
                                this._control_audio = item.Value.Substring(8);
                            }

                            if (m.StartsWith("video") && item.Value.StartsWith("control:")) {
                                this._control_video = item.Value.Substring(8);
                            }

                            break;

                        case 'm':
                            m = item.Value;

                            break;
                    }
                }

                // Only the requested media must be present; an unrequested medium may lack a
                // control.
                if ((_mode & RTSPMode.Audio) != 0 && String.IsNullOrEmpty(_control_audio)) {
                    throw new RTSPException("audioが存在しませんでした。");
                }

                if ((_mode & RTSPMode.Video) != 0 && String.IsNullOrEmpty(_control_video)) {
                    throw new RTSPException("videoが存在しませんでした。");
                }

            }
        }

        /// <summary>
        /// Returns the channel or port pair and the SSRC that the server assigned; it throws unless
        /// all three are found.
        /// </summary>
        private void SETUP(string control, int tcpch, int port, out string ssrc, out int rtpChannel, out int rtcpChannel) {
            ssrc = null;
            rtcpChannel = -1;
            rtpChannel = -1;

            var http = new StringBuilder();
            http.AppendLine("SETUP " + this._controlURL + (this._controlURL.EndsWith("/") ? "" : "/") + control + " RTSP/1.0");
            http.AppendLine("CSeq: " + this._cseq++);
            if (!String.IsNullOrEmpty(_x_Playlist_Gen_Id)) {
                http.AppendLine("X_Playlist_Gen_Id: " + _x_Playlist_Gen_Id);
            }
            if (!String.IsNullOrEmpty(_session)) {
                http.AppendLine("Session: " + this._session);
            }
            // TCP interleaving is offered first, with UDP as the alternative: tcpch 0 and port
            // 52168 give "interleaved=0-1" and "client_port=52168-52169".
            http.Append("Transport: RTP/AVP/TCP;unicast;interleaved=" + tcpch + "-" + (tcpch + 1) + ";mode=PLAY");
            http.Append(",RTP/AVP;unicast;mode=play;client_port=" + port + "-" + (port + 1));
            http.AppendLine("");
            http.AppendLine("");

            Send(this._stream, http.ToString());

            var response = new RTSPHeader(this._stream);

            if (response.Response < 200 || response.Response >= 300) {
                throw new RTSPException("RTSPエラー" + response.Response);
            }

            if (!response.Heder.ContainsKey("Session")) {
                throw new RTSPException("｢Session｣が存在しません。");
            }

            // A header of "abc;timeout=30" sets _session to "abc" and _timeuot to 30.
            var session = response.Heder["Session"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (session.Length > 0) {
                this._session = session[0];
            }

            for (int i = 0; i < session.Length; i++) {
                if (session[i].ToLower().StartsWith("timeout=")) {
                    Int32.TryParse(session[i].Substring(8), out this._timeuot);
                    continue;
                }
            }

            if (!response.Heder.ContainsKey("Transport")) {
                throw new RTSPException("｢Transport｣が存在しません。");
            }

            // Both "interleaved=" and "client_port=" are 12 characters long, so Substring(12)
            // works for either; "interleaved=0-1" gives rtp 0 and rtcp 1.
            foreach (var x in response.Heder["Transport"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
                if (x.StartsWith("interleaved=") || x.StartsWith("client_port=")) {
                    this._interleaved = x.StartsWith("interleaved=");

                    var i = x.Substring(12).Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (i.Length > 0) Int32.TryParse(i[0], out rtpChannel);
                    if (i.Length > 1) Int32.TryParse(i[1], out rtcpChannel);
                    continue;
                }
                if (x.StartsWith("ssrc=")) {
                    // Lowercased so that it compares equal to RTPPacket.SSRC, which is also
                    // lowercased.
                    ssrc = x.Substring(5).ToLower();
                    continue;
                }
                if (x.StartsWith("source=")) {
                    IPAddress.TryParse(x.Substring(7), out this._source);
                    continue;
                }
            }

            if (!this._interleaved) {
                if (rtpChannel < 0) throw new RTSPException("rtpポート番号が見つかりませんでした。");
                if (rtcpChannel < 0) throw new RTSPException("rtcpポート番号が見つかりませんでした。");
            } else {
                if (rtpChannel < 0) throw new RTSPException("rtpチャンネル番号が見つかりませんでした。");
                if (rtcpChannel < 0) throw new RTSPException("rtcpチャンネル番号が見つかりませんでした。");
            }

            if (String.IsNullOrEmpty(ssrc)) throw new RTSPException("SSRCが見つかりませんでした。");

            // An SSRC shorter than 4 characters is rejected.
            if (ssrc.Length < 4) {
                throw new RTSPException(String.Format("SSRCが見つかりましたが、不正な値です。{0}", ssrc));
            }

        }


        /// <summary>
        /// Requests playback from the start (npt=0.000-) for the whole session, with no per-track
        /// URL.
        /// </summary>
        private void PLAY() {
            var http = new StringBuilder();
            http.AppendLine("PLAY " + this._controlURL + " RTSP/1.0");
            http.AppendLine("CSeq: " + this._cseq++);
            if (!String.IsNullOrEmpty(_x_Playlist_Gen_Id)) {
                http.AppendLine("X-Playlist-Seek-Id: " + _x_Playlist_Gen_Id);
            }
            http.AppendLine("Session: " + this._session);
            http.AppendLine("Range: npt=0.000-");
            http.AppendLine("");

            Send(this._stream, http.ToString());

            var response = new RTSPHeader(this._stream);

            if (response.Response < 200 || response.Response >= 300) {
                throw new RTSPException("RTSPエラー" + response.Response);
            }
        }

        /// <summary>
        /// Keepalive: the loops pass false, because they read any reply themselves as a non-packet
        /// message on the control stream.
        /// </summary>
        private void GET_PARAMETER(bool checkResponse) {
            var http = new StringBuilder();
            http.AppendLine("GET_PARAMETER " + this._controlURL + " RTSP/1.0");
            http.AppendLine("CSeq: " + this._cseq++);
            http.AppendLine("Session: " + this._session);
            http.AppendLine("");

            Send(this._stream, http.ToString());

            if (checkResponse) {
                var response = new RTSPHeader(this._stream);
                if (response.Response < 200 || response.Response >= 300) {
                    throw new RTSPException("RTSPエラー" + response.Response);
                }
            }
        }

        private void RecvPacket() {
            if (!this._interleaved) {
                RecvUDPPacket();
                return;
            } else {
                RecvTCPPacket();
                return;
            }
        }

        /// <summary>
        /// One UdpClient is bound per RTP port and per RTCP port in _channelList order, so client i
        /// belongs to channel i/2, and even indexes are RTP while odd ones are RTCP.
        /// </summary>
        private void RecvUDPPacket() {
            DateTime t = DateTime.Now;
            var clientList = new List<UdpClient>();

            try {
                foreach (var item in this._channelList) {
                    clientList.Add(new UdpClient(item.RTPChannel));
                    clientList.Add(new UdpClient(item.RTCPChannel));
                }

                // PLAY is sent only after every port is bound, so those ports are already
                // listening when data starts.
                PLAY();

                // Keeps one pending receive per socket; a new BeginReceive is issued only after
                // the previous one has been ended and cleared.
                var task = new IAsyncResult[clientList.Count];
                while (!this.Stop.WaitOne(0)) {
                    if ((DateTime.Now - t).TotalSeconds > this._timeuot) {
                        this.GET_PARAMETER(false);
                        t = DateTime.Now;
                    }

                    // The last handle is Stop, so a Dispose call wakes the wait even when no
                    // datagram arrives.
                    var waitHaundleList = new WaitHandle[clientList.Count + 1];

                    for (int i = 0; i < task.Length; i++) {
                        if (task[i] == null) { task[i] = clientList[i].BeginReceive(null, null); }
                        waitHaundleList[i] = task[i].AsyncWaitHandle;
                    }
                    waitHaundleList[waitHaundleList.Length - 1] = this.Stop;

                    // A 1 ms wait; on timeout the TCP control stream is checked for a server
                    // message, such as the keepalive reply.
                    int index = WaitHandle.WaitAny(waitHaundleList, 1);

                    IPEndPoint endPoint = null;

                    if (index == WaitHandle.WaitTimeout) {
                        if (this._stream.DataAvailable) {
                            var headder = new RTSPHeader(this._stream);
                            // A request from the server ends playback.
                            if (headder.IsRequest) {
                                break;
                            }
                            if (headder.Response < 200 || headder.Response >= 300) {
                                throw new RTSPException("RTSPエラー" + headder.Response);
                            }
                        }

                    } else if (index < clientList.Count) {
                        var ch = this._channelList[index / 2];

                        if (index % 2 == 0) {
                            byte[] buff = clientList[index].EndReceive(task[index], ref endPoint);
                            task[index] = null;

                            // Only datagrams whose SSRC matches the channel, and that come from the
                            // Transport source address when one was given, are queued.
                            if (_source == null || endPoint.Address.Equals(_source)) {
                                var packet = ReadRTP(new MemoryStream(buff), buff.Length, ch.Mode);
                                if (packet.SSRC == ch.SSRC) {
                                    this.AddRTPPacket(packet, ch, true);
                                }
                            }

                        } else {
                            // RTCP datagrams are received only to rearm the socket; their contents
                            // are discarded.
                            clientList[index].EndReceive(task[index], ref endPoint);
                            task[index] = null;
                        }

                    } else {
                        // Index equal to the client count means Stop was signalled.
                        break;

                    }

                }

            } finally {
                // Runs even after an exception, so the bound ports are released.
                foreach (var item in clientList) {
                    item.Close();
                }
            }

        }

        /// <summary>
        /// Interleaved frames start with 0x24 ('$'), then a channel byte and a 16-bit big-endian
        /// length; any other leading byte starts an RTSP message.
        /// </summary>
        private void RecvTCPPacket() {
            DateTime t = DateTime.Now;

            PLAY();

            var stream = new PeakableStream(_stream);


            while (!this.Stop.WaitOne(0)) {
                if ((DateTime.Now - t).TotalSeconds > this._timeuot) {
                    this.GET_PARAMETER(false);
                    t = DateTime.Now;
                }

                // The byte is only peeked, so an RTSP message can still be read from its first
                // byte.
                if (stream.PeakByte() != 0x24) {
                    var headder = new RTSPHeader(stream);

                    if (headder.IsRequest) {
                        break;
                    }

                    if (headder.Response < 200 || headder.Response >= 300) {
                        throw new RTSPException("RTSPエラー" + headder.Response);
                    }

                } else {
                    if (stream.PeakByte() != 0x24) {
                        throw new RTSPException(String.Format("Packet先頭が0x24ではありません。 {0:x}", stream.PeakByte()));
                    }

                    {
                        var buff = new byte[4];

                        Recv(stream, buff, 0, 4);

                        int ch = buff[1];
                        // The length is stored big-endian; reversing it suits BitConverter on
                        // little-endian hosts, so 0x01 0x2C gives 300.
                        uint len = BitConverter.ToUInt16(buff.Skip(2).Take(2).Reverse().Take(2).ToArray(), 0);

                        // Frames on channels that were never set up are consumed and dropped,
                        // which keeps the stream aligned on the next frame.
                        var rch = this._channelList.FirstOrDefault(x => x.RTPChannel == ch || x.RTCPChannel == ch);

                        if (rch != null) {
                            if (rch.RTPChannel == ch) {
                                var packet = ReadRTP(stream, (int)len, rch.Mode);

                                if (rch.SSRC == packet.SSRC) {
                                    this.AddRTPPacket(packet, rch, false);
                                }
                            } else {
                                // An RTCP frame on an interleaved channel ends the session with an
                                // error.
                                throw new RTSPException("TCP/RTCPには現在未対応");
                            }
                        } else {
                            SkipRecv(stream, (int)len);
                        }

                        continue;
                    }
                }

            }

        }
        /// <summary>
        /// Updates the loss counters and queues the packet; packets are queued in arrival order.
        /// </summary>
        protected void AddRTPPacket(RTPPacket packet, RTSPChannel ch, bool sort) {
            RTPPacket pk;
            if (sort) { pk = packet; } else { pk = packet; }


            if (pk != null) {
                if (ch.LastNumber < 0) {
                    ch.LastNumber = pk.Number;
                } else {
                    // When the number goes backwards, as at the wrap from 65535, LastNumber
                    // becomes -1 and the gap is the new number itself: 65535 followed by 2 adds 2.
                    if (pk.Number < ch.LastNumber) { ch.LastNumber = -1; }
                    // A normal gap: 10 followed by 13 adds 2 lost packets.
                    LostCount += pk.Number - ch.LastNumber - 1;
                    ch.LostCount += pk.Number - ch.LastNumber - 1;
                    ch.LastNumber = pk.Number;
                }

                this._packets.Enqueue(pk);
            }
        }


        public void Dispose() {

            // Stop is set first so the loops exit; the short join lets the thread finish before
            // closing the socket breaks any blocked read, and the second join waits until the
            // thread is done.
            this._stop.Set();
            if (this._thread != Thread.CurrentThread) {
                this._thread.Join(1000);
            }
            this._socket.Close();
            if (this._thread != Thread.CurrentThread) {
                this._thread.Join();
            }
        }

        /// <summary>
        /// Reads exactly packetSize bytes: the 12-byte fixed header, 4 bytes per CSRC, and an
        /// optional extension, leaving the rest as payload; version 2 is required and padding is
        /// rejected.
        /// </summary>
        private static RTPPacket ReadRTP(Stream stream, int packetSize, RTSPMode mode) {
            var buff = new byte[256];

            int bufflen = 12;
            if (packetSize < bufflen) {
                throw new RTSPException(String.Format("RTPパケットサイズが不正です。 {0}", packetSize));
            }
            Recv(stream, buff, 0, bufflen);


            int v = (buff[0] & 0xc0) >> 6;
            if (v != 2) {
                throw new RTSPException(String.Format("未対応のRTPパケットヴァージョン = {0}", v));
            }

            bool p = ((buff[0] & 0x20) >> 5) == 1;
            if (p) {
                throw new RTSPException(String.Format("paddingには現在未対応"));
            }

            bool x = ((buff[0] & 0x10) >> 4) == 1;
            int cc = buff[0] & 0x0f;

            bool m = ((buff[1] & 0x80) >> 7) == 1;
            int pt = buff[1] & 0x7f;

            // Bytes 2-3 hold the sequence number and bytes 4-7 the timestamp, both big-endian.
            ushort number = BitConverter.ToUInt16(buff.Skip(2).Take(2).Reverse().Take(2).ToArray(), 0);

            uint timestamp = BitConverter.ToUInt32(buff.Skip(4).Take(4).Reverse().Take(4).ToArray(), 0);
            // The SSRC is kept as hex text: bytes 0A 1B 2C 3D give "0A1B2C3D".
            string ssrc = BitConverter.ToString(buff.Skip(8).Take(4).ToArray()).Replace("-", "");

            for (int i = 0; i < cc; i++) {
                Recv(stream, buff, 0, 4);
            }

            int xsize = 0;
            if (x) {
                // The first 2 bytes are profile data, and the next 2 give the body length in
                // 32-bit words, so a value of 3 skips 12 bytes.
                Recv(stream, buff, 0, 2);
                Recv(stream, buff, 0, 2);
                xsize = BitConverter.ToUInt16(buff.Take(2).Reverse().Take(2).ToArray(), 0) * 4;

                SkipRecv(stream, xsize);
                // The skipped extension counts 4 header bytes plus the body length in bytes.
                xsize += 4;
            }


            // A 172-byte packet with no CSRC and no extension leaves a 160-byte payload; a
            // negative result means the headers claimed more bytes than the packet has.
            packetSize = packetSize - bufflen - 4 * cc - xsize;
            if (packetSize < 0) {
                throw new RTSPException(String.Format("RTPパケットサイズが不正です。 {0}", packetSize));
            }

            var payload = new byte[packetSize];
            Recv(stream, payload, 0, packetSize);

            return new RTPPacket(mode, payload, number, timestamp, ssrc, m, pt);
        }

        private static void Send(Stream stream, string text) {
            // Requests are sent as ASCII.
            var e = Encoding.ASCII;
            var tmp = e.GetBytes(text);
            stream.Write(tmp, 0, tmp.Length);
        }

        private static void Recv(Stream stream, byte[] buff, int offset, int size) {
            // Loops until exactly size bytes are read; a read of 0 means the peer closed, and
            // PlayThread turns the resulting IOException into an RTSPException.
            while (size > 0) {
                var len = stream.Read(buff, offset, size);
                if (len == 0) { throw new IOException("Socketが0を返しました。"); }

                offset += len;
                size -= len;
            }
        }
        private static void SkipRecv(Stream stream, int size) {
            // Discards bytes in chunks of at most 1 KiB so no buffer of the full size is needed.
            var buff = new byte[0x400];
            while (size > 0) {
                var len = stream.Read(buff, 0, size < 0x400 ? size : 0x400);
                if (len == 0) { throw new IOException("Socketが0を返しました。"); }

                size -= len;
            }
        }

        /// <summary>
        /// Only the first resolved IPv4 address is tried, on an IPv4 socket. The timeouts are set after
        /// Connect, so they apply to sends and reads but not to connecting.
        /// </summary>
        private static TcpClient OpenConnectSocket(string host, int port, int timeuotMilliSeconds) {
            TcpClient Client = null;

            try {
                IPAddress ipAddress = null;

                if (!IPAddress.TryParse(host, out ipAddress)) {
                    var ipa = Dns.GetHostAddresses(host);
                    // An IPv4 address is preferred; otherwise the first resolved address is used.
                    ipAddress = ipa.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? ipa[0];
                }

                var endPoint = new IPEndPoint(ipAddress, port);

                Client = new TcpClient(AddressFamily.InterNetwork);
                Client.NoDelay = true;
                Client.Connect(endPoint);
                Client.SendTimeout = timeuotMilliSeconds;
                Client.ReceiveTimeout = timeuotMilliSeconds;
                return Client;

            } catch (SocketException err) {
                // The half-made client is closed before the error is wrapped.
                if (Client != null) { Client.Close(); }
                throw new RTSPException(err);
            }
        }


        /// <summary>
        /// One SDP line: the type letter and the text after '='.
        /// </summary>
        public class SDP {
            public char Name { get; set; }
            public string Value { get; set; }
        }

        public class RTSPHeader : HttpResponse {
            public RTSPHeader(Stream stream)
                : base(stream) {
            }

            /// <summary>
            /// A first line starting with "rtsp", in any case, is what marks a response status line
            /// here.
            /// </summary>
            protected override bool IsResponseHeader(string heder) {
                return heder.ToLower().StartsWith("rtsp");
            }

        }

        /// <summary>
        /// An immutable parsed packet; the SSRC is lowercased so that it matches the value SETUP
        /// stored for the channel.
        /// </summary>
        public class RTPPacket {

            public RTSPMode Mode { get; private set; }
            public UInt16 Number { get; private set; }
            public UInt32 TimeStamp { get; private set; }
            public byte[] Payload { get; private set; }
            public String SSRC { get; private set; }
            public bool Marker { get; private set; }
            public int PayloadType { get; private set; }

            public RTPPacket(RTSPMode mode, byte[] payload, UInt16 num, UInt32 timestamp, string ssrc, bool marker, int payloadType) {
                if (payload == null) throw new ArgumentNullException("payload");
                if (String.IsNullOrEmpty(ssrc)) throw new ArgumentNullException("ssrc");

                this.Mode = mode;
                this.Payload = payload;
                this.Number = num;
                this.TimeStamp = timestamp;
                this.SSRC = ssrc.ToLower();
                this.Marker = marker;
                this.PayloadType = payloadType;

            }

            public override string ToString() {
                var buff = new StringBuilder();

                buff.AppendLine(String.Format("Mode {0}", this.Mode));
                buff.AppendLine(String.Format("Number {0}", this.Number));
                buff.AppendLine(String.Format("TimeStamp {0}", this.TimeStamp));
                buff.AppendLine(String.Format("PayloadLength {0}", this.Payload.Length));
                buff.AppendLine(String.Format("SSRC {0}", this.SSRC));
                buff.AppendLine(String.Format("Marker {0}", this.Marker));
                buff.AppendLine(String.Format("PayloadType {0}", this.PayloadType));

                return buff.ToString();
            }

        }

        /// <summary>
        /// Per-medium state from SETUP, together with the sequence tracking that AddRTPPacket
        /// updates.
        /// </summary>
        public class RTSPChannel {
            public RTSPMode Mode { get; set; }
            public string SSRC { get; set; }
            public int RTPChannel { get; set; }
            public int RTCPChannel { get; set; }
            public int LastNumber { get; set; }
            public int LostCount { get; set; }

            public RTSPChannel() {
                // -1 means no packet has been seen yet, so the first packet never counts as a
                // loss.
                this.LastNumber = -1;
            }
        }


    }
}
