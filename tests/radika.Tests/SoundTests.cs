using System;
using System.IO;
using System.Linq;
using System.Threading;
using DorteRa.Sound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// BlockingPCMStream, the ring buffer between the sound streams and their device threads.
	/// </summary>
	public class SoundTests
	{
		static byte[] Bytes(int from, int count)
		{
			return Enumerable.Range(from, count).Select(x => (byte)x).ToArray();
		}

		static byte[] ReadAll(BlockingPCMStream s)
		{
			var buf = new byte[s.Length];
			return buf.Take(s.Read(buf, 0, buf.Length)).ToArray();
		}

		[Fact]
		public void BlockingPCMStream_BuffersInOrderAcrossItsEnd()
		{
			// 100 ms of 1000 Hz 16 bit mono is 200 bytes.
			using (var s = new BlockingPCMStream(1000, 16, 1, 100))
			{
				Assert.Equal(200, s.Length);
				// ReadableEvent is unset while the buffer is empty.
				Assert.False(s.ReadableEvent.WaitOne(0));
				s.Write(Bytes(0, 150), 0, 150);
				Assert.True(s.ReadableEvent.WaitOne(0));
				var buf = new byte[100];
				Assert.Equal(100, s.Read(buf, 0, 100));
				Assert.Equal(Bytes(0, 100), buf);
				s.Write(Bytes(150, 150), 0, 150);
				// 50 bytes were left after the read, and 150 more fill the 200 exactly, wrapping
				// past the end.
				Assert.Equal(0, s.WritableSize);
				Assert.Equal(Bytes(100, 200), ReadAll(s));
				// Draining the buffer resets the event.
				Assert.False(s.ReadableEvent.WaitOne(0));
			}
		}

		[Fact]
		public void BlockingPCMStream_WriterWaitsForRoomUntilReleased()
		{
			using (var s = new BlockingPCMStream(1000, 16, 1, 100))
			{
				s.Write(Bytes(0, 200), 0, 200);
				var writer = new Thread(() => s.Write(Bytes(200, 50), 0, 50));
				writer.Start();
				Thread.Sleep(200);
				Assert.True(writer.IsAlive);
				var buf = new byte[100];
				// Freeing 30 bytes is less than the 50 bytes pending, so the writer keeps waiting;
				// Write waits until the whole count fits.
				s.Read(buf, 0, 30);
				Thread.Sleep(200);
				Assert.True(writer.IsAlive);
				s.Read(buf, 0, 100);
				Assert.True(writer.Join(5000));
				// The 70 bytes left from the first write plus the writer's 50 make 120 bytes,
				// starting at 130.
				Assert.Equal(Bytes(130, 120), ReadAll(s));

				// Clearing WaitWrite (a device thread ending) releases a waiting writer with what fitted.
				s.Write(Bytes(0, 190), 0, 190);
				int written = -1;
				writer = new Thread(() => written = s.WriteEx(Bytes(0, 50), 0, 50));
				writer.Start();
				Thread.Sleep(200);
				Assert.True(writer.IsAlive);
				s.WaitWrite = false;
				Assert.True(writer.Join(5000));
				// 190 bytes were held, so only 10 fitted when the writer was released.
				Assert.Equal(10, written);
				// With WaitWrite cleared and the buffer full, Write throws instead of waiting.
				Assert.Throws<IOException>(() => s.Write(new byte[1], 0, 1));
			}
		}
	}
}
