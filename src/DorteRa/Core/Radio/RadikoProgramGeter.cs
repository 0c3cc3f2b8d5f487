/*
 * Downloads the Radiko program guide XML for one station in one area, turns it into RadioProgram
 * arrays, and trims them to a requested broadcast day that starts at 5 a.m. GetPrograms decides
 * from the requested date and the current clock whether to read the "today" feed, the "tomorrow"
 * feed or both. It merges them, rejects feeds that have not rolled over after 5 a.m., and stamps
 * every result with an expiration time. GetRadioPrograms does the fetching: at most three
 * downloads run at once, the raw XML is cached per URL and hour, and it retries when a feed holds
 * no programs. EditRadioStation edits the station setting through a dialog.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using DorteRa.Core.HTML;
using System.Web;

namespace DorteRa.Core.Radio
{
    /// <summary>
    /// Radiko番組表データ取得クラス
    /// </summary>
    public class RadikoProgramGeter : BaseRadioProgramGeter
    {

        /// <summary>
        /// 番組表データを取得する
        /// </summary>
        /// <param name="arg">ラジオ局ID</param>
        /// <param name="date">対象日時</param>
        /// <returns>番組表</returns>
        public override RadioProgram[] GetPrograms(string arg, DateTime date)
        {
            // Programs are collected in feed order, the today feed first and then the tomorrow
            // feed. A date outside both windows below yields an empty array with no download at
            // all.
            List<RadioProgram> programs = new List<RadioProgram>();

            // date_start is the start of the current broadcast day; before 5 a.m. that day began
            // on the previous calendar date. Example: at 03:00 on the 10th it is 05:00 on the 9th,
            // and at 07:00 on the 10th it is 05:00 on the 10th.
            DateTime date_start;
            if (DateTime.Now.Hour < 5) {
                date_start = DateTime.Now.Date.AddDays(-1).AddHours(5);
            } else {
                date_start = DateTime.Now.Date.AddHours(5);
            }

            // The today feed covers date_start's date and the next calendar date, because a
            // broadcast day runs past midnight. Example: at 03:00 on the 10th, the 9th and the
            // 10th qualify.
            if (date.Date >= date_start.Date &&
                date.Date <= date_start.AddDays(1).Date) {

                foreach (RadioProgram program in GetRadioPrograms(arg, true)) {
                    // After 5 a.m., a today feed that still holds a program beginning before the
                    // current calendar date has not rolled over, so the method throws instead of
                    // returning the old day. The check uses DateTime.Now, not date_start.
                    if (DateTime.Now.Hour >= 5 && program.Begin.Date < DateTime.Now.Date) throw new RadioProgramGeterException("更新時間を過ぎていますが番組表データが更新されていません。");
                    // Programs are kept by the calendar date of Begin. An item airing after
                    // midnight therefore lands on the next date even though the feed lists it with
                    // the previous broadcast day.
                    if (program.Begin.Date == date.Date) {
                        programs.Add(program);
                    }
                }
            }

            // The tomorrow window starts one day after date_start and overlaps the today window on
            // date_start + 1 day. A request for that date reads both feeds and merges them.
            if (date.Date >= date_start.Date.AddDays(1).Date &&
                date.Date <= date_start.AddDays(2).Date) {

                foreach (RadioProgram program in GetRadioPrograms(arg, false)) {
                    // This is the same rollover check one day ahead: after 5 a.m., every program
                    // in the tomorrow feed must begin on or after tomorrow's calendar date.
                    if (DateTime.Now.Hour >= 5 && program.Begin.Date < DateTime.Now.AddDays(1).Date) throw new RadioProgramGeterException("更新時間を過ぎていますが番組表データが更新されていません。");
                    // At the seam, the tomorrow feed can repeat the last program already taken
                    // from the today feed, so an item with the same Begin is skipped. Only the
                    // last collected entry is compared, not the whole list.
                    if (programs.Count > 0 && program.Begin == programs[programs.Count-1].Begin) continue;
                    if (program.Begin.Date == date.Date) {
                        programs.Add(program);
                    }
                }
            }

            // Every returned program expires at 05:10 after the next 5 a.m. rollover. Example:
            // called at 03:00 on the 10th, it expires at 05:10 on the 10th; called at 07:00 on the
            // 10th, it expires at 05:10 on the 11th.
            foreach (var program in programs) {
                program.ExpirationDate = DateTime.Now.Date.AddHours(5).AddMinutes(10);
                if (DateTime.Now.Hour >= 5) {
                    program.ExpirationDate = program.ExpirationDate.AddDays(1);
                }
            }



            return programs.ToArray();
        }

        /// <summary>
        /// ラジオ局IDを編集する
        /// </summary>
        /// <param name="arg">ラジオ局ID</param>
        /// <param name="dialogOwner">ダイアログの親</param>
        /// <returns>編集後のラジオ局ID</returns>
        public override string EditRadioStation(IWin32Window dialogOwner, string arg)
        {
            // The dialog is disposed by the using block. It opens with the current setting
            // preselected, and any result other than OK returns the setting unchanged.
            using (RadikoDialog dialog = new RadikoDialog()) {
                dialog.SelectID = arg;

                if (DialogResult.OK == dialog.ShowDialog(dialogOwner)) {
                    return dialog.SelectID;
                }
                return arg;
            }
        }

        /// <summary>
        /// 番組表データを取得する
        /// </summary>
        /// <param name="id">局ID(TBS,1,QRR,4,LFR,8,INT,11,)</param>
        /// <param name="today">今日のデータか、明日のデータか(スポーツ中継などで当日の放送が変わる場合は明日のデータを見る)</param>
        /// <returns>番組表のリスト</returns>
        private RadioProgram[] GetRadioPrograms_Old(string id, bool today)
        {
            // id has the form "station,area". arg[0] must equal the id attribute of a station
            // element, and arg[1] is appended after "JP" to form the area. Empty entries are
            // removed, so trailing commas as in the documented example are harmless, and extra
            // entries are ignored.
            if (string.IsNullOrEmpty(id)) throw new RadioProgramGeterException("Radikoについての設定が未設定です。");

            string[] arg = id.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if(arg.Length<2) throw new RadioProgramGeterException("Radikoについての設定が不足しています。");
            // count numbers the retries. The loop ends only through the return below or an
            // exception.
            int count = 0;
            while (true)
            {
                // The shared semaphore is held for the whole download and parse, including the
                // retry sleep. The finally block releases it on every exit, including the continue
                // that starts a retry.
                semaphore.WaitOne();
                try{
                    // The mode parameter selects the today or tomorrow listing of the same area.
                    string url = "http://radiko.jp/epg/newepg/epgapi.php?area_id=JP" + arg[1] + "&mode=" + (today?"today":"tomorrow");

                    using (WebClient client = new WebClient()) {
                        using (System.IO.Stream stream = client.OpenRead(url)) {
                            using (XmlReader reader = new XmlTextReader(stream)) {

                                List<RadioProgram> programs = new List<RadioProgram>();
                                RadioProgram program = null;

                                string cStation = "";

                                // progDate is only a fallback for the ProgramID prefix; a progs
                                // element replaces it with its own date attribute.
                                DateTime day = DateTime.Now;
                                DateTime progDate = day.Hour < 5 ? DateTime.Today.AddDays(-1) : DateTime.Today;
                                if(today){
                                    progDate = progDate.AddDays(1);
                                }
                                // This is a streaming parse with one program in progress. A
                                // station element sets the current station, a prog element opens a
                                // program, the child elements fill its fields, and the end of prog
                                // decides whether to keep it.
                                while (reader.Read()) {

                                    if (reader.NodeType == XmlNodeType.Element) {
                                        string name = reader.Name;

                                        switch(name) {
                                            case "progs":
                                                {
                                                    string date = reader.GetAttribute("date");
                                                    if (string.IsNullOrEmpty(date)) {
                                                        throw new RadioProgramGeterException("読み込めないフォーマットです。");
                                                    }

                                                    if(!DateTime.TryParseExact(date, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out progDate)) {
                                                        throw new RadioProgramGeterException("読み込めないフォーマットです。");
                                                    }
                                                }
                                                break;
                                            case "station":
                                                {
                                                    cStation = reader.GetAttribute("id");
                                                }
                                                break;
                                            case "prog":
                                                {
                                                    // A prog belonging to another station leaves program
                                                    // null, so its title, pfm, url and desc children are
                                                    // skipped by their null checks.
                                                    if (cStation != arg[0]) break;

                                                    string fts = reader.GetAttribute("ft");
                                                    string tos = reader.GetAttribute("to");
                                                    DateTime ft;
                                                    DateTime to;
                                                    // A prog with a missing or malformed ft or to
                                                    // attribute is skipped the same way. Times must be
                                                    // exactly 14 digits, year to second.
                                                    if (string.IsNullOrEmpty(fts) || string.IsNullOrEmpty(tos) ||
                                                        !DateTime.TryParseExact(fts, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out ft) ||
                                                        !DateTime.TryParseExact(tos, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out to)) break;

                                                    program = new RadioProgram();
                                                    program.Begin = ft;
                                                    program.End = to;

                                                }
                                                break;
                                            case "title":
                                                {
                                                    if (program == null) break;

                                                    // ReadString takes the element's text content, which
                                                    // goes through ToNarrow like every text field stored
                                                    // here.
                                                    program.Title = BaseRadioProgramGeter.ToNarrow(reader.ReadString());
                                                }
                                                break;
                                            case "pfm":
                                                {
                                                    if (program == null) break;

                                                    // The pfm text is itself HTML. Text nodes are
                                                    // HTML-decoded and appended, each br becomes a space
                                                    // so the performers stay on one line, and every
                                                    // other tag is dropped.
                                                    string text = reader.ReadString();
                                                    if(string.IsNullOrEmpty(text)) break;
                                                    HTMLReader htmlReader = new HTMLReader(text);
                                                    StringBuilder personality = new StringBuilder();
                                                    while (htmlReader.Read()) {
                                                        if (!string.IsNullOrEmpty(htmlReader.Text)) {
                                                            personality.Append(HttpUtility.HtmlDecode(htmlReader.Text));
                                                        } else if (!string.IsNullOrEmpty(htmlReader.Tag)) {
                                                            switch (htmlReader.Tag) {
                                                                case "br":
                                                                    personality.Append(" ");
                                                                    break;
                                                                default:
                                                                    break;
                                                            }
                                                        }
                                                    }

                                                    program.Personality = BaseRadioProgramGeter.ToNarrow(personality.ToString());
                                                }
                                                break;
                                            case "url":
                                                {
                                                    if (program == null) break;

                                                    program.URL = reader.ReadString();
                                                }
                                                break;
                                            case "desc":
                                                {
                                                    if (program == null) break;

                                                    // desc is processed like pfm, except that br becomes
                                                    // a CRLF so the description keeps its line breaks.
                                                    string text = reader.ReadString();
                                                    if (string.IsNullOrEmpty(text)) break;
                                                    HTMLReader htmlReader = new HTMLReader(text);
                                                    StringBuilder comment = new StringBuilder();
                                                    while (htmlReader.Read()) {
                                                        if (!string.IsNullOrEmpty(htmlReader.Text)) {
                                                            comment.Append(HttpUtility.HtmlDecode(htmlReader.Text));
                                                        } else if (!string.IsNullOrEmpty(htmlReader.Tag)) {
                                                            switch (htmlReader.Tag) {
                                                                case "br":
                                                                    comment.Append("\r\n");
                                                                    break;
                                                                default:
                                                                    break;
                                                            }
                                                        }
                                                    }

                                                    program.Comment = BaseRadioProgramGeter.ToNarrow(comment.ToString());
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    } else if (reader.NodeType == XmlNodeType.EndElement &&
                                              reader.Name == "prog" && program != null) {

                                        // A program that starts and ends before the previous kept
                                        // program ends lies inside it and is dropped. Example:
                                        // after 20:00–24:00, an item at 21:00–22:00 is dropped,
                                        // while one at 23:00–25:00 is kept.
                                        if (programs.Count > 0 && programs[programs.Count - 1].End > program.Begin &&programs[programs.Count - 1].End > program.End) {
                                            program = null;
                                        }

                                        if (program != null) {
                                            if(progDate == DateTime.MinValue) {
                                                throw new RadioProgramGeterException("読み込めないフォーマットです。");
                                            }
                                            // ProgramID is the date as yyyyMMdd followed by the
                                            // number of programs kept so far, so the third kept
                                            // program gets suffix "2". IDs are unique only within
                                            // one feed's date.
                                            program.ProgramID = progDate.ToString("yyyyMMdd") + programs.Count;
                                            programs.Add(program);
                                        }

                                        program = null;
                                    }
                                }

                                // An empty result triggers a retry after 0, 1, 2, 3 and 4 seconds,
                                // which makes six attempts in total. The sixth empty result
                                // throws.
                                if (programs.Count == 0) {
                                    if (count < 5) {
                                        System.Threading.Thread.Sleep( 1000 * count);
                                        count++;
                                        continue;
                                    } else {
                                        throw new RadioProgramGeterException("RadikoAPIから番組情報が0のXMLが返されました。");
                                    }
                                }
                                return programs.ToArray();
                            }
                        }
                    }
                } catch (XmlException ex) {
                    // Each failure reaches the caller as a RadioProgramGeterException built from
                    // the original exception.
                    throw new RadioProgramGeterException(ex);
                } catch (WebException ex) {
                    throw new RadioProgramGeterException(ex);
                } catch (IOException ex) {
                    throw new RadioProgramGeterException(ex);
                } catch (Exception ex) {
                    throw new RadioProgramGeterException(ex);
                } finally {
                    // The semaphore is released here on return, throw and continue alike, so a
                    // permit is never held across loop passes.
                    semaphore.Release();
                }
            }
        }


        /// <summary>
        /// 番組表データを取得する
        /// </summary>
        /// <param name="id">局ID(TBS,1,QRR,4,LFR,8,INT,11,)</param>
        /// <param name="today">今日のデータか、明日のデータか(スポーツ中継などで当日の放送が変わる場合は明日のデータを見る)</param>
        /// <returns>番組表のリスト</returns>
        public static RadioProgram[] GetRadioPrograms(string id, bool today)
        {
            // The id format and its checks are the same as in GetRadioPrograms_Old: the station
            // comes first and the area number second.
            if (string.IsNullOrEmpty(id)) throw new RadioProgramGeterException("Radikoについての設定が未設定です。");

            string[] arg = id.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (arg.Length < 2) throw new RadioProgramGeterException("Radikoについての設定が不足しています。");
            // The cache key is the current clock hour, so calls within the same hour reuse one
            // download; 14:05 and 14:55 share a key. During the 5 o'clock hour the key includes
            // minutes and seconds, so nearly every call then downloads again and picks up the
            // rollover.
            string cashKey = DateTime.Now.ToString("yyyyMMddHH");
            if (DateTime.Now.Hour == 5)
            {
                cashKey = DateTime.Now.ToString("yyyyMMddHHmmss"); 
            }

            int count = 0;
            while (true)
            {
                // The URL is rebuilt on each pass and combined with cashKey to address the cache
                // entry.
                string url = "http://radiko.jp/v2/api/program/" + (today ? "today" : "tomorrow") + "?area_id=JP" + arg[1];

                try {
                    string content = null;
                    // A hit can still yield null content once the weak reference's string has been
                    // collected, and null content forces a download below. A hit also sweeps out
                    // every entry whose target is gone or empty, enumerating a copy so that
                    // removal is allowed.
                    lock (_cash) {
                        WeakReference reference;
                        if (_cash.TryGetValue(url + cashKey, out reference)) {
                            content = reference.Target as string;
                            foreach (var pair in new List<KeyValuePair<string, WeakReference>>(_cash)) {
                                if (string.IsNullOrEmpty(pair.Value.Target as string)) {
                                    _cash.Remove(pair.Key);
                                }
                            }
                        }
                    }

                    // Only cache misses take one of the three semaphore permits; reading cached
                    // text does not.
                    if (string.IsNullOrEmpty(content)) {
                        semaphore.WaitOne();
                        try {
                            // The body is always decoded as UTF-8, whatever the response headers
                            // say. The text is stored as a weak reference, so the garbage
                            // collector may reclaim it and no memory bound on the cache is needed.
                            using (WebClient client = new WebClient()) {
                                using (System.IO.Stream stream = client.OpenRead(url)) {
                                    using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("UTF-8"))) {
                                        content = reader.ReadToEnd();
                                        lock (_cash) {
                                            _cash[url + cashKey] = new WeakReference(content);
                                        }
                                    }
                                }
                            }
                        } finally {
                            semaphore.Release();
                        }
                        // With _saveLog set, each downloaded body is written to the working
                        // directory. The timestamp, the mode and Environment.TickCount keep the
                        // file names distinct, and write errors are swallowed so logging cannot
                        // fail a fetch.
                        if (_saveLog) {
                            try {
                                using (StreamWriter r = File.CreateText(DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒") + (today ? "today" : "tomorrow") + Environment.TickCount + ".xml")) {
                                    r.Write(content);
                                }
                            } catch (Exception) {
                            }
                        }
                    }

                    // Parsing runs from the string, so a cached body and a fresh download are
                    // handled the same way.
                    using (XmlReader reader = new XmlTextReader(new StringReader(content))) {

                        // progFlg records whether any prog element appeared, for any station. A
                        // feed that lists only other stations returns an empty array without a
                        // retry; only a feed with no prog at all is retried.
                        bool progFlg = false;
                        List<RadioProgram> programs = new List<RadioProgram>();
                        RadioProgram program = null;

                        string cStation = "";

                        DateTime day = DateTime.Now;
                        // progDate is a fallback for the ProgramID prefix; the date element below
                        // replaces it.
                        DateTime progDate = day.Hour < 5 ? DateTime.Today.AddDays(-1) : DateTime.Today;
                        if (today) {
                            progDate = progDate.AddDays(1);
                        }
                        while (reader.Read()) {

                            if (reader.NodeType == XmlNodeType.Element) {
                                string name = reader.Name;

                                switch (name) {
                                    case "date":
                                        {
                                            // Here the date is the text of a date element rather
                                            // than an attribute. An empty or non-yyyyMMdd value
                                            // ends the parse with an error.
                                            string date = reader.ReadString();
                                            if (string.IsNullOrEmpty(date)) {
                                                throw new RadioProgramGeterException("読み込めないフォーマットです。");
                                            }

                                            if (!DateTime.TryParseExact(date, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out progDate)) {
                                                throw new RadioProgramGeterException("読み込めないフォーマットです。");
                                            }
                                        }
                                        break;
                                    case "station":
                                        {
                                            cStation = reader.GetAttribute("id");
                                        }
                                        break;
                                    case "prog":
                                        {
                                            // The flag is set before the station filter, so prog
                                            // elements of other stations count as well.
                                            progFlg = true;
                                            if (cStation != arg[0]) break;

                                            string fts = reader.GetAttribute("ft");
                                            string tos = reader.GetAttribute("to");
                                            DateTime ft;
                                            DateTime to;
                                            if (string.IsNullOrEmpty(fts) || string.IsNullOrEmpty(tos) ||
                                                !DateTime.TryParseExact(fts, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out ft) ||
                                                !DateTime.TryParseExact(tos, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out to)) break;

                                            program = new RadioProgram();
                                            program.Begin = ft;
                                            program.End = to;
                                            // An end time earlier than the start time is moved
                                            // forward one day. Example: a begin of 23:30 with an
                                            // end parsed as 00:30 on the same date ends at 00:30
                                            // the next day.
                                            if (program.Begin > program.End) {//日付をまたいだ時
                                                program.End = program.End.AddDays(1);
                                            }

                                        }
                                        break;
                                    case "title":
                                        {
                                            if (program == null) break;

                                            program.Title = BaseRadioProgramGeter.ToNarrow(reader.ReadString());
                                        }
                                        break;
                                    case "pfm":
                                        {
                                            if (program == null) break;

                                            string text = reader.ReadString();
                                            if (string.IsNullOrEmpty(text)) break;
                                            HTMLReader htmlReader = new HTMLReader(text);
                                            StringBuilder personality = new StringBuilder();
                                            while (htmlReader.Read()) {
                                                if (!string.IsNullOrEmpty(htmlReader.Text)) {
                                                    personality.Append(HttpUtility.HtmlDecode(htmlReader.Text));
                                                } else if (!string.IsNullOrEmpty(htmlReader.Tag)) {
                                                    switch (htmlReader.Tag) {
                                                        case "br":
                                                            personality.Append(" ");
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }

                                            program.Personality = BaseRadioProgramGeter.ToNarrow(personality.ToString());
                                        }
                                        break;
                                    case "url":
                                        {
                                            if (program == null) break;

                                            program.URL = reader.ReadString();
                                        }
                                        break;
                                    case "meta":
                                        {
                                            // Only the two meta names below are stored, and a
                                            // later meta of the same name overwrites the earlier
                                            // one. Other names are ignored.
                                            if (program == null) break;

                                            string name1 = reader.GetAttribute("name");
                                            string value = reader.GetAttribute("value");
                                            switch (name1) {
                                                case "twitter-hash":
                                                    program.Twitter = value;
                                                    break;
                                                case "facebook-fanpage":
                                                    program.Facebook = value;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        break;
                                    // info and desc share one handler, and the second one met is
                                    // appended to Comment after a CRLF. Within the HTML, an img
                                    // src sets Image, with the last one winning, and a mailto link
                                    // sets Mail with its seven-character prefix cut off.
                                    case "info":
                                    case "desc":
                                        {
                                            if (program == null) break;

                                            string text = reader.ReadString();
                                            if (string.IsNullOrEmpty(text)) break;
                                            HTMLReader htmlReader = new HTMLReader(text);
                                            StringBuilder comment = new StringBuilder();
                                            while (htmlReader.Read()) {
                                                if (!string.IsNullOrEmpty(htmlReader.Text)) {
                                                    comment.Append(HttpUtility.HtmlDecode(htmlReader.Text));
                                                } else if (!string.IsNullOrEmpty(htmlReader.Tag)) {
                                                    switch (htmlReader.Tag) {
                                                        case "br":
                                                            comment.Append("\r\n");
                                                            break;
                                                        case "img":
                                                            foreach (var a in htmlReader.Attributes) {
                                                                if (a.Name == "src") {
                                                                    program.Image = a.Value;
                                                                }
                                                            }
                                                            break;
                                                        case "a":
                                                            foreach (var a in htmlReader.Attributes) {
                                                                if (a.Name == "href" && a.Value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) {
                                                                    program.Mail = a.Value.Substring(7);
                                                                }
                                                            }
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }

                                            if (string.IsNullOrEmpty(program.Comment)) {
                                                program.Comment = BaseRadioProgramGeter.ToNarrow(comment.ToString());
                                            } else {
                                                program.Comment += "\r\n" + BaseRadioProgramGeter.ToNarrow(comment.ToString());
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            } else if (reader.NodeType == XmlNodeType.EndElement &&
                                      reader.Name == "prog" && program != null) {

                                // A program nested inside the previous kept program is dropped;
                                // see the worked example in GetRadioPrograms_Old.
                                if (programs.Count > 0 && programs[programs.Count - 1].End > program.Begin && programs[programs.Count - 1].End > program.End) {
                                    program = null;
                                }
                                // Until the first program is kept, items beginning before 5 a.m.
                                // belong to the previous broadcast day and are dropped. Once one
                                // is kept, later items after midnight stay. Example: a feed
                                // opening with 04:00–05:00 loses that item but keeps 05:00 and
                                // everything after.
                                if (programs.Count == 0 && program.Begin.Hour < 5) {
                                    program = null;
                                }

                                if (program != null) {
                                    if (progDate == DateTime.MinValue) {
                                        throw new RadioProgramGeterException("読み込めないフォーマットです。");
                                    }
                                    // The ID is the yyyyMMdd date plus the count of programs kept
                                    // so far, as in the older parser.
                                    program.ProgramID = progDate.ToString("yyyyMMdd") + programs.Count;
                                    programs.Add(program);
                                }

                                program = null;
                            }
                        }

                        // With no prog element at all, the raw body is logged again when _saveLog
                        // is set. The cache entry is then removed so the next pass downloads
                        // fresh.
                        if (!progFlg && programs.Count == 0) {
                            if (_saveLog) {
                                try {
                                    using (StreamWriter r = File.CreateText(DateTime.Now.ToString("yyyy年MM月dd日HH時mm分ss秒") + (today ? "today" : "tomorrow") + Environment.TickCount + ".xml")) {
                                        r.Write(content);
                                    }
                                } catch (Exception) {
                                }
                            }
                            if (count < 5) {
                                lock (_cash) {
                                    _cash.Remove(url + cashKey);
                                }
                                // The wait grows 0, 1, 2, 3, 4 seconds; the sixth empty feed
                                // throws. Unlike the older method, no semaphore permit is held
                                // while sleeping.
                                System.Threading.Thread.Sleep(1000 * count);
                                count++;
                                continue;
                            } else {
                                throw new RadioProgramGeterException("RadikoAPIから番組情報が0のXMLが返されました。");
                            }
                        }
                        return programs.ToArray();
                    }
                } catch (WebException ex) {
                    // Network and IO failures drop the cache entry so the next call downloads
                    // again. Malformed XML ends in the last catch below, the same way.
                    lock (_cash) {
                        _cash.Remove(url + cashKey);
                    }
                    throw new RadioProgramGeterException(ex);
                } catch (IOException ex) {
                    lock (_cash) {
                        _cash.Remove(url + cashKey);
                    }
                    throw new RadioProgramGeterException(ex);
                } catch (Exception ex) {
                    lock (_cash) {
                        _cash.Remove(url + cashKey);
                    }
                    throw new RadioProgramGeterException(ex);
                }
            }
        }

        /// <summary>
        /// This static switch applies to every call in the process and is off by default; when set,
        /// raw feed bodies are written to disk.
        /// </summary>
        public static bool _saveLog = false;
        /// <summary>
        /// The cache maps URL plus cashKey to weak references to raw XML. It is shared by all
        /// instances, and every access takes lock(_cash). Entries go away through garbage
        /// collection, the sweep on a hit, or the removals on retry and on failure.
        /// </summary>
        static Dictionary<string, WeakReference> _cash = new Dictionary<string, WeakReference>();
        /// <summary>
        /// The semaphore starts with three permits out of three. Both fetch methods share it, which
        /// limits concurrent guide downloads process-wide.
        /// </summary>
        static System.Threading.Semaphore semaphore = new System.Threading.Semaphore(3, 3);
    }
}
