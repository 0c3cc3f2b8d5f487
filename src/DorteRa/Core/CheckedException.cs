using System;

namespace DorteRa.Core
{
	/// <summary>
	/// 想定された(利用者に知らせて処理を続けられる)失敗を表す例外の基底クラスです。
	/// </summary>
	public class CheckedException : Exception
	{
		public CheckedException() { }

		public CheckedException(string message) : base(message) { }

		/// <summary>
		/// The cause's message becomes this exception's message.
		/// </summary>
		public CheckedException(Exception innerException)
			: base(innerException != null ? innerException.Message : null, innerException) { }

		public CheckedException(string message, Exception innerException) : base(message, innerException) { }
	}
}
