/*
 * First page of the initialization wizard. It requires the settings and the app object and keeps
 * them only to pass them on. Next moves to InitializeWizard_UpdateStation_Page, and Back goes
 * through the wizard's Back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace radika
{
	/// <summary>
	/// initializewizard_start_page.xaml の相互作用ロジック
	/// </summary>
	public partial class InitializeWizard_Start_Page : WizardPage
	{
		MySettings _settings;
		RadikaApp _app;

		public InitializeWizard_Start_Page(MySettings settings, RadikaApp app)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			if (app == null)
			{
				throw new ArgumentNullException("app");
			}

			_settings = settings;
			_app = app;

			this.InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void buttonBack_Click(object sender, RoutedEventArgs e)
		{
			this.Back();
		}
		private void buttonNext_Click(object sender, RoutedEventArgs e)
		{			
			this.Next(new InitializeWizard_UpdateStation_Page(_settings, _app));
		}
	}
}
