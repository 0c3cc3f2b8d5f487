using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DorteRa.Core;
using DorteRa.Sound;
using Microsoft.DirectX.DirectSound;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// The sound output streams that RadikaPlayingTask plays through, set as it sets them (Volume is 0
	/// when muted), and the equalizer through the app, checked in the WAV that the device stand-in writes
	/// of what it played.
	/// </summary>
	public class PlaybackTests
	{
		/// <summary>The 16-bit samples in the WAV a device stand-in writes of what it played (it may still hold the file).</summary>
		static short[] Played(string wav)
		{
			byte[] file;
			using (var stream = new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				file = new byte[stream.Length];
				stream.Read(file, 0, file.Length);
			}
			short[] played = new short[(file.Length - 44) / 2];
			Buffer.BlockCopy(file, 44, played, 0, played.Length * 2);
			return played;
		}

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

				short[] played = Played(wav);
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

		/// <summary>
		/// The equalizer: a band moved in its window changes what plays. The capture tuner's 440 Hz tone plays
		/// through the app; the 500 Hz band set to its lowest cuts it.
		/// </summary>
		[Fact]
		public void Equalizer_ABandMovedInItsWindowChangesThePlayedSamples()
		{
			string wav = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("RADIKA_DSOUND_WAV", wav);
			var setting = new NameValueCollection
			{
				{ "StationID", CSVText.ArrayToCSVText(new[] { "TONE", "True" }, true) },
				{ "device", DSoundInputStream.DeviceItems[0].ID },
			};
			var app = new RadikaApp { SoundAPI = SoundAPI.DSound };
			app.TunerDevices.Add(BaseTunerDevicePlugin.CreatePlugin(typeof(AudioCaptureTunerDevicePlugin).GUID, PluginSetting.ParamToParamText("TunerSetting", setting)));
			var station = new RadikaStation("TONE", null);
			app.Stations.Add(station);
			try
			{
				app.PlayStart(station);
				Assert.True(SpinWait.SpinUntil(() => app.EnableEqualizer, 10000));
				Thread.Sleep(1000);
				using (var window = new EqualizerForm(app))
				{
					window.Show();
					window.Controls.OfType<TrackBar>().ElementAt(2).Value = (int)ParamEqEffect.GainMin;     // 500 Hz
					Thread.Sleep(1000);
				}
				app.PlayStop();

				short[] played = Played(wav);
				const int half = 44100;     // half a second of 44.1 kHz stereo
				Func<IEnumerable<short>, double> rms = x => Math.Sqrt(x.Average(v => (double)v * v));
				// A quarter of full scale at first (its peak, which a late start's silence leaves as it is); at
				// the end 440 Hz is down some 12 dB.
				Assert.InRange(played.Take(half).Max(v => Math.Abs((int)v)), 8000, 8400);
				Assert.InRange(rms(played.Skip(played.Length - half)), 1000, 1900);
			}
			finally
			{
				app.Dispose();
				Environment.SetEnvironmentVariable("RADIKA_DSOUND_WAV", null);
				File.Delete(wav);
			}
		}
	}
}
