using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using DorteRa.Core.Radio;

namespace radika
{
    /// <summary>
    /// 登録されたラジオ局。Nameで一意(RadikaApp.Stations のキー)。IDはラジコの局ID(ラジコ以外はnull)。
    /// 番組情報はStation(番組表の局)のGeterとOptionで取得する。
    /// </summary>
    public class RadikaStation
    {
        /// <summary>
        /// ラジコの局のフィード。{0}は局ID
        /// </summary>
        public const string FeedURL = "http://radiko.jp/v2/station/feed_PC/{0}.xml";

        /// <summary>
        /// 番組が見つからない・取得に失敗したときに次に取得するまでの間隔
        /// </summary>
        private static readonly TimeSpan _retryInterval = new TimeSpan(0, 1, 0);

        private readonly object _programGuard = new object();
        private RadioProgram _program;
        private bool _fetching;
        private DateTime _nextFetch = DateTime.MinValue;
        private string _programError;

        public string Name { get; private set; }

        public string ID { get; private set; }

        /// <summary>
        /// 番組表の局。GeterPluginID(またはGeter)とOptionで番組情報の取得先を決める
        /// </summary>
        public RadioView.MultiOptionRadioViewStation Station { get; private set; }

        /// <summary>
        /// 局のロゴ画像のファイル。無ければnull
        /// </summary>
        public string ImageFilePath { get; set; }

        public RadikaStation(string name, string id)
        {
            // Name is required because it is the key in the app's station table and the name of
            // the program-table station.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            Name = name;
            ID = id;
            Station = new RadioView.MultiOptionRadioViewStation(name);
            Station.Tag = this;
            Station.PropertyChanged += Station_PropertyChanged;
        }

        /// <summary>
        /// 取得先が変わったら取得済みの番組を捨てる
        /// </summary>
        private void Station_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Geter" || e.PropertyName == "Option")
            {
                // A fetch already in flight is not cancelled. Its result is thrown away when it
                // returns, because the source no longer matches.
                lock (_programGuard)
                {
                    _program = null;
                    _programError = null;
                    _nextFetch = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// 現在放送中の番組。取得済みの番組が終わっていたら裏で取り直し、取れるまではnullを返す(待たない)。
        /// </summary>
        public RadioProgram CurrentRadioProgram
        {
            get
            {
                lock (_programGuard)
                {
                    // A fetch starts only when there is no current program, none is in flight and
                    // the retry time has passed. _nextFetch at MinValue means fetch on the next
                    // read. This getter never waits for the result.
                    if ((_program == null || !_program.IsCurrent) && !_fetching && DateTime.Now >= _nextFetch)
                    {
                        BeginFetchProgram();
                    }
                    if (_program != null && _program.IsCurrent)
                    {
                        return _program;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// 局一覧に出す番組名。取得中やエラーのときはその状態
        /// </summary>
        public string CurrentRadioProgramText
        {
            get
            {
                RadioProgram p = CurrentRadioProgram;
                if (p != null)
                {
                    return p.Title;
                }
                lock (_programGuard)
                {
                    if (_fetching)
                    {
                        return "番組情報を取得中です。";
                    }
                    if (!string.IsNullOrEmpty(_programError))
                    {
                        return _programError;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// ツールチップに出す番組の詳細。番組が無ければnull
        /// </summary>
        public string CurrentRadioProgramInfoText
        {
            get
            {
                return RadioView.CreateProgramToolTipText(CurrentRadioProgram, Station);
            }
        }

        /// <summary>
        /// _programGuardをロックして呼ぶ
        /// </summary>
        private void BeginFetchProgram()
        {
            // Getter and option are captured once so the worker uses one consistent pair and can
            // compare it with the station's values afterwards.
            IRadioProgramGeter geter = Station.Geter;
            string option = Station.Option;
            // With no getter nothing is queued and the error stays null, so the list text is
            // empty. The check repeats after the one-minute interval.
            if (geter == null)
            {
                _program = null;
                _programError = null;
                _nextFetch = DateTime.Now + _retryInterval;
                return;
            }
            _fetching = true;
            ThreadPool.QueueUserWorkItem(delegate
            {
                RadioProgram program = null;
                string error = null;
                try
                {
                    program = geter.GetProgram(option, DateTime.Now);
                    if (program == null)
                    {
                        error = "番組情報がありません。";
                    }
                }
                catch (Exception ex)
                {
                    // プールのスレッドで例外を逃がすとプロセスが終わるので、すべて表示用の文字列にする
                    error = "番組情報を取得できませんでした。" + ex.Message;
                }
                // The result is written under the same lock the getters use, so readers never see
                // a program paired with another fetch's error.
                lock (_programGuard)
                {
                    // _fetching is cleared before the source check. After a discarded result the
                    // next read can then start a fresh fetch, since the property-change handler
                    // already set _nextFetch to MinValue.
                    _fetching = false;
                    // 取得中に取得先が変わっていたら結果を捨てる
                    if (geter != Station.Geter || option != Station.Option)
                    {
                        return;
                    }
                    // After a failure at 12:00:00 the next attempt is allowed from 12:01:00. A
                    // program that is found but already over also waits the minute.
                    _program = program;
                    _programError = error;
                    // 見つかった番組が終わるまでは取り直さない。見つからなければ少し待つ
                    _nextFetch = (program != null && program.IsCurrent) ? DateTime.MinValue : DateTime.Now + _retryInterval;
                }
            });
        }

        /// <summary>
        /// ラジコのフィード(曲やお知らせ)を取得する。新しい項目が先頭。ラジコの局でなければ空。
        /// </summary>
        /// <remarks>
        /// フィードは item 要素の並びで、属性 stamp(日時), type(music など), title, artist, link, id を読む。
        /// title が無い項目は要素のテキストを使う。
        /// </remarks>
        /// <exception cref="RadikaApp.RadikaException">取得に失敗した</exception>
        public RadikoFeedItem[] UpdateFeed(RadikoFeedMode mode)
        {
            // No network access for mode Non or for a station without an ID. The result is an
            // empty array, never null.
            if (mode == RadikoFeedMode.Non || string.IsNullOrEmpty(ID))
            {
                return new RadikoFeedItem[0];
            }
            List<RadikoFeedItem> items = new List<RadikoFeedItem>();
            try
            {
                using (WebClient web = new WebClient())
                using (Stream st = web.OpenRead(string.Format(FeedURL, Uri.EscapeDataString(ID))))
                using (XmlTextReader xml = new XmlTextReader(st))
                {
                    // With no resolver the reader does not fetch external DTDs or entities the
                    // feed refers to.
                    xml.XmlResolver = null;
                    while (xml.Read())
                    {
                        if (xml.NodeType != XmlNodeType.Element || xml.Name != "item")
                        {
                            continue;
                        }
                        string stamp = xml.GetAttribute("stamp");
                        string type = xml.GetAttribute("type");
                        string title = xml.GetAttribute("title");
                        string artist = xml.GetAttribute("artist");
                        string link = xml.GetAttribute("link");
                        string id = xml.GetAttribute("id");
                        // ReadString consumes the element's text, so all attributes must be read
                        // before it.
                        if (string.IsNullOrEmpty(title) && !xml.IsEmptyElement)
                        {
                            title = xml.ReadString();
                        }
                        if (string.IsNullOrEmpty(title))
                        {
                            continue;
                        }
                        title = title.Trim();

                        RadikoFeedType feedType = RadikoFeedType.Unknown;
                        // Enum.IsDefined on a string is case-sensitive. Any type that does not
                        // match a member name exactly becomes Unknown and is dropped in Music
                        // mode.
                        if (!string.IsNullOrEmpty(type) && Enum.IsDefined(typeof(RadikoFeedType), type))
                        {
                            feedType = (RadikoFeedType)Enum.Parse(typeof(RadikoFeedType), type);
                        }
                        if (mode == RadikoFeedMode.Music && feedType != RadikoFeedType.music)
                        {
                            continue;
                        }
                        DateTime stmp;
                        // An unreadable stamp becomes MinValue, which puts the item last after the
                        // descending sort.
                        if (string.IsNullOrEmpty(stamp)
                            || !DateTime.TryParse(stamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out stmp))
                        {
                            stmp = DateTime.MinValue;
                        }
                        if (string.IsNullOrEmpty(id))
                        {
                            // Without an id the key is the stamp and title joined by a comma:
                            // stamp S and title T give "S,T", and a missing stamp gives ",T".
                            id = stamp + "," + title;
                        }
                        items.Add(new RadikoFeedItem(title, id, feedType)
                        {
                            Stmp = stmp,
                            Personality = artist,
                            URL = string.IsNullOrEmpty(link) ? null : link,
                        });
                    }
                }
            }
            catch (WebException ex)
            {
                // Only web, XML and I/O failures are wrapped. Other exceptions pass through
                // unchanged.
                throw new RadikaApp.RadikaException("フィードを取得できませんでした。", ex);
            }
            catch (XmlException ex)
            {
                throw new RadikaApp.RadikaException("フィードを読み込めませんでした。", ex);
            }
            catch (IOException ex)
            {
                throw new RadikaApp.RadikaException("フィードを取得できませんでした。", ex);
            }
            return items.OrderByDescending(x => x.Stmp).ToArray();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
