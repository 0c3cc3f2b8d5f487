using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Forms;

namespace radika {
	// http://schemas.microsoft.com/winfx/2006/xaml/presentation でのネームスペースの設定には
	// アセンブリの WindowsBase, PresentationCore, PresentationFramework が必要
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Interop; //IntPtr を得るのに System.Windows で問題ないが WindowInteropHelper のために追加
	using System.Windows.Media.Effects;
	using System.Web;	
	using System.Runtime;
	using System.Security;

	public class CompleteActionExecutingEventArgs : CancelEventArgs {
		public CompleteAction Action { get; private set; }
		/// <summary>
		/// Cancel starts false, so the action runs unless a handler sets Cancel to true.
		/// </summary>
		public CompleteActionExecutingEventArgs(CompleteAction action) : base(false) { Action = action; }
	} // CompleteActionExecutingEventArgs

	public class RadikaEventArgs : EventArgs {
		public string Message { get; private set; }
		public RadikaEventArgs(string mss) {
			// Both null and empty throw ArgumentNullException, so Message is never null or empty.
			if(string.IsNullOrEmpty(mss)){ throw(new ArgumentNullException("mss")); }
			Message = mss;
		} // RadikaEventArgs.ctor
	} // RadikaEventArgs

	public class RadikaErrorEventArgs : RadikaEventArgs {
		public Exception Err { get; private set; }
		public RadikaErrorEventArgs(Exception err) : this("エラーが発生しました。", err) {}
		public RadikaErrorEventArgs(string mss, Exception err) : base(mss) {
			// The base constructor runs first, so an empty message throws before err is checked.
			if(err == null){ throw(new ArgumentNullException("err")); }
			Err = err;
		} // RadikaErrorEventArgs.ctor
	} // RadikaErrorEventArgs
}
