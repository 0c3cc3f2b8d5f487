using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// DirectSoundの録音デバイスをAudioCaptureTunerDevicePluginの入力として出すプラグイン。
	/// IDはDSoundInputStreamと同じドライバのGUIDなので、DirectSoundキャプチャの設定のデバイスがそのまま使える。
	/// </summary>
	[Guid("0E3B5F0A-6C1D-4B7E-9F52-3A8D2C41B7E6")]
	public class DSoundInputStreamPlugin : ISoundInputStreamPlugin
	{
		public string Title
		{
			get { return "DirectSound"; }
		}

		public Guid Guid
		{
			get { return this.GetType().GUID; }
		}

		public IEnumerable<SoundDeviceItem> Devices
		{
			get { return DSoundInputStream.DeviceItems.Select(x => new SoundDeviceItem { Name = x.Name, ID = x.ID }).ToArray(); }
		}

		public BaseSoundInputStream Create(string deviceID, int samplesPerSecond, short bit, short channel, int bufferMillSeconds)
		{
			return new DSoundInputStream(deviceID, samplesPerSecond, bit, channel);
		}
	}
}
