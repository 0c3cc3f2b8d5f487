// Stand-in for IWshRuntimeLibrary, the COM interop assembly of the Windows Script Host Object
// Model (wshom.ocx). radika uses it only to make a Startup-folder shortcut
// (RadikaForm.CreateStartupShortcut): new WshShellClass(), CreateShortcut(path) as IWshShortcut,
// TargetPath, Description, IconLocation, Save(), and Marshal.ReleaseComObject on both objects.
// There is no Windows Script Host here: Save() writes a plain text file at the shortcut's path
// holding what the caller set (not a binary .lnk). So that ReleaseComObject accepts the objects
// (Mono refuses anything but a COM object), both are real COM objects for the runtime: classes
// derived from [ComImport] classes whose unmanaged object is supplied through
// ExtensibleClassFactory, namely a COM callable wrapper of a managed object of this assembly.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace IWshRuntimeLibrary
{
	/// <summary>
	/// IWshShortcut (the members radika uses).
	/// </summary>
	[ComImport, Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWshShortcut
	{
		string TargetPath { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
		string Description { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
		string IconLocation { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
		void Save();
	}

	/// <summary>
	/// The COM class under WshShellClass (CLSID of the WshShell coclass).
	/// </summary>
	[ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class WshShellComObject
	{
	}

	/// <summary>
	/// WshShell: makes shortcut objects.
	/// </summary>
	public class WshShellClass : WshShellComObject
	{
		static WshShellClass()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new ShellObject()));
		}

		/// <summary>
		/// Returns an IWshShortcut for a .lnk path; nothing is written until Save().
		/// </summary>
		public object CreateShortcut(string PathLink)
		{
			return WshShortcutClass.Create(PathLink);
		}
	}

	/// <summary>
	/// The COM class under WshShortcutClass.
	/// </summary>
	[ComImport, Guid("A548B8E4-51D5-4661-8824-DAA1D893DFB2"), ClassInterface(ClassInterfaceType.None)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class WshShortcutComObject : IWshShortcut
	{
		public virtual extern string TargetPath
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] set;
		}
		public virtual extern string Description
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] set;
		}
		public virtual extern string IconLocation
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] set;
		}
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern void Save();
	}

	/// <summary>
	/// WshShortcut: one shortcut file.
	/// </summary>
	public class WshShortcutClass : WshShortcutComObject
	{
		[ThreadStatic]
		static string _creatingPath;

		static WshShortcutClass()
		{
			ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new ShortcutFile(_creatingPath)));
		}

		internal WshShortcutClass()
		{
		}

		internal static WshShortcutClass Create(string path)
		{
			_creatingPath = path;
			try
			{
				return new WshShortcutClass();
			}
			finally
			{
				_creatingPath = null;
			}
		}
	}

	/// <summary>
	/// The object behind a WshShellClass.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public sealed class ShellObject
	{
	}

	/// <summary>
	/// The object behind a WshShortcutClass: Save() writes "Name=value" lines (UTF-8) to the path.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.None)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public sealed class ShortcutFile : IWshShortcut
	{
		const int E_FAIL = unchecked((int)0x80004005);
		readonly string _path;

		public ShortcutFile(string path)
		{
			_path = path;
		}

		public string TargetPath { get; set; }
		public string Description { get; set; }
		public string IconLocation { get; set; }

		public void Save()
		{
			try
			{
				File.WriteAllText(_path,
					"[Shortcut]\n"
					+ "TargetPath=" + TargetPath + "\n"
					+ "Description=" + Description + "\n"
					+ "IconLocation=" + IconLocation + "\n",
					new UTF8Encoding(false));
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				// Errors of a COM method reach the caller as COMException.
				throw new COMException(ex.Message, E_FAIL);
			}
		}
	}
}
