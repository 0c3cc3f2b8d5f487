/*
 * Holds one broadcast's details as settable properties, and derives the weekday, duration and
 * on-air state from Begin and End each time they are read. The constructors chain: the six-string
 * form calls the default one, and the timed form calls the six-string form, then sets Begin and
 * computes End as Begin plus the given span. ToString builds a one-line label from the two times
 * and whichever text fields are filled.
 */
using System;
using System.Text;

namespace DorteRa.Core.Radio {
    /// <summary>
    /// ラジオ番組を表します。
    /// </summary>
    public class RadioProgram {
        /// <summary>
        /// 番組名を取得又は設定します。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// ジャンル名を取得又は設定します。
        /// </summary>
        public string Genre { get; set; }
        /// <summary>
        /// パーソナリティーを取得又は設定します。
        /// </summary>
        public string Personality { get; set; }

        /// <summary>
        /// 番組について
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// 番組情報
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// 番組IDを取得又は設定します。
        /// </summary>
        public string ProgramID { get; set; }
        /// <summary>
        /// この番組に関しての情報が更新される日付を取得又は設定します。
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// 放送開始日時を取得又は設定します。
        /// </summary>
        public DateTime Begin { get; set; }
        /// <summary>
        /// 放送終了日時を取得又は設定します。
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// 放送開始日時の曜日を取得します。
        /// </summary>
        public DayOfWeek DayOfWeek {
            get { return this.Begin.DayOfWeek; }
        }
        /// <summary>
        /// 放送期間を取得します。
        /// </summary>
        public TimeSpan Time {
            // Derived on every read rather than stored. It is negative when End is before Begin
            // and zero when neither has been set.
            get { return this.End - this.Begin; }
        }
        /// <summary>
        /// 現在放送しているかを示す値を取得します。
        /// </summary>
        public bool IsCurrent {
            // Begin counts as on air and End does not: a 10:00–11:00 program is current at 10:00
            // but not at 11:00.
            get { return this.Begin <= DateTime.Now && this.End > DateTime.Now; }
        }

        /// <summary>
        /// 画像のURLを取得又は設定します。
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// 番組へのメールアドレスを取得又は設定します。
        /// </summary>
        public string Mail { get; set; }

        public string Twitter { get; set; }
        public string Facebook { get; set; }

        /// <summary>
        /// <see cref="RadioProgram"/>クラスの既定のコンストラクタです。
        /// </summary>
        public RadioProgram() {
            // Every constructor chains here, so ExpirationDate starts at DateTime.MinValue until a
            // caller sets it.
            this.ExpirationDate = DateTime.MinValue;
        }

        /// <summary>
        /// <see cref="RadioProgram"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        public RadioProgram(string programID, string title, string genre, string personality, string comment, string url)
            : this() {
            this.ProgramID = programID;
            this.Title = title;
            this.Genre = genre;
            this.Personality = personality;
            this.Comment = comment;
            this.URL = url;
        }

        /// <summary>
        /// <see cref="RadioProgram"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        public RadioProgram(string programID, string title, string genre, string personality, string comment, string url, DateTime begin, TimeSpan time)
            : this(programID, title, genre, personality, comment, url) {
            this.Begin = begin;
            // End is derived, not passed in. For example, Begin at 23:30 with a one-hour span
            // gives End at 00:30 on the next calendar day.
            this.End = begin + time;
        }

        /// <summary>
        /// この<see cref="RadioProgram"/>の放送時間と番組名などを含んだ<see cref="String"/>を返します。
        /// </summary>
        /// <returns>
        /// この<see cref="RadioProgram"/>の放送時間と番組名などを含んだ<see cref="String"/>。
        /// </returns>
        public override string ToString() {
            var aText = new StringBuilder();
            // Only hour and minute are printed, so a program that crosses midnight reads as
            // 23:30～00:30, with no date.
            aText.AppendFormat("{0}～{1}", this.Begin.ToString("HH:mm"), this.End.ToString("HH:mm"));
            // A null or empty title is replaced by a fixed placeholder, so the label always has a
            // title part. Personality and Genre are left out when empty, so a label can be just
            // time and title or carry all four parts.
            if (!string.IsNullOrEmpty(this.Title)) {
                aText.AppendFormat(":{0}", this.Title);
            } else {
                aText.Append(":タイトル無し");
            }
            if (!string.IsNullOrEmpty(this.Personality)) {
                aText.AppendFormat(":{0}", this.Personality);
            }
            if (!string.IsNullOrEmpty(this.Genre)) {
                aText.AppendFormat(":{0}", this.Genre);
            }
            return aText.ToString();
        }
    }
}
