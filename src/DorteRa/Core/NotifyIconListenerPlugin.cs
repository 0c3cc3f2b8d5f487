using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DorteRa.Core
{
	/// <summary>
	/// タスクトレイアイコンのクリックの種類
	/// </summary>
	[Flags]
	public enum NotifyIconEventFlag
	{
		/// <summary>
		/// Each kind is its own bit, so one listener can accept several kinds at once. None (0) is
		/// left out of listings because every value contains it.
		/// </summary>
		None = 0,
		LeftClick = 0x0001,
		LeftDoubleClick = 0x0002,
		RightClick = 0x0004,
		RightDoubleClick = 0x0008,
		MiddleClick = 0x0010,
		MiddleDoubleClick = 0x0020,
		XButton1Click = 0x0040,
		XButton1DoubleClick = 0x0080,
		XButton2Click = 0x0100,
		XButton2DoubleClick = 0x0200,
	}

	/// <summary>
	/// クリックしたときのウィンドゥの状態の条件
	/// </summary>
	public enum NotifyIconEventFormFlag
	{
		/// <summary>
		/// 条件なし
		/// </summary>
		None = 0,
		/// <summary>
		/// ウィンドゥが表示されているとき
		/// </summary>
		Visible,
		/// <summary>
		/// ウィンドゥが表示されていない(最小化を含む)とき
		/// </summary>
		Invisible,
	}

	/// <summary>
	/// タスクトレイアイコンのクリックを入力とする入力プラグイン。
	/// 引数は "LeftDoubleClick" のようなNotifyIconEventFlagの名前か、
	/// "LeftDoubleClick,Invisible" のようにNotifyIconEventFormFlagの名前をカンマで続けたもの
	/// </summary>
	public class NotifyIconListenerPlugin : IKeyListenerPlugin, IDisposable
	{
		static readonly Guid _listenerPluginGuid = new Guid("4c2d4c3e-58fb-448e-827e-9ecfc1161e4a");

		/// <summary>
		/// このプラグインのGUID
		/// </summary>
		public static Guid ListenerPluginGuid
		{
			get { return _listenerPluginGuid; }
		}

		NotifyIcon _notifyIcon;
		NotifyIconEventFlag _flags;
		Form _form;
		bool _afterDoubleClick;
		MouseButtons _downButton;

		/// <summary>
		/// 入力があったときに発生する
		/// </summary>
		public event EventHandler<KeyListenerEventArgs> KeyPressed;

		/// <summary>
		/// NotifyIconListenerPluginクラスの新しいインスタンスを初期化する
		/// </summary>
		/// <param name="notifyIcon">クリックを受け取るタスクトレイアイコン</param>
		/// <param name="flags">入力とするクリックの種類</param>
		/// <param name="form">表示されているかを条件にするウィンドゥ</param>
		public NotifyIconListenerPlugin(NotifyIcon notifyIcon, NotifyIconEventFlag flags, Form form)
		{
			// form may be null. Then no ",Visible"/",Invisible" params are listed, and events
			// carry only the plain name.
			if (notifyIcon == null) throw new ArgumentNullException("notifyIcon");
			this._notifyIcon = notifyIcon;
			this._flags = flags;
			this._form = form;
			this._notifyIcon.MouseDown += this.notifyIcon_MouseDown;
			this._notifyIcon.MouseUp += this.notifyIcon_MouseUp;
			this._notifyIcon.MouseDoubleClick += this.notifyIcon_MouseDoubleClick;
		}

		public Guid ListenerGUID
		{
			get { return ListenerPluginGuid; }
		}

		public string Title
		{
			get { return "タスクトレイアイコン"; }
		}

		/// <summary>
		/// 入力とするクリックの種類ごとに、条件なし・表示中・非表示中の3つ
		/// </summary>
		public string[] ListenerParams
		{
			get
			{
				var list = new List<string>();
				foreach (NotifyIconEventFlag flag in Enum.GetValues(typeof(NotifyIconEventFlag)))
				{
					// A kind is listed only if all its bits are set in _flags. With a form,
					// LeftClick|RightClick gives six entries: each name plain, then with
					// ",Visible" and ",Invisible".
					if (flag == NotifyIconEventFlag.None || (this._flags & flag) != flag) continue;
					list.Add(flag.ToString());
					if (this._form != null)
					{
						list.Add(string.Format("{0},{1}", flag, NotifyIconEventFormFlag.Visible));
						list.Add(string.Format("{0},{1}", flag, NotifyIconEventFormFlag.Invisible));
					}
				}
				return list.ToArray();
			}
		}

		public string GetParamTitle(string listenerParam)
		{
			NotifyIconEventFlag flag;
			NotifyIconEventFormFlag formFlag;
			if (!TryParseParam(listenerParam, out flag, out formFlag))
				return listenerParam;
			string title = GetFlagTitle(flag);
			switch (formFlag)
			{
				case NotifyIconEventFormFlag.Visible: return title + " (ウィンドゥ表示中)";
				case NotifyIconEventFormFlag.Invisible: return title + " (ウィンドゥ非表示中)";
				default: return title;
			}
		}

		static string GetFlagTitle(NotifyIconEventFlag flag)
		{
			switch (flag)
			{
				case NotifyIconEventFlag.LeftClick: return "左クリック";
				case NotifyIconEventFlag.LeftDoubleClick: return "左ダブルクリック";
				case NotifyIconEventFlag.RightClick: return "右クリック";
				case NotifyIconEventFlag.RightDoubleClick: return "右ダブルクリック";
				case NotifyIconEventFlag.MiddleClick: return "中クリック";
				case NotifyIconEventFlag.MiddleDoubleClick: return "中ダブルクリック";
				case NotifyIconEventFlag.XButton1Click: return "X1ボタンクリック";
				case NotifyIconEventFlag.XButton1DoubleClick: return "X1ボタンダブルクリック";
				case NotifyIconEventFlag.XButton2Click: return "X2ボタンクリック";
				case NotifyIconEventFlag.XButton2DoubleClick: return "X2ボタンダブルクリック";
				default: return flag.ToString();
			}
		}

		/// <summary>
		/// 引数を読む。"LeftDoubleClick" や "LeftDoubleClick,Invisible"
		/// </summary>
		public static bool TryParseParam(string listenerParam, out NotifyIconEventFlag flag, out NotifyIconEventFormFlag formFlag)
		{
			flag = NotifyIconEventFlag.None;
			formFlag = NotifyIconEventFormFlag.None;
			if (string.IsNullOrEmpty(listenerParam)) return false;
			string[] parts = listenerParam.Split(',');
			// Only "Kind" or "Kind,State" is accepted, so a third part fails. Both names ignore
			// case and surrounding spaces, and a single part leaves formFlag as None.
			if (parts.Length > 2) return false;
			if (!Enum.TryParse(parts[0].Trim(), true, out flag)) return false;
			if (parts.Length == 2 && !Enum.TryParse(parts[1].Trim(), true, out formFlag)) return false;
			return true;
		}

		static NotifyIconEventFlag ToFlag(MouseButtons button, bool doubleClick)
		{
			switch (button)
			{
				case MouseButtons.Left: return doubleClick ? NotifyIconEventFlag.LeftDoubleClick : NotifyIconEventFlag.LeftClick;
				case MouseButtons.Right: return doubleClick ? NotifyIconEventFlag.RightDoubleClick : NotifyIconEventFlag.RightClick;
				case MouseButtons.Middle: return doubleClick ? NotifyIconEventFlag.MiddleDoubleClick : NotifyIconEventFlag.MiddleClick;
				case MouseButtons.XButton1: return doubleClick ? NotifyIconEventFlag.XButton1DoubleClick : NotifyIconEventFlag.XButton1Click;
				case MouseButtons.XButton2: return doubleClick ? NotifyIconEventFlag.XButton2DoubleClick : NotifyIconEventFlag.XButton2Click;
				default: return NotifyIconEventFlag.None;
			}
		}

		/// <summary>
		/// A release is a click unless it ends a double click. Counted here rather than taken from MouseClick:
		/// Mono's NotifyIcon raises no MouseClick at all once it has been double-clicked.
		/// </summary>
		void notifyIcon_MouseUp(object sender, MouseEventArgs e)
		{
			// A double click raises down, up, down, double click, up. The first up still counts as
			// a click. Only the up that ends the double click is swallowed, and only once.
			if (this._afterDoubleClick)
			{
				this._afterDoubleClick = false;
				return;
			}
			this.OnClick(ToFlag(e.Button, false));
		}

		void notifyIcon_MouseDown(object sender, MouseEventArgs e)
		{
			// Remembered so the double-click handler can report the real button.
			this._downButton = e.Button;
		}

		/// <summary>
		/// The button is the one pressed last: Mono's NotifyIcon reports Left for every double click.
		/// </summary>
		void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this._afterDoubleClick = true;
			this.OnClick(ToFlag(this._downButton, true));
		}

		void OnClick(NotifyIconEventFlag flag)
		{
			// An unmapped button gives None, and a kind not enabled in _flags raises nothing.
			if (flag == NotifyIconEventFlag.None || (this._flags & flag) != flag) return;
			var handler = this.KeyPressed;
			if (handler == null) return;

			// The plain name always matches; the name with the window state matches only in
			// that state.
			var formFlag = NotifyIconEventFormFlag.None;
			if (this._form != null)
			{
				// A minimized window counts as invisible even while Visible is true.
				bool visible = this._form.Visible && this._form.WindowState != FormWindowState.Minimized;
				formFlag = visible ? NotifyIconEventFormFlag.Visible : NotifyIconEventFormFlag.Invisible;
			}
			if (formFlag == NotifyIconEventFormFlag.None)
				handler(this, new KeyListenerEventArgs(flag.ToString()));
			else
				handler(this, new KeyListenerEventArgs(flag.ToString(), string.Format("{0},{1}", flag, formFlag)));
		}

		public void Dispose()
		{
			// Unhooking drops the icon's references to this listener. A second call does nothing
			// because _notifyIcon is then null.
			if (this._notifyIcon != null)
			{
				this._notifyIcon.MouseDown -= this.notifyIcon_MouseDown;
				this._notifyIcon.MouseUp -= this.notifyIcon_MouseUp;
				this._notifyIcon.MouseDoubleClick -= this.notifyIcon_MouseDoubleClick;
				this._notifyIcon = null;
			}
		}
	}
}
