/*
 * Adapts a writer that already exists to the plugin interface. Create ignores its arguments, hands
 * back that same instance on every call and blanks the output file name. Title, Description,
 * Extension and ShowDialog all throw NotSupportedException.
 */
using System;
using System.Windows.Forms;

using DorteRa.Sound;

namespace radika
{
	public class InstantAMFWriterPlugin : BaseAMFWriterPlugin
	{
		IAMFWriter _writer;

		public InstantAMFWriterPlugin(IAMFWriter writer)
		{
			if (writer == null)	throw new ArgumentNullException("writer");
			_writer = writer;
		}

		public override string Title
		{
			get { throw new NotSupportedException(); }
		}

		public override string Description
		{
			get { throw new NotSupportedException(); }
		}

		public override string Extension
		{
			get { throw new NotSupportedException(); }
		}

		public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
		{
			// Callers get an empty name rather than one built from the arguments.
			outputFileName = "";
			return _writer;
		}

		public override DialogResult ShowDialog(IWin32Window window)
		{
			throw new NotSupportedException();
		}
	}
}
