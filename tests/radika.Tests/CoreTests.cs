using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DorteRa.Core;
using DorteRa.Core.Radio;
using DorteRa.Scheduler;
using Xunit;

namespace radika.Tests
{
	public class CoreTests
	{
		[Fact]
		public void AssemblyPluginLoader_FindsClassesByInterfaceAndGuid()
		{
			// This loads every class in the plug-in directory that implements the interface.
			var sources = AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory();
			var guids = sources.Select(x => x.GetType().GUID).ToList();
			Assert.Contains(typeof(RadikoProgramGeterPlugin).GUID, guids);
			Assert.Contains(typeof(NHKProgramGeterPlugin).GUID, guids);
			Assert.Contains(typeof(TBSProgramGeterPlugin).GUID, guids);
			// GUIDs must be unique, or a lookup by GUID could match more than one class.
			Assert.Equal(guids.Count, guids.Distinct().Count());

			// This GUID must stay equal to the NHK getter's class GUID.
			Guid nhk = new Guid("572254B2-447E-45f0-B9C5-759A44774BF8");
			Assert.IsType<NHKProgramGeterPlugin>(AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory(nhk));
			// An unknown GUID throws instead of returning null.
			Assert.Throws<AssemblyPluginLoaderException>(() => AssemblyPluginLoader<IRadioProgramGeterPlugin>.CreatePluginInstanceDirectory(Guid.NewGuid()));

			// As RadikaForm checks its built-in plug-ins: by the file of an assembly.
			string dorteRa = typeof(WeeklySchedulePlugin).Assembly.Location;
			Assert.IsType<WeeklySchedulePlugin>(AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstance(dorteRa, typeof(WeeklySchedulePlugin).GUID));
			Assert.Throws<AssemblyPluginLoaderException>(() => AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstance(dorteRa, nhk));
			string notAssembly = Path.GetTempFileName();
			try
			{
				// An empty temp file is not an assembly, and that failure also surfaces as
				// AssemblyPluginLoaderException.
				Assert.Throws<AssemblyPluginLoaderException>(() => AssemblyPluginLoader<ISchedulePlugin>.CreatePluginInstance(notAssembly, nhk));
			}
			finally
			{
				File.Delete(notAssembly);
			}
		}

		[Fact]
		public void RingBuffer_KeepsOrderAcrossTheEndAndTakesWhatFits()
		{
			var ring = new RingBuffer<byte>(5);
			Assert.Equal(3u, ring.Write(new byte[] { 1, 2, 3 }, 0, 3));
			Assert.Equal(new byte[] { 1, 2 }, ring.Read(2));
			// One byte is still held in the capacity of 5, so only 4 of the 5 offered fit (4, 5,
			// 6, 7), wrapping past the end. The 8 is dropped.
			Assert.Equal(4u, ring.Write(new byte[] { 9, 4, 5, 6, 7, 8 }, 1, 5));
			var buf = new byte[6];
			Assert.Equal(5u, ring.Read(buf, 1, 5));
			// buf[0] is left untouched because the read starts at offset 1.
			Assert.Equal(new byte[] { 0, 3, 4, 5, 6, 7 }, buf);
			Assert.Equal(0u, ring.ReadableSize);

			// RTMPTClient grows its buffer by moving the old one's content into a bigger one.
			ring.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
			ring.Read(2);
			ring.Write(new byte[] { 5, 6, 7 }, 0, 3);
			var bigger = new RingBuffer<byte>(8);
			// Writing from another ring drains it, and the content stays in order across its wrap.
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
			// The lower bound sits below 300 ms to leave slack for timer resolution.
			Assert.True(watch.ElapsedMilliseconds >= 250);

			string got = null;
			// A timeout of -1 waits with no limit.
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
			// Clearing WaitRead frees a blocked Dequeue(-1), which then returns null.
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
			// Holding SyncObject keeps the worker from running "old" between AddWork and
			// CancelWork.
			lock (queue.SyncObject)
			{
				queue.AddWork(p => { lock (ran) ran.Add(p); }, "old", "action", 1);
				queue.CancelWork("action");
				Assert.False(queue.ContainsWork("action"));
				queue.AddWork(p => { lock (ran) ran.Add(p); }, "new", "action", 1);
				Assert.True(queue.ContainsWork("action"));
			}
			// The exception is not rethrown; it reaches WorkComplete as Error.
			queue.AddWork(p => throw new InvalidOperationException("boom"), null, "second", 1);
			Assert.True(done.WaitOne(10000));
			Assert.Equal(new object[] { "new" }, ran);
			lock (completed)
			{
				Assert.Equal(new[] { "action", "second" }, completed.Select(x => x.Name));
				Assert.Null(completed[0].Error);
				Assert.Equal("boom", completed[1].Error.Message);
			}
			// Work that has run no longer counts as contained.
			Assert.False(queue.ContainsWork("action"));
		}
	}
}
