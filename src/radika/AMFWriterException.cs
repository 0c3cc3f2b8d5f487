/*
 * Checked exception for writer failures; each constructor passes its message, its inner exception
 * or both straight to the base class.
 */
using System;

namespace radika
{
	public class AMFWriterException : DorteRa.Core.CheckedException
	{
		public AMFWriterException(string mss)		: base(mss)	{	}
		public AMFWriterException(Exception err)	: base(err)	{	}
		public AMFWriterException(string mss, Exception err)	: base(mss, err)	{	}
	}
}
