// Stand-in for Managed DirectX (Microsoft.DirectX.DirectSound.dll), which no package serves.
// Only the members DorteRa and radika call are here. See Device.cs for what the device does.
using System;

namespace Microsoft.DirectX.DirectSound
{
	/// <summary>
	/// DirectSoundの失敗。Managed DirectX と同じく ApplicationException から派生します。
	/// </summary>
	internal class DirectSoundException : ApplicationException
	{
		public DirectSoundException(string message)
			: base(message)
		{
		}
	}

	public enum CooperativeLevel
	{
		Priority = 2,
	}

	[Flags]
	public enum BufferPlayFlags
	{
		Looping = 1,
	}

	[Flags]
	public enum LockFlag
	{
		None = 0,
	}

	public enum WaveFormatTag : short
	{
		Pcm = 1,
	}

	/// <summary>
	/// WAVEFORMATEX
	/// </summary>
	public struct WaveFormat
	{
		public WaveFormatTag FormatTag { get; set; }
		public short Channels { get; set; }
		public int SamplesPerSecond { get; set; }
		public short BitsPerSample { get; set; }
		public short BlockAlign { get; set; }
		public int AverageBytesPerSecond { get; set; }
	}

	/// <summary>
	/// DSBUFFERDESC
	/// </summary>
	public class BufferDescription
	{
		public WaveFormat Format { get; set; }
		public int BufferBytes { get; set; }
		public bool ControlPositionNotify { get; set; }
		public bool GlobalFocus { get; set; }
		public bool ControlEffects { get; set; }
		public bool ControlVolume { get; set; }
	}

	/// <summary>
	/// DSCBUFFERDESC
	/// </summary>
	public class CaptureBufferDescription
	{
		public WaveFormat Format { get; set; }
		public int BufferBytes { get; set; }
	}

	/// <summary>
	/// DSEFFECTDESC
	/// </summary>
	public struct EffectDescription
	{
		public Guid GuidEffectClass { get; set; }
	}

	public static class DSoundHelper
	{
		/// <summary>
		/// GUID_DSFX_STANDARD_PARAMEQ
		/// </summary>
		public static readonly Guid StandardParamEqGuid = new Guid("120CED89-3BF4-4173-A132-3CB406CF3231");
	}

	/// <summary>
	/// DSFXParamEq. Center in Hz, Bandwidth in semitones, Gain in dB.
	/// </summary>
	public struct EffectsParamEq
	{
		public float Center { get; set; }
		public float Bandwidth { get; set; }
		public float Gain { get; set; }
	}

	/// <summary>
	/// パラメトリックイコライザ。The stand-in keeps the parameters; it does not filter the sound.
	/// </summary>
	public class ParamEqEffect
	{
		public const float GainMin = -15.0f;
		public const float GainMax = 15.0f;
		private const float CenterMin = 80.0f;
		private const float CenterMax = 16000.0f;
		private const float BandwidthMin = 1.0f;
		private const float BandwidthMax = 36.0f;

		private EffectsParamEq _parameters = new EffectsParamEq { Center = 8000, Bandwidth = 12, Gain = 0 };

		internal ParamEqEffect()
		{
		}

		public EffectsParamEq AllParameters
		{
			get
			{
				return _parameters;
			}

			set
			{
				// Out-of-range values fail as DSERR_INVALIDPARAM does.
				if (value.Gain < GainMin || value.Gain > GainMax ||
					value.Center < CenterMin || value.Center > CenterMax ||
					value.Bandwidth < BandwidthMin || value.Bandwidth > BandwidthMax)
				{
					throw new DirectSoundException("DSERR_INVALIDPARAM: ParamEq");
				}

				_parameters = value;
			}
		}
	}
}
