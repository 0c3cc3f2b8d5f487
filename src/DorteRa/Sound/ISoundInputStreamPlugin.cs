using System;
using System.Collections.Generic;

namespace DorteRa.Sound
{
	/// <summary>
	/// サウンド入力ストリームを作成するプラグイン
	/// </summary>
	/// <remarks>
	/// Plug-ins are found by AssemblyPluginLoader through the [Guid] of the class.
	/// </remarks>
	public interface ISoundInputStreamPlugin
	{
		/// <summary>
		/// プラグイン名
		/// </summary>
		string Title { get; }

		/// <summary>
		/// プラグインの識別子
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// 使用できる入力デバイス
		/// </summary>
		IEnumerable<SoundDeviceItem> Devices { get; }

		/// <summary>
		/// 指定したデバイスの入力ストリームを作成します。
		/// </summary>
		/// <param name="deviceID">Devicesで得たID。null又は空なら既定のデバイス。</param>
		BaseSoundInputStream Create(string deviceID, int samplesPerSecond, short bit, short channel, int bufferMillSeconds);
	}
}
