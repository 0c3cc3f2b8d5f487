/*
 * Wizard page for choosing the save directory. The textbox starts from the app's current directory
 * and can be edited by hand or through a folder browser. Invalid path characters are stripped on
 * every change. The directory is written back only when the next page returns a positive result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;

namespace radika
{
	/// <summary>
	/// SaveDirectory.xaml の相互作用ロジック
	/// </summary>
	public partial class InitializeWizard_SaveDirectory_Page : WizardPage
	{
		private MySettings _settings;
		private RadikaApp _app;

		public InitializeWizard_SaveDirectory_Page(MySettings settings, RadikaApp app)
		{
			if (settings == null) { throw new ArgumentNullException("settings"); }
			if (app == null) { throw new ArgumentNullException("app"); }
			_settings = settings;
			_app = app;

			this.InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void WizardPage_Initialized(object sender, EventArgs e)
		{
			this.textBox1.Text = _app.SaveDirectory;

		}

		private void button_SelectDirectory_Click(object sender, RoutedEventArgs e)
		{
			using (var f = new FolderBrowserDialog()) {
				f.SelectedPath = this.textBox1.Text;
				if (f.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK) {
					this.textBox1.Text = f.SelectedPath;
				}
			}
		}

		private void textBox1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			var t = this.textBox1.Text;

			// SelectionStartの位置を調整する
			foreach (var c in System.IO.Path.GetInvalidPathChars()) {
				t = t.Replace(c.ToString(), "");
			}
			// Text is reassigned only when something was stripped; the reassignment raises
			// TextChanged again, but that pass finds nothing to remove and stops.
			if (t != this.textBox1.Text) {
				var st = this.textBox1.SelectionStart;
				var sl = this.textBox1.SelectionLength;
				this.textBox1.Text = t;
				this.textBox1.SelectionStart = st;
				this.textBox1.SelectionLength = sl;
			}

		}

		private void buttonBack_Click(object sender, RoutedEventArgs e)
		{
			this.Back();
		}

		private void buttonNext_Click(object sender, RoutedEventArgs e)
		{
			this.Next(new InitializeWizard_SoundAPI_Page(this._settings, this._app));
		}

		protected override void OnNextReturn(bool result)
		{
			if (result) {
				// A false result from the next page leaves the app's SaveDirectory unchanged.
				this._app.SaveDirectory = this.textBox1.Text;
			}
		}
	}
}
