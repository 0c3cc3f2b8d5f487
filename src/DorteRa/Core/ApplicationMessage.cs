using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace DorteRa.Core
{
	/// <summary>
	/// Shows messages to the user in a message box titled with the program name and version, and
	/// optionally appends them to a log file.
	/// </summary>
	public class ApplicationMessage
	{
		private static readonly object _logLock = new object();
		private readonly string _logPath;
		private readonly bool _writeLog;
		private readonly bool _error;

		/// <param name="logPath">log file the messages are appended to</param>
		/// <param name="writeLog">true appends each message (with the exception's details) to logPath</param>
		/// <param name="error">true shows an error icon, false an information icon</param>
		public ApplicationMessage(string logPath, bool writeLog, bool error)
		{
			_logPath = logPath;
			_writeLog = writeLog;
			_error = error;
		}

		public void Message(string message)
		{
			Message(message, null);
		}

		public void Message(Exception err)
		{
			Message(err != null ? err.Message : "", err);
		}

		/// <summary>
		/// Logs first (when enabled), then shows the box; a failure to write the log is ignored.
		/// </summary>
		public void Message(string message, Exception err)
		{
			if (_writeLog && !string.IsNullOrEmpty(_logPath))
			{
				try
				{
					lock (_logLock)
					{
						var sb = new StringBuilder();
						sb.AppendLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + ApplicationVersionTitle);
						sb.AppendLine(message);
						if (err != null) sb.AppendLine(err.ToString());
						sb.AppendLine();
						File.AppendAllText(_logPath, sb.ToString(), Encoding.UTF8);
					}
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
			string text = message;
			if (err != null && !string.IsNullOrEmpty(err.Message) && message != err.Message)
			{
				text = message + "\r\n" + err.Message;
			}
			MessageBox.Show(text, ApplicationVersionTitle, MessageBoxButtons.OK,
				_error ? MessageBoxIcon.Error : MessageBoxIcon.Information);
		}

		private static Assembly ProgramAssembly
		{
			get { return Assembly.GetEntryAssembly() ?? typeof(ApplicationMessage).Assembly; }
		}

		/// <summary>
		/// The program's version, e.g. "1.2.3.4".
		/// </summary>
		public static string ApplicationVersion
		{
			get { return ProgramAssembly.GetName().Version.ToString(); }
		}

		/// <summary>
		/// The program's title (AssemblyTitle, else its name) followed by " Ver" and the version.
		/// </summary>
		public static string ApplicationVersionTitle
		{
			get
			{
				var assembly = ProgramAssembly;
				var title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
				string name = title != null && !string.IsNullOrEmpty(title.Title) ? title.Title : assembly.GetName().Name;
				return name + " Ver" + ApplicationVersion;
			}
		}
	}
}
