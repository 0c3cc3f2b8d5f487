using System;
using System.IO;
using System.Linq;
using System.Threading;
using DorteRa.Sound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// The sound output streams that RadikaPlayingTask plays through, set as it sets them (Volume is 0
	/// when muted), checked in the WAV that the device stand-in writes of what it played.
	/// </summary>
	public class PlaybackTests
	{
		[Theory]
		[InlineData("DSound", "RADIKA_DSOUND_WAV")]
		[InlineData("WaveOut", "RADIKA_WAVEOUT_WAV")]
		public void VolumeBoostAndMuteReachThePlayedSamples_LevelMeterReadsThem(string api, string variable)
		{
			string wav = Path.GetTempFileName();
			Environment.SetEnvironmentVariable(variable, wav);
			const int second = 8000;
			short[] tone = Enumerable.Range(0, second).Select(i => (short)(i % 2 == 0 ? 8000 : -8000)).ToArray();
			byte[] data = new byte[tone.Length * 2];
			Buffer.BlockCopy(tone, 0, data, 0, data.Length);
			try
			{
				// 8 kHz, 16 bit, mono, 100 ms of buffer.
				using (BaseSoundOutputStream output = api == "DSound"
					? (BaseSoundOutputStream)new DSoundOutputStream(null, 8000, 16, 1, 100)
					: new WaveOutputStream(null, 8000, 16, 1, 100))
				{
					output.Volume = 0.5;
					output.VolumeBoost = 150;
					output.Write(data, 0, data.Length);
					// The meter reads the boosted signal still queued: 8000 x 1.5 of full scale.
					Assert.InRange(output.CurrentLvel[0], 0.36, 0.37);
					Assert.InRange(output.MaxLevel[0], 0.36, 0.37);
					Thread.Sleep(500);

					output.Volume = 0.0;
					output.Write(data, 0, data.Length);
					Thread.Sleep(500);
				}

				byte[] file = File.ReadAllBytes(wav);
				short[] played = new short[(file.Length - 44) / 2];
				Buffer.BlockCopy(file, 44, played, 0, played.Length * 2);
				// 8000 x 1.5 x 0.5; the muted second is silence, and nothing played unscaled.
				Assert.Equal(second, played.Count(x => Math.Abs(Math.Abs(x) - 6000) <= 2));
				Assert.True(played.Length > second * 3 / 2);
				Assert.All(played, x => Assert.True(x == 0 || Math.Abs(Math.Abs(x) - 6000) <= 2, x.ToString()));
			}
			finally
			{
				Environment.SetEnvironmentVariable(variable, null);
				File.Delete(wav);
			}
		}
	}
}
