using System;
using System.Windows;
using System.Windows.Interop;

namespace radika
{
    /// <summary>
    /// WPF の要素から Windows Forms のダイアログの親ウィンドウを得る拡張メソッドです。
    /// </summary>
    public static class WpfExtensions
    {
        /// <summary>
        /// 要素を表示しているウィンドウ(要素がウィンドウならそれ自身)のハンドルを IWin32Window として返します。
        /// まだウィンドウに載っていなければハンドルは 0 で、ダイアログは親を持たずに開きます。
        /// </summary>
        public static System.Windows.Forms.IWin32Window GetIWin32Window(this DependencyObject element)
        {
            var window = element as Window ?? Window.GetWindow(element);
            var handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            return new Win32Window(handle);
        }

        sealed class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
