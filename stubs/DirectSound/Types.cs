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
	/// パラメトリックイコライザ。The stand-in filters what its buffer plays with one peaking biquad
	/// (the Audio EQ Cookbook's) at Center, Bandwidth and Gain.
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

		// Filter state per channel: the last two inputs and outputs.
		private double[] _x1, _x2, _y1, _y2;

		/// <summary>
		/// Filters interleaved samples in place. A band at or above half the sample rate, or with
		/// no gain, passes the sound unchanged.
		/// </summary>
		internal void Process(double[] samples, int count, int channels, int samplesPerSecond)
		{
			EffectsParamEq p = _parameters;
			if (p.Gain == 0 || p.Center >= samplesPerSecond / 2.0)
			{
				return;
			}

			if (_x1 == null || _x1.Length != channels)
			{
				_x1 = new double[channels];
				_x2 = new double[channels];
				_y1 = new double[channels];
				_y2 = new double[channels];
			}

			double a = Math.Pow(10.0, p.Gain / 40.0);
			double w0 = 2 * Math.PI * p.Center / samplesPerSecond;
			double octaves = p.Bandwidth / 12.0;
			double alpha = Math.Sin(w0) * Math.Sinh(Math.Log(2.0) / 2 * octaves * w0 / Math.Sin(w0));
			double a0 = 1 + alpha / a;
			double b0 = (1 + alpha * a) / a0, b1 = -2 * Math.Cos(w0) / a0, b2 = (1 - alpha * a) / a0;
			double a1 = -2 * Math.Cos(w0) / a0, a2 = (1 - alpha / a) / a0;

			for (int i = 0; i < count; i++)
			{
				int c = i % channels;
				double x = samples[i];
				double y = b0 * x + b1 * _x1[c] + b2 * _x2[c] - a1 * _y1[c] - a2 * _y2[c];
				_x2[c] = _x1[c];
				_x1[c] = x;
				_y2[c] = _y1[c];
				_y1[c] = y;
				samples[i] = y;
			}
		}
	}
}
