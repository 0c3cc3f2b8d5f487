/*
 * Registers groups of replacement keywords through the inherited AddReplaceKeyword, each with a
 * three-letter code, a value, a Japanese label and a help text. Subclass constructors call the
 * helpers they need. A null program or tag yields empty values, while a missing path throws.
 */
using System;
using System.IO;
using DorteRa.Sound;
using DorteRa.Core;
using DorteRa.Core.Radio;

namespace radika
{
    public class BaseRadikaReplaceMacro : ReplaceMacro
    {
        public BaseRadikaReplaceMacro()
        {
        }
		/// <summary>
		/// The ddd day names follow the current culture, while EWE and PEW use the English
		/// DayOfWeek name, such as Monday.
		/// </summary>
		protected void AddDateTimeMacro(DateTime date)
		{
			AddReplaceKeyword("YEA", date.ToString("yyyy"), "日付.年", "");
			AddReplaceKeyword("MON", date.ToString("MM"), "日付.月", "");
			AddReplaceKeyword("DAY", date.ToString("dd"), "日付.日", "");
			AddReplaceKeyword("WEE", date.ToString("ddd"), "日付.週", "");
			AddReplaceKeyword("EWE", date.DayOfWeek.ToString(), "日付.週英表記", "");
			AddReplaceKeyword("HOU", date.ToString("HH"), "日付.時", "");
			AddReplaceKeyword("MIN", date.ToString("mm"), "日付.分", "");
			AddReplaceKeyword("SEC", date.ToString("ss"), "日付.秒", "");
		
			// PYE to PHO follow a 28-hour clock: before 05:00 the previous day is used and the
			// hour becomes 24 plus the hour, so 02:30 on 2 March gives PMO 03, PDA 01 and PHO 26.
			AddReplaceKeyword("PYE", date.Hour < 5 ? date.AddDays(-1).ToString("yyyy") : date.ToString("yyyy"), "28時間制日付.年", "");
			AddReplaceKeyword("PMO", date.Hour < 5 ? date.AddDays(-1).ToString("MM") : date.ToString("MM"), "28時間制日付.月", "");
			AddReplaceKeyword("PDA", date.Hour < 5 ? date.AddDays(-1).ToString("dd") : date.ToString("dd"), "28時間制日付.日", "");
			AddReplaceKeyword("PWE", date.Hour < 5 ? date.AddDays(-1).ToString("ddd") : date.ToString("ddd"), "28時間制日付.週", "");
			AddReplaceKeyword("PEW", date.Hour < 5 ? date.AddDays(-1).DayOfWeek.ToString() : date.DayOfWeek.ToString(), "28時間制日付.週英表記", "");
			AddReplaceKeyword("PHO", date.Hour < 5 ? (24 + date.Hour).ToString() : date.ToString("HH"), "28時間制日付.時", "");
		}
		protected void AddRadioProgramMacro(RadioProgram radioProgram)
		{
			// Program keys fall back to empty strings when there is no program; the help text
			// warns that network state or timing may leave them unset.
			AddReplaceKeyword("PTI", radioProgram != null ? radioProgram.Title : "", "番組情報.タイトル", "回線状況やタイミングによって設定出来ない場合があります。");
			AddReplaceKeyword("PPE", radioProgram != null ? radioProgram.Personality : "", "番組情報.パーソナリティ", "回線状況やタイミングによって設定出来ない場合があります。");
			AddReplaceKeyword("PGE", radioProgram != null ? radioProgram.Genre : "", "番組情報.ジャンル", "回線状況やタイミングによって設定出来ない場合があります。");
			AddReplaceKeyword("PUR", radioProgram != null ? radioProgram.URL : "", "番組情報.URL", "回線状況やタイミングによって設定出来ない場合があります。");
			AddReplaceKeyword("PCO", radioProgram != null ? radioProgram.Comment : "", "番組情報.コメント", "回線状況やタイミングによって設定出来ない場合があります。");
		}
		protected void AddIDTagTitleMacro(AudioTag tag)
		{
			AddReplaceKeyword("TIT", tag != null ? tag.Title : "", "IDタグ.タイトル", "");
		}
		protected void AddIDTagMacro(AudioTag tag)
		{
			AddReplaceKeyword("ART", tag != null ? tag.Artist : "", "IDタグ.アーティスト", "");
			AddReplaceKeyword("ALB", tag != null ? tag.Album : "", "IDタグ.アルバム", "");
			AddReplaceKeyword("GEN", tag != null ? tag.Genre : "", "IDタグ.ジャンル", "");
			AddReplaceKeyword("TYE", tag != null ? tag.Year : "", "IDタグ.年", "");
			// Track keys pad with zeros to at least the given width, so track 7 gives 7, 07, 007,
			// 0007 and 00007; longer numbers are not cut.
			AddReplaceKeyword("TR1", tag != null && tag.Track.HasValue ? tag.Track.Value.ToString("0") : "", "IDタグ.トラック番号.1桁", "");
			AddReplaceKeyword("TR2", tag != null && tag.Track.HasValue ? tag.Track.Value.ToString("00") : "", "IDタグ.トラック番号.2桁", "");
			AddReplaceKeyword("TR3", tag != null && tag.Track.HasValue ? tag.Track.Value.ToString("000") : "", "IDタグ.トラック番号.3桁", "");
			AddReplaceKeyword("TR4", tag != null && tag.Track.HasValue ? tag.Track.Value.ToString("0000") : "", "IDタグ.トラック番号.4桁", "");
			AddReplaceKeyword("TR5", tag != null && tag.Track.HasValue ? tag.Track.Value.ToString("00000") : "", "IDタグ.トラック番号.5桁", "");
		}
        protected void AddPathMacro(String filePath)
        {
            // A null or empty path throws before any key is added. For C:\rec\a.m4a the keys give
            // DIR C:\rec, FNA a.m4a, FWE a and EXT .m4a.
            if (String.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            AddReplaceKeyword("FIL", filePath, "録音ファイル名.フルパス", "");
			AddReplaceKeyword("DIR", Path.GetDirectoryName(filePath), "録音ファイル名.ディレクトリ", "");
			AddReplaceKeyword("FNA", Path.GetFileName(filePath), "録音ファイル名.ファイル名", "");
			AddReplaceKeyword("FWE", Path.GetFileNameWithoutExtension(filePath), "録音ファイル名.拡張子無しファイル名", "");
			AddReplaceKeyword("EXT", Path.GetExtension(filePath), "録音ファイル名.拡張子", "");
        }
        /// <summary>
        /// SIM takes the station image URL as passed, while PIM takes the program image, or an
        /// empty string when no program is given.
        /// </summary>
        public void AddImageMacro(RadioProgram radioProgram, String stationImageURL)
        {
			String img1 = radioProgram != null ? radioProgram.Image : "";
			AddReplaceKeyword("SIM", stationImageURL, "局.局画像", "局ごとに設定された画像へのパスに置き換えます。");
			AddReplaceKeyword("PIM", img1, "番組情報.番組画像", "番組ごとに設定された画像へのパスに置き換えますが、存在しない場合もあります。");
        }
    }
}
