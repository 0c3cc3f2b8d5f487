/*
 * Routes input from key-listener plug-ins to actions that the program registers, and raises the
 * manager's own KeyPressed event for each binding the input matches. Adding a plug-in to Plugins
 * subscribes the manager to that plug-in's KeyPressed, and removing it unsubscribes. When a
 * plug-in reports input, the manager checks its bindings for that plug-in's GUID and a matching
 * parameter, then looks up the bound action by its key. Nothing fires until Enabled is set to
 * true. The event is passed to the action's invoker thread when the input arrives on another
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorteRa.Core
{
	/// <summary>
	/// キー入力を受け取るプラグイン。入力があったらKeyPressedで、その入力に当てはまる引数の文字列を知らせる
	/// </summary>
	public interface IKeyListenerPlugin
	{
		/// <summary>
		/// プラグインのGUID。KeyBind.ListenerGUIDと比べる
		/// </summary>
		Guid ListenerGUID { get; }

		/// <summary>
		/// プラグインの名前
		/// </summary>
		string Title { get; }

		/// <summary>
		/// 割り当てられる引数の一覧
		/// </summary>
		string[] ListenerParams { get; }

		/// <summary>
		/// 引数の表示名
		/// </summary>
		string GetParamTitle(string listenerParam);

		/// <summary>
		/// 入力があったときに発生する
		/// </summary>
		event EventHandler<KeyListenerEventArgs> KeyPressed;
	}

	/// <summary>
	/// IKeyListenerPlugin.KeyPressedのデータ
	/// </summary>
	public class KeyListenerEventArgs : EventArgs
	{
		/// <summary>
		/// KeyListenerEventArgsクラスの新しいインスタンスを初期化する
		/// </summary>
		/// <param name="listenerParams">この入力に当てはまる引数</param>
		public KeyListenerEventArgs(params string[] listenerParams)
		{
			// A null array becomes empty, so the matching loop in Plugin_KeyPressed finds no
			// parameter instead of throwing.
			this.ListenerParams = listenerParams ?? new string[0];
		}

		/// <summary>
		/// この入力に当てはまる引数
		/// </summary>
		public string[] ListenerParams { get; private set; }
	}

	/// <summary>
	/// 入力プラグインの入力を動作(BindAction)に割り当てて、割り当てた入力があったときKeyPressedを発生させる
	/// </summary>
	public class KeyBindManager
	{
		/// <summary>
		/// This collection hooks and unhooks Plugin_KeyPressed itself, so adding or removing
		/// through Plugins is enough to start or stop listening.
		/// </summary>
		readonly PluginCollection _plugins;
		readonly Collection<BindAction> _bindActions = new Collection<BindAction>();
		readonly Collection<KeyBind> _keyBinds = new Collection<KeyBind>();
		/// <summary>
		/// False by default: input is ignored until the caller turns the manager on.
		/// </summary>
		bool _enabled = false;

		/// <summary>
		/// 割り当てた入力があったときに発生する
		/// </summary>
		public event EventHandler<KeyBindEventArgs> KeyPressed;

		/// <summary>
		/// KeyBindManagerクラスの新しいインスタンスを初期化する
		/// </summary>
		public KeyBindManager()
		{
			// The collection needs its owner so that it can attach the owner's handler to each
			// plug-in.
			this._plugins = new PluginCollection(this);
		}

		/// <summary>
		/// 入力プラグイン
		/// </summary>
		public Collection<IKeyListenerPlugin> Plugins
		{
			get { return this._plugins; }
		}

		/// <summary>
		/// 割り当てられる動作
		/// </summary>
		public Collection<BindAction> BindActions
		{
			get { return this._bindActions; }
		}

		/// <summary>
		/// 入力と動作の割り当て
		/// </summary>
		public Collection<KeyBind> KeyBinds
		{
			get { return this._keyBinds; }
		}

		/// <summary>
		/// falseの間はKeyPressedを発生させない
		/// </summary>
		public bool Enabled
		{
			get { return this._enabled; }
			set { this._enabled = value; }
		}

		/// <summary>
		/// キーの動作を探す。無ければnull
		/// </summary>
		public BindAction FindBindAction(object key)
		{
			foreach (var action in this._bindActions)
			{
				// object.Equals compares boxed values by value, so a key given as the int 3
				// matches another boxed 3. If two actions share a key, the first one registered
				// wins.
				if (object.Equals(action.Key, key)) return action;
			}
			return null;
		}

		/// <summary>
		/// GUIDの入力プラグインを探す。無ければnull
		/// </summary>
		public IKeyListenerPlugin FindPlugin(Guid listenerGUID)
		{
			foreach (var plugin in this._plugins)
			{
				// If plug-ins share a GUID, only the first one added is returned.
				if (plugin.ListenerGUID == listenerGUID) return plugin;
			}
			return null;
		}

		/// <summary>
		/// 引数を比べる。空白と大文字小文字は区別しない
		/// </summary>
		public static bool EqualsParam(string a, string b)
		{
			// Example: " Ctrl + A" and "ctrl+a" both lose their spaces and then compare equal
			// ignoring case. Null, "" and white space alone are all equal to each other.
			return string.Equals(NormalizeParam(a), NormalizeParam(b), StringComparison.OrdinalIgnoreCase);
		}

		static string NormalizeParam(string param)
		{
			if (param == null) return "";
			var sb = new System.Text.StringBuilder(param.Length);
			foreach (char c in param)
			{
				if (!char.IsWhiteSpace(c)) sb.Append(c);
			}
			return sb.ToString();
		}

		void Plugin_KeyPressed(object sender, KeyListenerEventArgs e)
		{
			if (!this._enabled) return;
			var plugin = sender as IKeyListenerPlugin;
			if (plugin == null) return;

			// Enumerates a copy because a handler run synchronously may change KeyBinds. Changing
			// the underlying list during enumeration would throw, and with the copy such changes
			// apply from the next input.
			var binds = new List<KeyBind>(this._keyBinds);
			// Every matching binding raises its own event, so one input can trigger several
			// actions.
			foreach (var bind in binds)
			{
				if (!bind.Enabled || bind.ListenerGUID != plugin.ListenerGUID) continue;
				bool match = false;
				foreach (var param in e.ListenerParams)
				{
					if (EqualsParam(param, bind.ListenerParam))
					{
						match = true;
						break;
					}
				}
				if (!match) continue;

				// A binding whose action is not registered (e.g. a renamed one) does nothing.
				var action = this.FindBindAction(bind.BindActionKey);
				if (action == null) continue;
				this.RaiseKeyPressed(new KeyBindEventArgs(bind, action));
			}
		}

		void RaiseKeyPressed(KeyBindEventArgs e)
		{
			// The event runs on the thread of the action's invoker (the window) when it has one.
			ISynchronizeInvoke invoker = e.BindAction.Invoker;
			// BeginInvoke does not wait, so the plug-in's thread goes on while the window thread
			// handles the event. Without an invoker, or already on its thread, the event is raised
			// synchronously.
			if (invoker != null && invoker.InvokeRequired)
			{
				invoker.BeginInvoke(new Action<KeyBindEventArgs>(this.OnKeyPressed), new object[] { e });
				return;
			}
			this.OnKeyPressed(e);
		}

		protected virtual void OnKeyPressed(KeyBindEventArgs e)
		{
			// Copying the handler to a local keeps an unsubscribe between the null check and the
			// call from leaving a null delegate.
			var handler = this.KeyPressed;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// 入力プラグインの一覧。加えたプラグインの入力を受け取る
		/// </summary>
		class PluginCollection : Collection<IKeyListenerPlugin>
		{
			readonly KeyBindManager _owner;

			public PluginCollection(KeyBindManager owner)
			{
				this._owner = owner;
			}

			protected override void InsertItem(int index, IKeyListenerPlugin item)
			{
				if (item == null) throw new ArgumentNullException("item");
				base.InsertItem(index, item);
				// The handler is attached only after base.InsertItem succeeds, so a bad index adds
				// no subscription. Adding the same plug-in twice subscribes it twice, and each of
				// its inputs is then handled twice.
				item.KeyPressed += this._owner.Plugin_KeyPressed;
			}

			protected override void SetItem(int index, IKeyListenerPlugin item)
			{
				if (item == null) throw new ArgumentNullException("item");
				// The replaced plug-in is unhooked first so that it no longer reaches the manager
				// after leaving the list.
				this[index].KeyPressed -= this._owner.Plugin_KeyPressed;
				base.SetItem(index, item);
				item.KeyPressed += this._owner.Plugin_KeyPressed;
			}

			protected override void RemoveItem(int index)
			{
				// Unhooks while this[index] still returns the plug-in being removed.
				this[index].KeyPressed -= this._owner.Plugin_KeyPressed;
				base.RemoveItem(index);
			}

			protected override void ClearItems()
			{
				// Every plug-in is unhooked before the list is emptied, because the base class
				// clears without notifying them.
				foreach (var item in this)
				{
					item.KeyPressed -= this._owner.Plugin_KeyPressed;
				}
				base.ClearItems();
			}
		}

		/// <summary>
		/// 割り当てられる動作
		/// </summary>
		public class BindAction
		{
			/// <summary>
			/// BindActionクラスの新しいインスタンスを初期化する
			/// </summary>
			/// <param name="key">動作のキー(KeyBind.BindActionKey)</param>
			/// <param name="title">表示名</param>
			/// <param name="invoker">KeyPressedを発生させるスレッドのウィンドウ。nullなら入力のスレッド</param>
			public BindAction(object key, string title, ISynchronizeInvoke invoker)
			{
				// FindBindAction and ToString rely on a non-null key.
				if (key == null) throw new ArgumentNullException("key");
				this.Key = key;
				this.Title = title;
				this.Invoker = invoker;
			}

			/// <summary>
			/// 動作のキー
			/// </summary>
			public object Key { get; private set; }

			/// <summary>
			/// 表示名
			/// </summary>
			public string Title { get; private set; }

			/// <summary>
			/// KeyPressedを発生させるスレッドのウィンドウ
			/// </summary>
			public ISynchronizeInvoke Invoker { get; private set; }

			public override string ToString()
			{
				// Without a title, the key's own text is shown.
				return this.Title ?? this.Key.ToString();
			}
		}

		/// <summary>
		/// 入力プラグインの入力と動作の割り当て
		/// </summary>
		public class KeyBind
		{
			/// <summary>
			/// KeyBindクラスの新しいインスタンスを初期化する
			/// </summary>
			/// <param name="bindActionKey">動作のキー</param>
			/// <param name="listenerGUID">入力プラグインのGUID</param>
			/// <param name="listenerParam">入力プラグインの引数</param>
			public KeyBind(object bindActionKey, Guid listenerGUID, string listenerParam)
			{
				// A new binding is active at once; set Enabled to false to keep it without having
				// it fire.
				this.Enabled = true;
				this.BindActionKey = bindActionKey;
				this.ListenerGUID = listenerGUID;
				this.ListenerParam = listenerParam;
			}

			/// <summary>
			/// 有効か
			/// </summary>
			public bool Enabled { get; set; }

			/// <summary>
			/// 動作のキー
			/// </summary>
			public object BindActionKey { get; private set; }

			/// <summary>
			/// 入力プラグインのGUID
			/// </summary>
			public Guid ListenerGUID { get; private set; }

			/// <summary>
			/// 入力プラグインの引数
			/// </summary>
			public string ListenerParam { get; private set; }
		}

		/// <summary>
		/// KeyPressedのデータ
		/// </summary>
		public class KeyBindEventArgs : EventArgs
		{
			/// <summary>
			/// KeyBindEventArgsクラスの新しいインスタンスを初期化する
			/// </summary>
			public KeyBindEventArgs(KeyBind keyBind, BindAction bindAction)
			{
				this.KeyBind = keyBind;
				this.BindAction = bindAction;
			}

			/// <summary>
			/// 当てはまった割り当て
			/// </summary>
			public KeyBind KeyBind { get; private set; }

			/// <summary>
			/// 割り当てた動作
			/// </summary>
			public BindAction BindAction { get; private set; }
		}
	}
}
