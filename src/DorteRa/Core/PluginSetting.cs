using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml;

namespace DorteRa.Core
{
	/// <summary>
	/// Turns plug-in settings (name/value pairs) into one text and back. The text is XML:
	/// &lt;root&gt;&lt;Param Name="n"&gt;v&lt;/Param&gt;...&lt;/root&gt;, one Param per value,
	/// so a value may itself be such a text.
	/// </summary>
	public static class PluginSetting
	{
		/// <summary>
		/// A null collection gives null; null values are left out.
		/// </summary>
		public static string ParamToParamText(string rootName, NameValueCollection param)
		{
			if (param == null) return null;
			var sb = new StringBuilder();
			using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize }))
			{
				w.WriteStartElement(string.IsNullOrEmpty(rootName) ? "Setting" : rootName);
				foreach (string key in param.AllKeys)
				{
					if (key == null) continue;
					var values = param.GetValues(key);
					if (values == null) continue;
					foreach (var value in values)
					{
						if (value == null) continue;
						w.WriteStartElement("Param");
						w.WriteAttributeString("Name", key);
						w.WriteString(value);
						w.WriteEndElement();
					}
				}
				w.WriteEndElement();
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads a text made by ParamToParamText. Null, empty or unreadable text gives an empty
		/// collection.
		/// </summary>
		public static NameValueCollection ParamTextToParam(string paramText)
		{
			var result = new NameValueCollection();
			if (string.IsNullOrEmpty(paramText)) return result;
			try
			{
				var doc = new XmlDocument { PreserveWhitespace = true };
				doc.LoadXml(paramText);
				foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				{
					var element = node as XmlElement;
					if (element == null || element.Name != "Param") continue;
					result.Add(element.GetAttribute("Name"), element.InnerText);
				}
			}
			catch (XmlException)
			{
				result.Clear();
			}
			return result;
		}
	}
}
