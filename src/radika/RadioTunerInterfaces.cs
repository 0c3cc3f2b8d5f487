using System;
using System.Collections.Generic;
using System.Threading;
using DorteRa.Core;

namespace radika
{
	/// <summary>
	/// キャプチャの前に選局するラジオチューナー。Channelは周波数[Hz]。
	/// </summary>
	public interface IRadioTuner : IDisposable
	{
		TunerModeType DefaultTunerMode { get; }
		TunerModeType AvailableTunerMode { get; }

		/// <summary>
		/// バンドを切り替える。切り替えるとそのバンドの最低周波数に合う。
		/// </summary>
		TunerModeType TunerMode { get; set; }

		/// <summary>
		/// The value is in Hz, and an int holds up to about 2.1 GHz. For example, 80 MHz is
		/// 80000000.
		/// </summary>
		int Channel { get; set; }
		int MinChannel { get; }
		int MaxChannel { get; }
		int TuningGranularity { get; }

		bool SignalPresent { get; }
		double SignalStrength { get; }
		Dictionary<string, object> TunerInformation { get; }

		/// <summary>
		/// 次の局を探して合わせ、その周波数を返す。cancelがシグナル状態になるとRadioTunerException。
		/// </summary>
		int AutoScan(bool up, int skip, WaitHandle cancel);
	}

	/// <summary>
	/// ラジオチューナーのプラグイン。AssemblyPluginLoader&lt;IRadioTunerPlugin&gt;がクラスの[Guid]で見つける。
	/// </summary>
	public interface IRadioTunerPlugin
	{
		Guid Guid { get; }
		string Title { get; }
		string Description { get; }

		/// <summary>
		/// 設定テキスト(使うデバイス)
		/// </summary>
		string Setting { get; set; }

		/// <exception cref="RadioTunerException">デバイスが開けない</exception>
		IRadioTuner Create();
	}

	/// <summary>
	/// This derives from CheckedException, so handlers that catch CheckedException also catch tuner
	/// errors.
	/// </summary>
	public class RadioTunerException : CheckedException
	{
		public RadioTunerException(string message) : base(message) { }
		public RadioTunerException(string message, Exception innerException) : base(message, innerException) { }
	}
}
