using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DorteRa.Core;
using Xunit;

namespace radika.Tests
{
	/// <summary>
	/// The real main window: it starts, and what is changed in it is saved on close and loaded at the next start.
	/// </summary>
	[Collection("MainWindowJobs")]
	public class MainWindowTests
	{
		[Fact]
		public void Settings_ChangedInTheWindow_AreSavedOnCloseAndLoadedAtTheNextStart()
		{
			var settingPath = Path.Combine(Application.StartupPath, "Setting.xml");
			// The start-up check loads the built-in plug-ins from the running program, which here is the test host.
			SettingSerializer.Save(settingPath, new MySettings { LastVersion = "1.0.0.0", StartUpCheck = false });

			using (var form = new RadikaForm()) {
				form.Show();
				Application.DoEvents();
				Assert.False(form.TopMost);
				var topMost = (ToolStripMenuItem)typeof(RadikaForm).GetField("toolStripMenuItem_TopMost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
				topMost.PerformClick();
				form.Close();
				Application.DoEvents();
			}
			Assert.True(SettingSerializer.Load<MySettings>(settingPath).TopMost);

			using (var form = new RadikaForm()) {
				form.Show();
				Application.DoEvents();
				Assert.True(form.TopMost);
				form.Close();
			}
		}

		/// <summary>
		/// When Setting.xml can't be written, the close is cancelled with a message (closed here from its own loop),
		/// and the window that stays open keeps running its schedules.
		/// </summary>
		[Fact]
		public void Close_WhenSettingXmlCannotBeWritten_StaysOpenWithTheSchedulerRunning()
		{
			var settingPath = Path.Combine(Application.StartupPath, "Setting.xml");
			SettingSerializer.Save(settingPath, new MySettings { LastVersion = "1.0.0.0", StartUpCheck = false });
			using (var form = new RadikaForm())
			using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				form.Show();
				Application.DoEvents();
				closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList().ForEach(x => x.Close());
				closer.Start();
				File.Delete(settingPath);
				Directory.CreateDirectory(settingPath);
				try
				{
					form.Close();
				}
				finally
				{
					Directory.Delete(settingPath);
				}
				Assert.True(form.Visible);
				Assert.True(form.App.Scheduler.Enabled);
				form.Close();
			}
		}
	}
}
