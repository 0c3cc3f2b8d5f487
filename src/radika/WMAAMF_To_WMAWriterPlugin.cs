using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika
{
	/// <summary>
	/// WMAのAMFパケットをWMA(ASF)ファイルとして出力する<see cref="IAMFWriterPlugin"/>です。
	/// </summary>
	[Guid("DD89A1A1-0118-4F78-90E6-34F6FBE6DABF")]
	public class WMAAMF_To_WMAWriterPlugin : BaseAMFWriterPlugin, IAMFWMAPacketWriterPlugin
	{
		public override string Title
		{
			get { return "WMA"; }
		}

		public override string Description
		{
			get { return "WMAのAMFパケットをWMAファイルとして出力します。"; }
		}

		public override string Extension
		{
			get { return ".wma"; }
		}

		/// <summary>
		/// The tag replaces the description objects of the ASF header.
		/// </summary>
		public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
		{
			return new WMAAMF_To_WMAWriter(CreateStream(ref outputFileName, numberDigits), idTag);
		}

		/// <summary>
		/// No settings: the dialog is not shown.
		/// </summary>
		public override DialogResult ShowDialog(IWin32Window window)
		{
			return DialogResult.OK;
		}

		protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			var wmaWriter = writer as WMAAMF_To_WMAWriter;
			if (wmaWriter == null)
			{
				return false;
			}
			// The clone writes the kept ASF header into the new file first.
			writer = wmaWriter.Clone(CreateStream(ref outputFileName, numberDigits));
			wmaWriter.Dispose();
			return true;
		}
	}
}
