using System;
using System.Collections.Generic;
using System.Text;

namespace DorteRa.Core
{
	/// <summary>
	/// Replaces "@KEY" in a template with the value registered for KEY. Subclasses register
	/// their keywords with AddReplaceKeyword; Keywords lists them (for a macro picker).
	/// </summary>
	public class ReplaceMacro
	{
		/// <summary>
		/// Marks a keyword in a template.
		/// </summary>
		private const string Prefix = "@";

		public class ReplaceKeyword
		{
			internal ReplaceKeyword(string key, string value, string name, string description)
			{
				Key = key;
				Value = value;
				Name = name;
				Description = description;
			}
			public string Key { get; private set; }
			public string Value { get; internal set; }
			/// <summary>Display name, e.g. "日付.年".</summary>
			public string Name { get; private set; }
			public string Description { get; private set; }
			/// <summary>The text to put in a template, e.g. "@YEA".</summary>
			public string MacroText { get { return Prefix + Key; } }
		}

		private readonly List<ReplaceKeyword> _keywords = new List<ReplaceKeyword>();

		/// <summary>
		/// The registered keywords in registration order.
		/// </summary>
		public IList<ReplaceKeyword> Keywords { get { return _keywords.AsReadOnly(); } }

		/// <summary>
		/// Registers key; registering a key again replaces its value. A null value stands for "".
		/// </summary>
		protected void AddReplaceKeyword(string key, string value, string name, string description)
		{
			if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
			var old = _keywords.Find(x => x.Key == key);
			if (old != null)
			{
				old.Value = value;
				return;
			}
			_keywords.Add(new ReplaceKeyword(key, value, name, description));
		}

		/// <summary>
		/// Returns text with every "@KEY" of a registered key replaced by its value. At each "@"
		/// the longest matching key wins; an "@" that starts no key is kept.
		/// </summary>
		public string DoReplace(string text)
		{
			if (string.IsNullOrEmpty(text)) return text;
			var sb = new StringBuilder();
			int pos = 0;
			while (pos < text.Length)
			{
				int at = text.IndexOf(Prefix, pos, StringComparison.Ordinal);
				if (at < 0) break;
				sb.Append(text, pos, at - pos);
				int keyStart = at + Prefix.Length;
				ReplaceKeyword found = null;
				foreach (var keyword in _keywords)
				{
					if (keyStart + keyword.Key.Length <= text.Length
						&& string.CompareOrdinal(text, keyStart, keyword.Key, 0, keyword.Key.Length) == 0
						&& (found == null || keyword.Key.Length > found.Key.Length))
					{
						found = keyword;
					}
				}
				if (found != null)
				{
					sb.Append(found.Value ?? "");
					pos = keyStart + found.Key.Length;
				}
				else
				{
					sb.Append(Prefix);
					pos = keyStart;
				}
			}
			sb.Append(text, pos, text.Length - pos);
			return sb.ToString();
		}
	}
}
