using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DorteRa.Core;
using DorteRa.Core.HTML;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;
using Xunit;

namespace radika.Tests
{
	public class CoreTests
	{
		public class Settings
		{
			public string Name = "default";
			public int Volume = 50;
			public List<string> Stations = new List<string>();
		}

		[Fact]
		public void SettingSerializer_WritesXmlAndReadsItBack()
		{
			string path = Path.GetTempFileName();
			try
			{
				SettingSerializer.Save(path, new Settings { Name = "ラジオ & <x>", Volume = 7, Stations = { "TBS", "QRR" } });
				var xml = XDocument.Load(path).Root;
				Assert.Equal("Settings", xml.Name.LocalName);
				Assert.Equal("7", xml.Element("Volume").Value);

				var back = SettingSerializer.Load<Settings>(path);
				Assert.Equal("ラジオ & <x>", back.Name);
				Assert.Equal(7, back.Volume);
				Assert.Equal(new[] { "TBS", "QRR" }, back.Stations);

				// RadikaForm catches this for a broken setting file.
				File.WriteAllText(path, "<Settings><Volume>x");
				Assert.Throws<SettingSerializerException>(() => SettingSerializer.Load<Settings>(path));
			}
			finally
			{
				File.Delete(path);
			}
			Assert.Equal(50, SettingSerializer.Load<Settings>(path).Volume);
		}

		[Fact]
		public void AssemblyPluginLoader_FindsClassesByInterfaceAndGuid()
		{
			var sources = AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory();
			var guids = sources.Select(x => x.GetType().GUID).ToList();
			Assert.Contains(typeof(RadikoProgramGeterPlugin).GUID, guids);
			Assert.Contains(typeof(NHKProgramGeterPlugin).GUID, guids);
			Assert.Contains(typeof(TBSProgramGeterPlugin).GUID, guids);
			Assert.Equal(guids.Count, guids.Distinct().Count());

			Guid nhk = new Guid("572254B2-447E-45f0-B9C5-759A44774BF8");
			Assert.IsType<NHKProgramGeterPlugin>(AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory(nhk));
			Assert.Throws<AssemblyPluginLoaderException>(() => AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory(Guid.NewGuid()));

			// As RadikaForm checks its built-in plug-ins: by the file of an assembly.
			string dorteRa = typeof(WeeklySchedulePlugin).Assembly.Location;
			Assert.IsType<WeeklySchedulePlugin>(AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstance(dorteRa, typeof(WeeklySchedulePlugin).GUID));
			Assert.Throws<AssemblyPluginLoaderException>(() => AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstance(dorteRa, nhk));
			string notAssembly = Path.GetTempFileName();
			try
			{
				Assert.Throws<AssemblyPluginLoaderException>(() => AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstance(notAssembly, nhk));
			}
			finally
			{
				File.Delete(notAssembly);
			}
		}

		/// <summary>
		/// A program grid as NHKProgramGeter reads it: skip to the grid, then per title cell
		/// ReadChildTag, the link's ReadTagText and the text after a "content" tag. The cells
		/// leave out their end tags and hold void tags, a comment and a script.
		/// </summary>
		[Fact]
		public void HTMLReader_WalksAPageTheWayNHKProgramGeterDoes()
		{
			const string page = @"<html><body><p>menu<a href=""x.html"">skip</a>
<table class=""hours smallerFont"">
<tr><td class=""titleCell"" rowspan=30><a href='p1.html?a=1&amp;b=2'>Morning <b>News</b></a><br>
  <!-- <td class=""titleCell""> --><div class=""content"">5:00</div><img src=""i.png"">
<td class=""dataText"">about <i>news</i>
<tr><TD CLASS=""TitleCell"" rowspan=""60""><a href=p2.html>Music &amp; Talk</a><script>var s = ""<a href='no'>x</a>"";</script><div class=content> 6:30 </div>
</table><br><a href=""after.html"">after</a></body></html>";
			var reader = new HTMLReader(page);
			while (reader.Read())
			{
				if (reader.State == HTMLReaderState.BeginTag && reader.Attributes["class"] is { } attr && attr.Value.StartsWith("hours smallerFont")) break;
			}
			reader.TextAutoTrim = true;
			var cells = new List<string>();
			var tagsAfterCells = new List<string>();
			while (reader.Read())
			{
				if (reader.State != HTMLReaderState.BeginTag) continue;
				var cls = reader.Attributes.Find("class");
				if (cls == null || !cls.Value.ToLower().StartsWith("titlecell"))
				{
					tagsAfterCells.Add(reader.Tag + (cls == null ? "" : "." + cls.Value));
					continue;
				}
				string rowspan = reader.Attributes["rowspan"].Value, href = null, title = null, begin = null;
				reader.ReadChildTag(() =>
				{
					if (reader.State != HTMLReaderState.BeginTag) return;
					var a = reader.Tag == "a" ? reader.Attributes["href"] : null;
					if (a != null)
					{
						href = a.Value;
						title = reader.ReadTagText();
					}
					else if (reader.Attributes.Find("class") is { } c && c.Value.StartsWith("content") && reader.Read())
					{
						begin = reader.Text;
					}
				});
				cells.Add(string.Join("|", rowspan, href, title, begin));
			}
			Assert.Equal(new[] { "30|p1.html?a=1&b=2|Morning News|5:00", "60|p2.html|Music & Talk|6:30" }, cells);
			// The dataText cell that ends the first title cell is left for the outer loop, the
			// script's markup is text, the table's end ends the second cell, and <br> opens nothing.
			Assert.Equal(new[] { "tr", "td.dataText", "i", "tr", "a" }, tagsAfterCells);
		}

		[Fact]
		public void RingBuffer_KeepsOrderAcrossTheEndAndTakesWhatFits()
		{
			var ring = new RingBuffer<byte>(5);
			Assert.Equal(3u, ring.Write(new byte[] { 1, 2, 3 }, 0, 3));
			Assert.Equal(new byte[] { 1, 2 }, ring.Read(2));
			Assert.Equal(4u, ring.Write(new byte[] { 9, 4, 5, 6, 7, 8 }, 1, 5));
			var buf = new byte[6];
			Assert.Equal(5u, ring.Read(buf, 1, 5));
			Assert.Equal(new byte[] { 0, 3, 4, 5, 6, 7 }, buf);
			Assert.Equal(0u, ring.ReadableSize);

			// RTMPTClient grows its buffer by moving the old one's content into a bigger one.
			ring.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
			ring.Read(2);
			ring.Write(new byte[] { 5, 6, 7 }, 0, 3);
			var bigger = new RingBuffer<byte>(8);
			Assert.Equal(5u, bigger.Write(ring, (int)ring.ReadableSize));
			Assert.Equal(0u, ring.ReadableSize);
			Assert.Equal(new byte[] { 3, 4, 5, 6, 7 }, bigger.Read(8));
		}

		[Fact]
		public void BlockingQueue_DequeueWaitsForEnqueueTimesOutAndIsReleased()
		{
			var queue = new BlockingQueue<string>();
			var watch = Stopwatch.StartNew();
			Assert.Null(queue.Dequeue(300));
			Assert.True(watch.ElapsedMilliseconds >= 250);

			string got = null;
			var reader = new Thread(() => got = queue.Dequeue(-1));
			reader.Start();
			Thread.Sleep(200);
			Assert.True(reader.IsAlive);
			queue.Enqueue("packet");
			Assert.True(reader.Join(5000));
			Assert.Equal("packet", got);

			// RTSP ends its reader this way: a blocked Dequeue(-1) returns null.
			got = "x";
			reader = new Thread(() => got = queue.Dequeue(-1));
			reader.Start();
			Thread.Sleep(200);
			queue.WaitRead = false;
			Assert.True(reader.Join(5000));
			Assert.Null(got);
		}

		/// <summary>
		/// RadikaApp.OnScheduleComplete replaces a delayed work by cancelling it and adding
		/// another; WorkComplete reports each run and what it threw.
		/// </summary>
		[Fact]
		public void WorkerThreadQueue_RunsDueWorkAndCancelsWaitingWork()
		{
			var queue = new WorkerThreadQueue();
			var ran = new List<object>();
			var completed = new List<WorkerThreadQueue.WorkCompleteEventArgs>();
			var done = new ManualResetEvent(false);
			queue.WorkComplete += (s, e) =>
			{
				lock (completed) completed.Add(e);
				if (e.Name == "second") done.Set();
			};
			lock (queue.SyncObject)
			{
				queue.AddWork(p => { lock (ran) ran.Add(p); }, "old", "action", 1);
				queue.CancelWork("action");
				Assert.False(queue.ContainsWork("action"));
				queue.AddWork(p => { lock (ran) ran.Add(p); }, "new", "action", 1);
				Assert.True(queue.ContainsWork("action"));
			}
			queue.AddWork(p => throw new InvalidOperationException("boom"), null, "second", 1);
			Assert.True(done.WaitOne(10000));
			Assert.Equal(new object[] { "new" }, ran);
			lock (completed)
			{
				Assert.Equal(new[] { "action", "second" }, completed.Select(x => x.Name));
				Assert.Null(completed[0].Error);
				Assert.Equal("boom", completed[1].Error.Message);
			}
			Assert.False(queue.ContainsWork("action"));
		}

		[Fact]
		public void PluginSetting_ParamTextRoundTrip()
		{
			var param = new NameValueCollection
			{
				{ "keyword", "ニュース & <特集>" },
				{ "lines", "a\r\nb\n" },
				{ "nested", PluginSetting.ParamToParamText("Inner", new NameValueCollection { { "x", "1" } }) },
			};
			var back = PluginSetting.ParamTextToParam(PluginSetting.ParamToParamText("ScheduleSetting", param));
			Assert.Equal(param.AllKeys, back.AllKeys);
			foreach (string key in param) Assert.Equal(param[key], back[key]);
			Assert.Equal("1", PluginSetting.ParamTextToParam(back["nested"])["x"]);

			Assert.Empty(PluginSetting.ParamTextToParam(null));
			Assert.Empty(PluginSetting.ParamTextToParam("not <xml"));
		}

		class Macro : ReplaceMacro
		{
			public Macro()
			{
				AddReplaceKeyword("YEA", "2024", "日付.年", "");
				AddReplaceKeyword("NAM", "番組", "名前.名前1", "");
				AddReplaceKeyword("EXT", null, "拡張子", "");
			}
		}

		[Fact]
		public void ReplaceMacro_ReplacesEachKeywordAndKeepsOtherAt()
		{
			Assert.Equal("2024_番組-2024.@NA @x mail@", new Macro().DoReplace("@YEA_@NAM-@YEA.@EXT@NA @x mail@"));
		}
	}
}
