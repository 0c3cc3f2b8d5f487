using System;

namespace radika
{
    /// <summary>
    /// ステータスバーに流すフィードの1項目。曲ならTextが曲名、Personalityがアーティスト
    /// </summary>
    public class RadikoFeedItem
    {
        /// <summary>
        /// 表示する文字列
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 項目を識別する値。先頭の項目のIDが同じなら同じフィードとみなす
        /// </summary>
        public string ItemID { get; private set; }

        public RadikoFeedType FeedType { get; private set; }

        /// <summary>
        /// クリックで開くURL。無ければnull
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// 放送された時刻
        /// </summary>
        public DateTime Stmp { get; set; }

        /// <summary>
        /// アーティスト・パーソナリティ
        /// </summary>
        public string Personality { get; set; }

        /// <summary>
        /// id may be the "stamp,title" fallback built by UpdateFeed.
        /// </summary>
        public RadikoFeedItem(string text, string id, RadikoFeedType type)
        {
            Text = text;
            ItemID = id;
            FeedType = type;
            // Defaults to the creation time. UpdateFeed overwrites it, using MinValue when the
            // stamp cannot be parsed.
            Stmp = DateTime.Now;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
