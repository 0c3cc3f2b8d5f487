using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// AACのAMFパケットを外部プログラムの標準入力へ流す<see cref="IAMFWriterPlugin"/>です。設定は<see cref="PipeDialog"/>で行います。
	/// </summary>
	/// <remarks>
	/// The program gets the arguments with the pipe macros (RadikaPipeReplaceMacro) replaced, %FIL%
	/// being the output file name made unique with the extension setting; the program writes that
	/// file itself, so none is created here. HeaderType chooses what goes down the pipe: ADTS AAC,
	/// FLV, or the decoded PCM raw or as RIFF/WAVE with a data size of 0 or 0xFFFFFFFF.
	/// </remarks>
	[Guid("9C2D7902-B412-4D92-AFDB-1AD2EF4F8059")]
	public class PipeAMFWriterPlugin : BaseAMFWriterPlugin, IAMFAACPacketWriterPlugin
	{
		public string Path { get; set; }
		public string Args { get; set; }
		public string ExtensionSetting { get; set; }
		public PipeOutputType HeaderType { get; set; }

		public PipeAMFWriterPlugin()
		{
			if (Path == null) Path = "";
			if (Args == null) Args = "";
			if (ExtensionSetting == null) ExtensionSetting = ".wav";
		}

		public override string Title
		{
			get { return "パイプ"; }
		}

		public override string Description
		{
			get { return "AMFパケットを外部プログラムの標準入力に出力します。"; }
		}

		public override string Extension
		{
			get
			{
				string ext = ExtensionSetting ?? "";
				return ext.Length == 0 || ext.StartsWith(".") ? ext : "." + ext;
			}
		}

		protected override Dictionary<string, string> SettingParams
		{
			get
			{
				var dic = new Dictionary<string, string>();
				dic["Path"] = Path;
				dic["Args"] = Args;
				dic["ExtensionSetting"] = ExtensionSetting;
				dic["HeaderType"] = HeaderType.ToString();
				return dic;
			}
			set
			{
				if (value == null) value = new Dictionary<string, string>();
				string s;
				if (value.TryGetValue("Path", out s)) Path = s;
				if (value.TryGetValue("Args", out s)) Args = s;
				if (value.TryGetValue("ExtensionSetting", out s)) ExtensionSetting = s;
				PipeOutputType type;
				if (value.TryGetValue("HeaderType", out s) && Enum.TryParse(s, out type) && Enum.IsDefined(typeof(PipeOutputType), type))
				{
					HeaderType = type;
				}
			}
		}

		public override DialogResult ShowDialog(IWin32Window window)
		{
			var dlg = new PipeDialog();
			dlg.Path = Path;
			dlg.Args = Args;
			dlg.ExtensionSetting = ExtensionSetting;
			dlg.HeaderType = HeaderType;
			if (dlg.ShowDialog(window) == DialogResult.OK)
			{
				Path = dlg.Path;
				Args = dlg.Args;
				ExtensionSetting = dlg.ExtensionSetting;
				if ((int)dlg.HeaderType >= 0)
				{
					HeaderType = dlg.HeaderType;
				}
				return DialogResult.OK;
			}
			return DialogResult.Cancel;
		}

		public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
		{
			if (string.IsNullOrEmpty(outputFileName))
			{
				throw new ArgumentNullException("outputFileName");
			}
			if (string.IsNullOrEmpty(Path))
			{
				throw new AMFWriterException("パイプ出力のプログラムが設定されていません。");
			}
			// The same numbering as CreateStream, without creating the file.
			string name = outputFileName + Extension;
			for (int i = 1; File.Exists(name) || Directory.Exists(name); i++)
			{
				name = outputFileName + "(" + i.ToString(new string('0', Math.Max(numberDigits, 1))) + ")" + Extension;
			}
			outputFileName = name;

			var info = new ProcessStartInfo(Path, new RadikaPipeReplaceMacro(idTag, outputFileName).DoReplace(Args ?? ""))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				CreateNoWindow = true,
			};
			Process process;
			try
			{
				process = Process.Start(info);
			}
			catch (Win32Exception ex)
			{
				throw new AMFWriterException("パイプ出力のプログラムを起動できませんでした。", ex);
			}
			Stream pipe = process.StandardInput.BaseStream;
			IAMFWriter writer;
			try
			{
				switch (HeaderType)
				{
					case PipeOutputType.FLV:
						writer = new FLVWriter(pipe, FLVWriter.FLVFlag.audio, false);
						break;
					case PipeOutputType.PCM_RAW:
						writer = new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(pipe));
						break;
					case PipeOutputType.WAVE_SampleSizeZero:
						writer = new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(new WaveHeaderStream(pipe, 0)));
						break;
					case PipeOutputType.WAVE_SampleSizeMax:
						writer = new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(new WaveHeaderStream(pipe, uint.MaxValue)));
						break;
					default:
						writer = new AACAMF_To_ADTSAACWriter(pipe);
						break;
				}
			}
			catch (IOException ex)
			{
				pipe.Dispose();
				process.Dispose();
				throw new AMFWriterException("AACデコーダーが作成できませんでした。", ex);
			}
			return new PipeWriter(writer, process);
		}

		/// <summary>
		/// Closes the pipe on Dispose and gives the program a little time to finish its file.
		/// </summary>
		class PipeWriter : IAMFWriter
		{
			IAMFWriter _writer;
			Process _process;

			public PipeWriter(IAMFWriter writer, Process process)
			{
				_writer = writer;
				_process = process;
			}

			public bool Initialized
			{
				get { return _writer.Initialized; }
			}

			public void Write(AMFPacket packet)
			{
				_writer.Write(packet);
			}

			public void Dispose()
			{
				if (_process == null)
				{
					return;
				}
				try
				{
					_writer.Dispose();
				}
				catch (IOException)
				{
				}
				finally
				{
					_process.WaitForExit(10000);
					_process.Dispose();
					_process = null;
				}
			}
		}

		/// <summary>
		/// Puts a RIFF/WAVE header with the given data size before the PCM once the decoder passes
		/// the format.
		/// </summary>
		class WaveHeaderStream : BasePCMStream
		{
			Stream _stream;
			readonly uint _dataSize;
			int _samplerate;
			short _channels;
			short _bit;

			public WaveHeaderStream(Stream stream, uint dataSize)
			{
				_stream = stream;
				_dataSize = dataSize;
			}

			public override short Channels { get { return _channels; } }
			public override short Bit { get { return _bit; } }
			public override int Samplerate { get { return _samplerate; } }
			public override bool InitializedFormat { get { return _samplerate > 0; } }

			public override void InitializeFormat(int samplerate, short channels, short bit)
			{
				if (InitializedFormat)
				{
					base.InitializeFormat(samplerate, channels, bit);
					return;
				}
				byte[] header = PCMAMF_To_WaveWriter.CreateHeader(samplerate, channels, bit, _dataSize);
				_stream.Write(header, 0, header.Length);
				_samplerate = samplerate;
				_channels = channels;
				_bit = bit;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				_stream.Write(buffer, offset, count);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && _stream != null)
				{
					_stream.Dispose();
					_stream = null;
				}
				base.Dispose(disposing);
			}

			public override bool CanWrite { get { return _stream != null; } }
			public override void Flush() { if (_stream != null) _stream.Flush(); }
		}
	}
}
