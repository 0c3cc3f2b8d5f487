using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace DorteRa.Core.HTML
{
	/// <summary>
	/// The kind of node an HTMLReader stands on.
	/// </summary>
	public enum HTMLReaderState
	{
		/// <summary>Before the first Read, or after the last.</summary>
		None,
		/// <summary>A start tag of an element that has content, e.g. &lt;td&gt;.</summary>
		BeginTag,
		/// <summary>An end tag, e.g. &lt;/td&gt;.</summary>
		EndTag,
		/// <summary>A tag without content: a void element such as &lt;br&gt; or &lt;img&gt;, or &lt;x/&gt;.</summary>
		StandAloneTag,
		/// <summary>Text between tags.</summary>
		Text,
	}

	/// <summary>
	/// One attribute of a tag. Name is lower case; Value has its character references decoded.
	/// </summary>
	public class HTMLAttribute
	{
		public HTMLAttribute(string name, string value)
		{
			Name = name;
			Value = value;
		}
		public string Name { get; private set; }
		public string Value { get; private set; }
	}

	/// <summary>
	/// The attributes of the current tag, looked up by name regardless of case.
	/// </summary>
	public class HTMLAttributeCollection : IEnumerable<HTMLAttribute>
	{
		internal static readonly HTMLAttributeCollection Empty = new HTMLAttributeCollection(new List<HTMLAttribute>());
		private readonly List<HTMLAttribute> _list;

		internal HTMLAttributeCollection(List<HTMLAttribute> list)
		{
			_list = list;
		}

		/// <summary>The attribute of that name, or null.</summary>
		public HTMLAttribute this[string name] { get { return Find(name); } }

		/// <summary>The attribute of that name, or null.</summary>
		public HTMLAttribute Find(string name)
		{
			return _list.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public IEnumerator<HTMLAttribute> GetEnumerator() { return _list.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>
	/// Reads an HTML text node by node, forward only, forgiving broken markup. It tracks the open
	/// elements the way browsers do in the common cases (void elements, end tags that close
	/// the elements left open inside them, li/td/tr/p/option/dt/dd closed by a following
	/// sibling), so ReadChildTag and ReadTagText find the end of an element even when the page
	/// leaves end tags out. Comments, doctype and processing instructions are skipped; the
	/// content of script and style is one Text node.
	/// </summary>
	public class HTMLReader
	{
		private static readonly HashSet<string> VoidTags = new HashSet<string> {
			"area", "base", "basefont", "bgsound", "br", "col", "embed", "frame", "hr", "img", "input",
			"keygen", "link", "meta", "param", "source", "track", "wbr" };
		private static readonly HashSet<string> Scope = new HashSet<string> {
			"td", "th", "table", "caption", "html", "template", "object", "applet", "marquee", "button" };
		private static readonly HashSet<string> TableTags = new HashSet<string> {
			"td", "th", "tr", "tbody", "thead", "tfoot", "caption", "table" };
		private static readonly HashSet<string> ClosesP = new HashSet<string> {
			"p", "div", "ul", "ol", "dl", "table", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote",
			"form", "address", "section", "article", "header", "footer", "nav", "aside", "fieldset" };

		private class Element
		{
			public string Name;
		}

		private readonly string _html;
		private int _pos;
		private readonly List<Element> _open = new List<Element>();
		/// <summary>The element the current BeginTag opened.</summary>
		private Element _current;
		/// <summary>The element the current EndTag closed, or null.</summary>
		private Element _closed;
		/// <summary>The next Read returns the current node again.</summary>
		private bool _pushback;
		/// <summary>Set after a script/style start tag: its content is read as raw text.</summary>
		private string _rawTextEnd;
		/// <summary>The current text, decoded but not trimmed.</summary>
		private string _rawText = "";

		public HTMLReader(string html)
		{
			_html = html ?? "";
			SetNode(HTMLReaderState.None, null, "", HTMLAttributeCollection.Empty);
		}

		public HTMLReaderState State { get; private set; }

		/// <summary>The tag name in lower case, for BeginTag, EndTag and StandAloneTag; else null.</summary>
		public string Tag { get; private set; }

		/// <summary>The text of a Text node (character references decoded); "" on other nodes.</summary>
		public string Text { get; private set; }

		/// <summary>
		/// When true, Text is trimmed, Read skips text that is only white space, and ReadTagText
		/// trims its result.
		/// </summary>
		public bool TextAutoTrim { get; set; }

		/// <summary>The attributes of the current tag; empty on other nodes.</summary>
		public HTMLAttributeCollection Attributes { get; private set; }

		/// <summary>
		/// Moves to the next node. False at the end of the text.
		/// </summary>
		public bool Read()
		{
			if (_pushback)
			{
				_pushback = false;
				return State != HTMLReaderState.None;
			}
			while (ReadNode())
			{
				if (State != HTMLReaderState.Text || !TextAutoTrim) return true;
				Text = _rawText.Trim();
				if (Text.Length > 0) return true;
			}
			SetNode(HTMLReaderState.None, null, "", HTMLAttributeCollection.Empty);
			return false;
		}

		/// <summary>
		/// On a BeginTag: reads every node inside that element, calling method on each, and stops
		/// after the element's end. The method may itself read on (Read, ReadTagText). A node
		/// that ends the element without being its end tag (a sibling's start tag, a parent's end
		/// tag) is left for the next Read. On other nodes nothing is read.
		/// </summary>
		public void ReadChildTag(MethodInvoker method)
		{
			if (method == null) throw new ArgumentNullException("method");
			if (State != HTMLReaderState.BeginTag || _current == null) return;
			Element element = _current;
			while (Read())
			{
				if (!_open.Contains(element)) break;
				method();
				if (!_open.Contains(element)) break;
			}
			if (State != HTMLReaderState.None && !(State == HTMLReaderState.EndTag && _closed == element))
			{
				_pushback = true;
			}
		}

		/// <summary>
		/// On a BeginTag: reads to the end of that element and returns all the text inside it
		/// (nested elements' text included). Other nodes give "".
		/// </summary>
		public string ReadTagText()
		{
			if (State != HTMLReaderState.BeginTag) return "";
			var sb = new StringBuilder();
			ReadChildTag(() =>
			{
				if (State == HTMLReaderState.Text) sb.Append(_rawText);
			});
			return TextAutoTrim ? sb.ToString().Trim() : sb.ToString();
		}

		private void SetNode(HTMLReaderState state, string tag, string text, HTMLAttributeCollection attributes)
		{
			State = state;
			Tag = tag;
			Text = text;
			_rawText = text;
			Attributes = attributes;
			_current = null;
			_closed = null;
		}

		private bool ReadNode()
		{
			int len = _html.Length;
			while (_pos < len)
			{
				if (_rawTextEnd != null)
				{
					int end = _html.IndexOf("</" + _rawTextEnd, _pos, StringComparison.OrdinalIgnoreCase);
					if (end < 0) end = len;
					_rawTextEnd = null;
					if (end > _pos)
					{
						SetNode(HTMLReaderState.Text, null, _html.Substring(_pos, end - _pos), HTMLAttributeCollection.Empty);
						_pos = end;
						return true;
					}
					continue;
				}
				if (_html[_pos] == '<' && _pos + 1 < len)
				{
					char next = _html[_pos + 1];
					if (next == '!' || next == '?')
					{
						int end = string.CompareOrdinal(_html, _pos, "<!--", 0, 4) == 0 ? IndexAfter("-->", _pos + 4) : IndexAfter(">", _pos);
						_pos = end;
						continue;
					}
					if (char.IsLetter(next))
					{
						ReadStartTag();
						return true;
					}
					if (next == '/' && _pos + 2 < len && char.IsLetter(_html[_pos + 2]))
					{
						ReadEndTag();
						return true;
					}
				}
				int start = _pos++;
				while (_pos < len && !IsMarkupStart(_pos)) _pos++;
				SetNode(HTMLReaderState.Text, null, WebUtility.HtmlDecode(_html.Substring(start, _pos - start)), HTMLAttributeCollection.Empty);
				return true;
			}
			return false;
		}

		private bool IsMarkupStart(int i)
		{
			if (_html[i] != '<' || i + 1 >= _html.Length) return false;
			char next = _html[i + 1];
			return char.IsLetter(next) || next == '!' || next == '?'
				|| (next == '/' && i + 2 < _html.Length && char.IsLetter(_html[i + 2]));
		}

		/// <summary>The index just past the next match of s from start, or the end of the text.</summary>
		private int IndexAfter(string s, int start)
		{
			int i = _html.IndexOf(s, start, StringComparison.Ordinal);
			return i < 0 ? _html.Length : i + s.Length;
		}

		private string ReadName()
		{
			int start = _pos;
			while (_pos < _html.Length && (char.IsLetterOrDigit(_html[_pos]) || _html[_pos] == '-' || _html[_pos] == ':' || _html[_pos] == '_')) _pos++;
			return _html.Substring(start, _pos - start).ToLowerInvariant();
		}

		private void SkipWhiteSpace()
		{
			while (_pos < _html.Length && char.IsWhiteSpace(_html[_pos])) _pos++;
		}

		private void ReadStartTag()
		{
			int len = _html.Length;
			_pos++;
			string name = ReadName();
			var attributes = new List<HTMLAttribute>();
			bool selfClose = false;
			while (_pos < len)
			{
				SkipWhiteSpace();
				if (_pos >= len) break;
				char c = _html[_pos];
				if (c == '>')
				{
					_pos++;
					break;
				}
				if (c == '/')
				{
					_pos++;
					if (_pos < len && _html[_pos] == '>')
					{
						selfClose = true;
						_pos++;
						break;
					}
					continue;
				}
				int start = _pos;
				while (_pos < len && !char.IsWhiteSpace(_html[_pos]) && _html[_pos] != '=' && _html[_pos] != '>' && _html[_pos] != '/') _pos++;
				if (_pos == start)
				{
					_pos++;
					continue;
				}
				string attrName = _html.Substring(start, _pos - start).ToLowerInvariant();
				string value = "";
				SkipWhiteSpace();
				if (_pos < len && _html[_pos] == '=')
				{
					_pos++;
					SkipWhiteSpace();
					if (_pos < len && (_html[_pos] == '"' || _html[_pos] == '\''))
					{
						int end = _html.IndexOf(_html[_pos], _pos + 1);
						if (end < 0) end = len;
						value = _html.Substring(_pos + 1, end - _pos - 1);
						_pos = Math.Min(len, end + 1);
					}
					else
					{
						int vstart = _pos;
						while (_pos < len && !char.IsWhiteSpace(_html[_pos]) && _html[_pos] != '>') _pos++;
						value = _html.Substring(vstart, _pos - vstart);
					}
				}
				if (!attributes.Exists(x => x.Name == attrName))
				{
					attributes.Add(new HTMLAttribute(attrName, WebUtility.HtmlDecode(value)));
				}
			}

			if (selfClose || VoidTags.Contains(name))
			{
				SetNode(HTMLReaderState.StandAloneTag, name, "", new HTMLAttributeCollection(attributes));
				return;
			}
			SetNode(HTMLReaderState.BeginTag, name, "", new HTMLAttributeCollection(attributes));
			CloseImplied(name);
			_current = new Element { Name = name };
			_open.Add(_current);
			if (name == "script" || name == "style") _rawTextEnd = name;
		}

		private void ReadEndTag()
		{
			_pos += 2;
			string name = ReadName();
			_pos = IndexAfter(">", _pos);
			SetNode(HTMLReaderState.EndTag, name, "", HTMLAttributeCollection.Empty);
			// An end tag closes the nearest open element of its name and everything left open
			// inside it, but does not reach out of a table cell (or out of the table, for the
			// table's own parts); an end tag with nothing to close is ignored.
			bool tablePart = TableTags.Contains(name);
			for (int i = _open.Count - 1; i >= 0; i--)
			{
				string open = _open[i].Name;
				if (open == name)
				{
					_closed = _open[i];
					_open.RemoveRange(i, _open.Count - i);
					return;
				}
				if (tablePart ? (open == "table" || open == "html") : Scope.Contains(open)) return;
			}
		}

		/// <summary>
		/// Closes the elements a start tag of name ends implicitly.
		/// </summary>
		private void CloseImplied(string name)
		{
			switch (name)
			{
				case "li":
					CloseOpen(new[] { "li" }, "ul", "ol");
					break;
				case "dt":
				case "dd":
					CloseOpen(new[] { "dt", "dd" }, "dl");
					break;
				case "option":
					CloseOpen(new[] { "option" }, "select");
					break;
				case "tr":
					CloseOpen(new[] { "tr" }, "table", "tbody", "thead", "tfoot");
					break;
				case "td":
				case "th":
					CloseOpen(new[] { "td", "th" }, "tr", "table");
					break;
				case "tbody":
				case "thead":
				case "tfoot":
					CloseOpen(new[] { "tbody", "thead", "tfoot" }, "table");
					break;
			}
			if (ClosesP.Contains(name)) CloseOpen(new[] { "p" });
		}

		/// <summary>
		/// Closes the nearest open element named in names (and all inside it), searching no
		/// further than an element in stops or a scope boundary.
		/// </summary>
		private void CloseOpen(string[] names, params string[] stops)
		{
			for (int i = _open.Count - 1; i >= 0; i--)
			{
				string open = _open[i].Name;
				if (Array.IndexOf(names, open) >= 0)
				{
					_open.RemoveRange(i, _open.Count - i);
					return;
				}
				if (Array.IndexOf(stops, open) >= 0 || (Scope.Contains(open) && !TableTags.Contains(names[0]))) return;
			}
		}
	}
}
