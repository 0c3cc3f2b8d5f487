/*
 * Exception type the program getters throw for missing settings and for wrapped download or parse
 * failures. Each constructor passes straight to CheckedException.
 */
using System;
using System.Net.Sockets;

namespace DorteRa.Core.Radio
{
	public class RadioProgramGeterException : CheckedException
	{
		public RadioProgramGeterException() { }

		public RadioProgramGeterException(Exception err) : base(err) { }

		public RadioProgramGeterException(string mess) : base(mess) { }

		public RadioProgramGeterException(string mess, Exception err) : base(mess, err) { }
	}
}
