using System;
using System.IO;
using System.Xml.Serialization;

namespace DorteRa.Core
{
	/// <summary>
	/// Reads and writes setting objects as XML files with XmlSerializer.
	/// </summary>
	public static class SettingSerializer
	{
		/// <summary>
		/// Reads path; a missing file gives a new T.
		/// </summary>
		/// <exception cref="SettingSerializerException">the file exists but cannot be read</exception>
		public static T Load<T>(string path) where T : new()
		{
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			if (!File.Exists(path)) return new T();
			try
			{
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
				}
			}
			catch (Exception e)
			{
				if (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
				{
					throw new SettingSerializerException("設定ファイルを読み込めませんでした。 " + path, e);
				}
				throw;
			}
		}

		/// <summary>
		/// Writes obj to path. The XML is made in memory first, so a failure to serialize leaves
		/// the old file as it was.
		/// </summary>
		/// <exception cref="SettingSerializerException">the object or the file cannot be written</exception>
		public static void Save<T>(string path, T obj)
		{
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			try
			{
				using (var memory = new MemoryStream())
				{
					new XmlSerializer(typeof(T)).Serialize(memory, obj);
					File.WriteAllBytes(path, memory.ToArray());
				}
			}
			catch (Exception e)
			{
				if (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
				{
					throw new SettingSerializerException("設定ファイルを保存できませんでした。 " + path, e);
				}
				throw;
			}
		}
	}

	public class SettingSerializerException : CheckedException
	{
		public SettingSerializerException(string message, Exception innerException) : base(message, innerException) { }
	}
}
