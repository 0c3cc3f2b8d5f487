using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DorteRa.Core.Radio.IRadioProgramGeterDialog;

namespace DorteRa.Core.Radio
{
	/// <summary>
	/// NHK番組情報(XML)取得プラグイン
	/// </summary>
	[System.Runtime.InteropServices.Guid("4EF207C7-E852-4953-9947-7AAB49A20A77")]
	public class NHKXMLProgramGeterPlugin : DBRadioProgramGeter, IRadioProgramGeterPlugin
	{
		/// <summary>
		/// 名称
		/// </summary>
		public string Title
		{
			get { return "NHK番組情報(XML)"; }
		}

		/// <summary>
		/// 説明
		/// </summary>
		public string Description
		{
			get { return "NHKの番組表(XML)から番組情報を取得します。\r\n引数はチャンネル(netr1:ラジオ第1, netr2:ラジオ第2, netfm:NHK-FM)です。"; }
		}

		/// <summary>
		/// GUID
		/// </summary>
		public Guid Guid
		{
			get { return this.GetType().GUID; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NHKXMLProgramGeterPlugin() : base(new NHKXMLProgramGeter(), "NHKXML_") { }
	}

	/// <summary>
	/// NHK番組情報(XML)取得クラス
	/// </summary>
	/// <remarks>
	/// 引数はチャンネル名(netr1, netr2, netfm)です。
	/// http://cgi4.nhk.or.jp/hensei/api/sche-nr.cgi?tz=all&amp;ch={チャンネル}&amp;date={yyyy-MM-dd} から
	/// 次の形のXMLを読みます。
	/// <code>
	/// &lt;root&gt;
	///   &lt;item&gt;
	///     &lt;ch&gt;netr1&lt;/ch&gt;
	///     &lt;title&gt;番組名&lt;/title&gt;
	///     &lt;subtitle&gt;内容&lt;/subtitle&gt;
	///     &lt;act&gt;出演者&lt;/act&gt;
	///     &lt;link&gt;http://...&lt;/link&gt;
	///     &lt;starttime&gt;2012-04-01 05:00:00&lt;/starttime&gt;
	///     &lt;endtime&gt;2012-04-01 05:30:00&lt;/endtime&gt;
	///   &lt;/item&gt;
	/// &lt;/root&gt;
	/// </code>
	/// </remarks>
	public class NHKXMLProgramGeter : BaseRadioProgramGeter
	{
		/// <summary>
		/// 選べるチャンネル。要素ごとに { 名前, 引数 } です。
		/// </summary>
		private static readonly string[][] _channels = new string[][] {
			new string[] { "ラジオ第1", "netr1" },
			new string[] { "ラジオ第2", "netr2" },
			new string[] { "NHK-FM", "netfm" },
		};

		/// <summary>
		/// 番組情報を取得する
		/// </summary>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		public override RadioProgram[] GetPrograms(string arg, DateTime date)
		{
			if (string.IsNullOrEmpty(arg))
			{
				throw new RadioProgramGeterException("NHK番組情報(XML)についての設定が未設定です。");
			}

			List<RadioProgram> programs = new List<RadioProgram>();
			// The previous day's list may hold programs that begin after midnight of the requested
			// date; a failure there only leaves them out.
			try
			{
				foreach (RadioProgram program in GetNHKPrograms(arg, date.AddDays(-1)))
				{
					if (program.Begin.Date == date.Date)
					{
						programs.Add(program);
					}
				}
			}
			catch (RadioProgramGeterException)
			{
			}
			foreach (RadioProgram program in GetNHKPrograms(arg, date))
			{
				if (program.Begin.Date == date.Date && !programs.Exists(x => x.Begin == program.Begin))
				{
					programs.Add(program);
				}
			}
			programs.Sort((x, y) => x.Begin.CompareTo(y.Begin));

			// Entries expire at the next 05:00 after now, as in the other station getters.
			foreach (RadioProgram program in programs)
			{
				program.ExpirationDate = DateTime.Now.Date.AddHours(5);
				if (DateTime.Now.Hour >= 5)
				{
					program.ExpirationDate = program.ExpirationDate.AddDays(1);
				}
			}
			return programs.ToArray();
		}

		/// <summary>
		/// ラジオ局を編集する
		/// </summary>
		public override string EditRadioStation(IWin32Window dialogOwner, string arg)
		{
			using (NHKDialog dia = new NHKDialog("チャンネル", _channels))
			{
				dia.GeterArgText = arg;
				// Cancel keeps the argument as passed.
				if (DialogResult.OK == dia.ShowDialog(dialogOwner))
				{
					return dia.GeterArgText;
				}
				return arg;
			}
		}

		/// <summary>
		/// URLを作成します。
		/// </summary>
		public static string CreatePath(string ch, DateTime date)
		{
			return "http://cgi4.nhk.or.jp/hensei/api/sche-nr.cgi?tz=all&ch=" + Uri.EscapeDataString(ch) + "&date=" + date.ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// 指定した日の番組表(XML)を取得して読みます。
		/// </summary>
		/// <exception cref="RadioProgramGeterException">情報の取得に失敗しました</exception>
		private static RadioProgram[] GetNHKPrograms(string ch, DateTime date)
		{
			try
			{
				string xml;
				using (WebClient wc = new WebClient())
				{
					using (Stream st = wc.OpenRead(CreatePath(ch, date)))
					{
						using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
						{
							xml = sr.ReadToEnd();
						}
					}
				}

				List<RadioProgram> programs = new List<RadioProgram>();
				using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)))
				{
					reader.XmlResolver = null;
					RadioProgram program = null;
					string itemCh = null;
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "item")
						{
							// An item of another channel, or one without both times, is dropped.
							if (program != null && program.Begin != DateTime.MinValue && program.End > program.Begin
								&& (string.IsNullOrEmpty(itemCh) || itemCh == ch))
							{
								// The start time identifies the program, so the ID stays the same
								// when the list is fetched again.
								program.ProgramID = program.Begin.ToString("yyyyMMddHHmm");
								programs.Add(program);
							}
							program = null;
							continue;
						}
						if (reader.NodeType != XmlNodeType.Element) continue;
						if (reader.Name == "item")
						{
							program = new RadioProgram();
							itemCh = null;
							continue;
						}
						if (program == null) continue;
						switch (reader.Name)
						{
							case "ch":
								itemCh = reader.ReadString().Trim();
								break;
							case "title":
								program.Title = ToNarrow(reader.ReadString().Trim());
								break;
							case "subtitle":
								program.Comment = ToNarrow(reader.ReadString().Trim());
								break;
							case "act":
								program.Personality = ToNarrow(reader.ReadString().Trim());
								break;
							case "link":
								program.URL = reader.ReadString().Trim();
								break;
							case "starttime":
								program.Begin = ParseTime(reader.ReadString());
								break;
							case "endtime":
								program.End = ParseTime(reader.ReadString());
								break;
						}
					}
				}
				return programs.ToArray();
			}
			catch (RadioProgramGeterException)
			{
				throw;
			}
			catch (Exception e)
			{
				// WebException, IOException, XmlException and a malformed time all end up here.
				throw new RadioProgramGeterException(e);
			}
		}

		private static DateTime ParseTime(string text)
		{
			DateTime result;
			if (!DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
			{
				throw new RadioProgramGeterException("時刻を読み込めません: " + text);
			}
			return result;
		}
	}
}
