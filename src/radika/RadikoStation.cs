using System;

namespace radika
{
    /// <summary>
    /// 局の一覧(ウィザードや局の更新)に出てくる局。IDはチューナーが局を特定する値(ラジコの局ID、URLなど)
    /// </summary>
    public class RadioStation
    {
        public string Name { get; private set; }

        public string ID { get; private set; }

        /// <summary>
        /// 局のロゴ画像のURL。無ければnull
        /// </summary>
        public string ImageURL { get; set; }

        public RadioStation(string name, string id)
        {
            // Name is required, while ID may be null or empty here.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            Name = name;
            ID = id;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// NHKの局。IDはR1, R2, FM(ウィザードが番組表の引数に変換する)
        /// </summary>
        public static RadioStation[] DefaultNHKStation
        {
            get
            {
                // Each read builds a new array, so callers may modify the result without affecting
                // later reads.
                return new[]
                {
                    new RadioStation("NHKラジオ第1", "R1"),
                    new RadioStation("NHKラジオ第2", "R2"),
                    new RadioStation("NHK-FM", "FM"),
                };
            }
        }
    }

    /// <summary>
    /// ラジコの局。Areaはエリア番号(JP13なら13)
    /// </summary>
    public class RadikoStation : RadioStation
    {
        /// <summary>
        /// ラジコのプレイヤーページ。"#局ID"を付けるとその局を開く
        /// </summary>
        public const string RadikoPlayerURL = "http://radiko.jp/player/player.html";

        /// <summary>
        /// 復興ラジコのプレイヤーページ
        /// </summary>
        public const string HukkouRadikoPlayerURL = "http://fukkou.radiko.jp/player/player.html";

        /// <summary>
        /// Area is the number after the prefix, for example 13 for JP13. The fallback lists use 13,
        /// 3, 4 and 7.
        /// </summary>
        public int Area { get; private set; }

        public RadikoStation(string name, string id, int area)
            : base(name, id)
        {
            // The base class accepts a null or empty ID, but a radiko station must have one.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }
            Area = area;
        }

        /// <summary>
        /// エリアの一覧を取得できないときに使う関東(JP13)の局
        /// </summary>
        public static RadikoStation[] DefaultStation
        {
            get
            {
                return new[]
                {
                    new RadikoStation("TBSラジオ", "TBS", 13),
                    new RadikoStation("文化放送", "QRR", 13),
                    new RadikoStation("ニッポン放送", "LFR", 13),
                    new RadikoStation("InterFM", "INT", 13),
                    new RadikoStation("TOKYO FM", "FMT", 13),
                    new RadikoStation("J-WAVE", "FMJ", 13),
                };
            }
        }

        /// <summary>
        /// 一覧を取得できないときに使う復興ラジコ(岩手・宮城・福島)の局
        /// </summary>
        public static RadikoStation[] DefaultHukkouStation
        {
            get
            {
                return new[]
                {
                    new RadikoStation("IBC岩手放送", "IBC", 3),
                    new RadikoStation("エフエム岩手", "FMI", 3),
                    new RadikoStation("東北放送", "TBC", 4),
                    new RadikoStation("Date fm", "DATEFM", 4),
                    new RadikoStation("ラジオ福島", "RFC", 7),
                    new RadikoStation("ふくしまFM", "FMF", 7),
                };
            }
        }
    }
}
