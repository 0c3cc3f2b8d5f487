/*
 * Finds the NHK stream URL for one station by downloading config.xml and picking among the
 * matching stream entries; once found, the result is cached so later calls return it without
 * network access. Each pass of the lookup loop polls the Stop handle, and the loop returns null
 * when stopped or when GetResponseText yields null. Network and I/O errors are retried until three
 * have occurred or the timeout, measured from the first attempt, has passed, whichever comes
 * first. XML errors, and a config with no matching URL, fail at once with AMFReaderException.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.IO;
using System.Xml;

namespace radika
{
    public class NHKHttpStreamingReader : BaseHttpStreamingReader
    {
        /// <summary>
        /// Cached once found; null or empty means the next call fetches config.xml again.
        /// </summary>
        private string _playListURL;
        private string _id;

        public NHKHttpStreamingReader(string id, int timeoutMilliSeconds)
            : base(timeoutMilliSeconds, false)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }
            // Lowercased before the key comparison, so "R1" is looked up as "url_stream_r1".
            _id = id.ToLower();
            StartThread();
        }

        protected override string CreatePlayListURL()
        {
            if (!string.IsNullOrEmpty(_playListURL))
            {
                return _playListURL;
            }
            DateTime time = DateTime.Now;
            int errorCount = 0;
            // Declared outside the retry loop, so URLs gathered before a failed pass stay in the
            // list for the next pass.
            List<string> url_streams = new List<string>();
            while (true)
            {
                // The 1 ms wait makes each pass a quick check for a stop request rather than a
                // real delay.
                if (Stop.WaitOne(1))
                {
                    return null;
                }
                try
                {
                    // PlayListURLを取得
		            var conf = (HttpWebRequest)HttpWebRequest.Create("http://www5.nhk.or.jp/netradio/app/config.xml");
                    string xmlText = GetResponseText(conf, "config.xml", Encoding.UTF8);
                    if (xmlText == null)
                    {
                        return null;
                    }
                    if (string.IsNullOrEmpty(xmlText))//ネットワークが死んでいるとき
                    {
                        throw new AMFReaderException("config.xmlが取得できませんでした。");
                    }

                    // config.xmlを解析する
                    using (XmlTextReader reader = new XmlTextReader(new StringReader(xmlText)))
                    {
                        // Holds the key of the latest config element; each following value element
                        // is judged against it.
                        string key = null;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "config":
                                        key = reader.GetAttribute("key");
                                        break;
                                    case "value":
                                        {
                                            string url = reader.GetAttribute("text");
                                            if (key == "url_stream_" + _id
                                                && url.StartsWith("http://"))
                                            {
                                                url_streams.Add(url);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    if (url_streams.Count > 0)
                    {
                        // Picks one candidate at random; with three URLs, Next() % 3 selects index
                        // 0, 1 or 2.
                        _playListURL = url_streams[new Random().Next() % url_streams.Count];
                        return _playListURL;
                    }
                    //PlayListURLが取得できなければ例外
                    throw new AMFReaderException("PlayListURLの取得に失敗しました。");
                }
                catch (WebException ex)
                {
                    errorCount++;
                    // Gives up once the time since the first attempt exceeds the timeout; for
                    // example, with 10000 ms a failure 11 s in throws even if it is the first
                    // error.
                    if (time.AddMilliseconds(TimeoutMilliSeconds) < DateTime.Now)
                    {
                        throw new AMFReaderException("PlayListURLの取得に失敗しました。", ex);
                    }
                    else if (errorCount >= 3)
                    {
                        throw new AMFReaderException("PlayListURLの取得に失敗しました。", ex);
                    }
                }
                catch (IOException ex)
                {
                    errorCount++;
                    if (time.AddMilliseconds(TimeoutMilliSeconds) < DateTime.Now)
                    {
                        throw new AMFReaderException("PlayListURLの取得に失敗しました。", ex);
                    }
                    else if (errorCount >= 3)
                    {
                        throw new AMFReaderException("PlayListURLの取得に失敗しました。", ex);
                    }
                }
                catch (XmlException ex)
                {
                    // Malformed XML is not retried, unlike network and I/O errors.
                    throw new AMFReaderException("PlayListURLの取得に失敗しました。", ex);
                }
            }
        }
    }
}
