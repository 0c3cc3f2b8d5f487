using System;
using System.Runtime.InteropServices;

namespace DorteRa.Sound.COM
{
	/// <summary>
	/// COMメソッドの戻り値 (HRESULT)。負の値が失敗。
	/// </summary>
	public enum HResult : int
	{
		S_OK = 0,
		S_FALSE = 1,
	}

	/// <summary>
	/// HRESULTの検査
	/// </summary>
	public static class HResultExtensions
	{
		/// <summary>
		/// 失敗(負の値)ならCOMExceptionを投げます。S_FALSEなどの成功値では何もしません。
		/// </summary>
		/// <param name="result">戻り値</param>
		/// <param name="message">失敗した操作の名前</param>
		public static void ThrowComException(this HResult result, string message)
		{
			ThrowComException((int)result, message);
		}

		/// <summary>
		/// 失敗(負の値)ならCOMExceptionを投げます。
		/// </summary>
		public static void ThrowComException(this int result, string message)
		{
			if (result < 0)
			{
				throw new COMException(string.Format("{0} (HRESULT 0x{1:X8})", message, result), result);
			}
		}
	}
}
