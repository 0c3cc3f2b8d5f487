using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DorteRa.Core.Radio;
using WebSites;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// Each program source's own getter fetches and parses today's sample from the in-process stand-in of the web
	/// sites (stubs/WebSites), reached as the program reaches it, through the proxy; and the SQLite program cache.
	/// </summary>
	public class ProgramSourceTests
	{
		static readonly int Port = StartSites();

		static int StartSites()
		{
			int port = WebSitesServer.Start();
			// Every request without its own proxy goes through the local server, so the getters'
			// site URLs reach the samples.
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
			return port;
		}

		static DateTime Today { get { return DateTime.Today; } }

		static void AssertPrograms(IEnumerable<SampleProgram> expected, RadioProgram[] got)
		{
			Assert.True(Port > 0);
			Assert.NotEmpty(got);
			// Programs are compared in order by their sortable begin and end times and their
			// title.
			Assert.Equal(expected.Select(p => p.Begin.ToString("s") + "-" + p.End.ToString("s") + " " + p.Title),
				got.Select(p => p.Begin.ToString("s") + "-" + p.End.ToString("s") + " " + p.Title));
		}

		static List<SampleProgram> Sample(string station)
		{
			// The sample window runs from midnight today to midnight tomorrow.
			return WebSitesServer.SamplePrograms(station, Today, Today.AddDays(1));
		}

		[Fact]
		public void Radiko_ReadsTheStationFromTheAreaListing()
		{
			RadioProgram[] got = new RadikoProgramGeter().GetPrograms("QRR,13", Today);
			// Radiko's listings hold broadcast days (5:00-29:00); after 5:00 only today's is read.
			AssertPrograms(WebSitesServer.SamplePrograms("QRR", DateTime.Now.Hour >= 5 ? Today.AddHours(5) : Today, Today.AddDays(1)), got);
			Assert.All(got, p => Assert.Equal("qrr@example.jp", p.Mail));
			Assert.All(got, p => Assert.Equal("#qrr", p.Twitter));
		}

		[Fact]
		public void TBS_JoinsYesterdaysSmallHoursToToday()
		{
			RadioProgram[] got = new TBSProgramGeter().GetPrograms("TBS,13", Today);
			AssertPrograms(Sample("TBS"), got);
			// Personalities must match program by program, in the same order.
			Assert.Equal(Sample("TBS").Select(p => p.Personality), got.Select(p => p.Personality));
		}

		[Fact]
		public void NHK_ReadsTheHtmlGrid()
		{
			AssertPrograms(Sample("NHK05"), new NHKProgramGeter().GetPrograms("130,5", Today));
		}

		[Fact]
		public void NHKXML_ReadsTheChannelItems()
		{
			RadioProgram[] got = new NHKXMLProgramGeter().GetPrograms("netfm", Today);
			AssertPrograms(Sample("NHKnetfm"), got);
			Assert.Equal(Sample("NHKnetfm").Select(p => p.Comment), got.Select(p => p.Comment));
		}

		[Fact]
		public void Mufi_ReadsTheWeeksScript()
		{
			AssertPrograms(Sample("TBS-RADIO"), new MufiProgramGeter().GetPrograms("TBS-RADIO", Today));
		}

		[Fact]
		public void MufiMusic_ReadsTodaysSongs()
		{
			RadioProgram[] got = new MufiMusicProgramGeter().GetPrograms("JWAVE", Today);
			AssertPrograms(WebSitesServer.SampleSongs("JWAVE", Today), got);
			Assert.Equal(WebSitesServer.SampleSongs("JWAVE", Today).Select(s => s.Personality), got.Select(p => p.Personality));
		}

		[Fact]
		public void NikkanSports_ReadsTheICalendarInJst()
		{
			AssertPrograms(Sample("0055"), new NikkanSportsProgramGeter().GetPrograms("0055", Today));
		}

		[Fact]
		public void Yahoo_ReadsTheStationsColumnAfterTheCookie()
		{
			AssertPrograms(Sample("ニッポン放送"), new YahooProgramGeter().GetPrograms("23,AM,ニッポン放送", Today));
		}

		/// <summary>
		/// This getter counts its calls, so the test can show which reads the cache served.
		/// </summary>
		class CountingSource : BaseRadioProgramGeter
		{
			public int Calls;

			public override RadioProgram[] GetPrograms(string arg, DateTime date)
			{
				Calls++;
				// IDs are the date plus an index, so SearchCashID can look one up by a known ID.
				string id = date.ToString("yyyyMMdd");
				return new[] {
					new RadioProgram(id + "0", "朝のニュース", null, "山田太郎", "天気と交通", null, date.AddHours(6), TimeSpan.FromHours(2)) { ExpirationDate = date.AddDays(2) },
					new RadioProgram(id + "1", "Night Jazz", null, "佐藤花子", "ジャズの名盤", null, date.AddHours(22), TimeSpan.FromHours(1)) { ExpirationDate = date.AddDays(2) },
				};
			}

			public override string EditRadioStation(IWin32Window dialogOwner, string arg)
			{
				return arg;
			}
		}

		class FileCache : DBRadioProgramGeter
		{
			public FileCache(IRadioProgramGeter geter, string file) : base(geter)
			{
				// Reflection sets CashFileName whatever its setter's visibility, pointing the
				// database into the temp directory.
				typeof(DBRadioProgramGeter).GetProperty("CashFileName").SetValue(this, file);
			}
		}

		[Fact]
		public void Cache_StoresTheDayInSQLiteAndSearchesIt()
		{
			string dir = Path.Combine(Path.GetTempPath(), "radika-cache-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				var source = new CountingSource();
				var cache = new FileCache(source, Path.Combine(dir, "programs.db"));
				DateTime day = Today.AddDays(1);
				Assert.Equal(2, cache.GetPrograms("st", day).Length);
				RadioProgram[] stored = cache.GetPrograms("st", day);
				// The second read of the same station and day comes from the cache, not the
				// getter.
				Assert.Equal(1, source.Calls);
				Assert.True(new FileInfo(Path.Combine(dir, "programs.db")).Length > 0);
				Assert.Equal(new[] { "朝のニュース/山田太郎/天気と交通", "Night Jazz/佐藤花子/ジャズの名盤" }, stored.Select(p => p.Title + "/" + p.Personality + "/" + p.Comment));
				Assert.Equal(day.AddHours(22), stored[1].Begin);

				Assert.Equal("朝のニュース", cache.SearchCashKeyword("st", "ニュース", SearchTarget.Title, day).Single().Title);
				// A Title search ignores personalities.
				Assert.Empty(cache.SearchCashKeyword("st", "山田", SearchTarget.Title, day));
				Assert.Equal("朝のニュース", cache.SearchCashKeyword("st", "山田", SearchTarget.Personality, day).Single().Title);
				// Half- and full-width forms match; a "-" word excludes.
				Assert.Equal("Night Jazz", cache.SearchCashKeyword("st", "ＪＡＺＺ", SearchTarget.Full, day).Single().Title);
				Assert.Empty(cache.SearchCashKeyword("st", "jazz -名盤", SearchTarget.Full, day));
				Assert.Equal(day.ToString("yyyyMMdd") + "1", cache.SearchCashID("st", day.ToString("yyyyMMdd") + "1", 2).ProgramID);
				Assert.Null(cache.SearchCashID("st", "none", 2));
			}
			finally
			{
				// A failed delete is ignored, so cleanup cannot fail a test that passed.
				try { Directory.Delete(dir, true); } catch (IOException) { }
			}
		}
	}
}
