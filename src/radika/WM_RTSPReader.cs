/*
 * Plays a Windows Media audio stream read over RTSP on a background thread. The constructor opens
 * the RTSPClient and then starts the thread; PlayThreadCore reads RTP packets until Stop is
 * signaled or the client returns null, first enqueuing the ASF header taken from the SDP and then
 * each packet's ASF data. RTSPException from either place is rethrown as AMFReaderException.
 */
using System;
using System.Threading;
using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// WM-RTSP再生プレイヤ
	/// </summary>
	public class WM_RTSPReader : BaseMultiThreadReader
	{
		/// <summary>
		/// 再生リソースを開く。
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="timeoutMilliSeconds">
		/// タイムアウト時間(ミリ秒)。
		/// Timeout.Infiniteを指定を指定すると無限にタイムアウトしません。
		/// </param>
		public WM_RTSPReader(string url,int timeoutMilliSeconds)
		{
			try{
				// Opening failures surface as AMFReaderException instead of RTSPException.
				_client = new RTSPClient(url, RTSPClient.RTSPMode.Audio, timeoutMilliSeconds);
			}catch(RTSPException ex){
				throw new AMFReaderException(ex);
			}
			// The thread starts only after _client exists, since PlayThreadCore reads from it.
			this.StartThread();
		}
		/// <summary>
		/// 破棄
		/// </summary>
		public override void Dispose()
		{
			// The base Dispose(1000) overload runs before _client is disposed, and base.Dispose
			// runs last.
			this.Dispose(1000);
			_client.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// スレッドのメイン処理
		/// </summary>
		protected override void PlayThreadCore()
		{
			try{

				uint startTimeStamp = 0;

				int timePoint=0;

				byte[] headers = null;
				// WaitOne(0) polls Stop without blocking, so the loop checks it once per packet.
				while(!Stop.WaitOne(0))
				{
					RTSPClient.RTPPacket p = _client.ReadPacket();
					if(p == null){
						// 終了
						break;
					}

					// ＷＭＡヘッダ情報の読み取り
					if(headers == null)
					{
						// WMA
						foreach(RTSPClient.SDP sdp in _client.SDPList)
						{
							// Only 'a' attributes with this prefix carry the header, as base64
							// after the prefix; a later match overwrites an earlier one.
							switch(sdp.Name)
							{
								case 'a':
									if(sdp.Value.StartsWith("pgmpu:data:application/vnd.ms.wms-hdr.asfv1;base64,"))
									{
										// asfヘッダポートをヘッドの情報を取得
										string sdpData = sdp.Value.Substring("pgmpu:data:application/vnd.ms.wms-hdr.asfv1;base64,".Length);
										try{
											// Malformed base64 is rethrown as AMFReaderException.
											headers = System.Convert.FromBase64String(sdpData);
										}catch(Exception ex){
											throw new AMFReaderException(ex);
										}
									}
									break;
							}
						}
						// WINDOWS MEDIA SERVERのSDP拡張が符合しない
						if(headers == null)
						{
							throw new AMFReaderException("WM-RTSPではありません。");
						}
						if (headers.Length == 0)
							throw new AMFReaderException("asfヘッダー取得に失敗しました。");

						// The header goes out with a leading 0x00 byte and a final Enqueue
						// argument of true, while data packets get a 0x01 marker byte and false.
						byte[] newHeader = new byte[headers.Length + 1];
						newHeader[0] = 0x00;		// WMA
						Array.Copy(headers, 0, newHeader, 1, headers.Length);
						Enqueue(0x0F, 44100, 16, 2, newHeader, 0, newHeader.Length, 0, true);		// UC4...

						// The first packet's timestamp is the baseline for timePoint.
						startTimeStamp = p.TimeStamp;
					}

					// WMAの再生
					{
						// Data starts after a 4-byte prefix plus 4 more bytes for each of the
						// 0x20, 0x10 and 0x08 flags set in the first byte; e.g. flags 0x28 give
						// 12. A packet too short for its flags is skipped.
						int pos = 4;
						if (p.Payload.Length >= pos)
						{
							bool vDevData = (p.Payload[0] & 0x20) > 0;
							bool cXwavaOnly = (p.Payload[0] & 0x10) > 0;
							bool vOpaqueData = (p.Payload[0] & 0x08) > 0;

							// 後続データ吸い取り
							if (vDevData)
							{
								// vDevDataLength
								if (p.Payload.Length < pos + 4)
									continue;
								pos += 4;
							}
							if (cXwavaOnly)
							{
								// dumpy32
								if (p.Payload.Length < pos + 4)
									continue;
								pos += 4;
							}
							if (vOpaqueData)
							{
								// dumpyOpaqueDataLength
								if (p.Payload.Length < pos + 4)
									continue;
								pos += 4;
							}
							// asf分の始め位置確定
							pos--;

							// iec61937
							// UC4などはMarkerが入ってないとだめ
							// UC4の場合mFQはPayloadのmFQしかMarkerにいれられない（16bit）
							// IEC61937
							p.Payload[pos] = 0x01;

							// pos was moved back one byte and that byte overwritten with 0x01, so
							// with flags 0x28 the enqueued slice starts at index 11 with the
							// marker.
							Enqueue(0x0F, 44100, 16, 2, p.Payload, pos, p.Payload.Length - pos, timePoint, false);

							if (p.TimeStamp < startTimeStamp)
							{
								// 巻き戻った場合（紹介するわなぁ……………………）
								timePoint = (int)(p.TimeStamp + ((-1) - startTimeStamp));
							}
							else
							{
								timePoint = (int)(p.TimeStamp - startTimeStamp);
							}

							// startTimeStamp moves to each packet, so timePoint is the gap to the
							// previous one; because Enqueue runs first, timestamps 1000, 1500,
							// 2100 enqueue 0, 0 and 500.
							startTimeStamp = p.TimeStamp;
						}
					}
				}
			}catch(RTSPException ex)
			{
				// Read failures inside the thread are rethrown as AMFReaderException.
				throw new AMFReaderException(ex);
			}
		}

		/// <summary>
		/// RTSPクライアント
		/// </summary>
		private RTSPClient _client;
	}
}
