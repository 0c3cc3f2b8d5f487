/*
 * Wizard page that shows _app.EnabledRatingUpdate in radioButton1 and writes the button's state
 * back only when the following step returns true. Next opens WizardPanel2, or ends the chain here
 * when NextPage is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using radika;

namespace radika
{
	/// <summary>
	/// InitializeWizard_Rating_Page.xaml の相互作用ロジック
	/// </summary>
	public partial class InitializeWizard_Rating_Page : WizardPage
	{
		public bool NextPage { get; set; }

		public InitializeWizard_Rating_Page(MySettings settings, RadikaApp app)
		{
			if(settings == null)
				throw new ArgumentNullException("settings");
			if(app == null)
				throw new ArgumentNullException("app");
			_settings = settings;
			_app = app;
			NextPage = true;
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void WizardPage_Initialized(object sender, EventArgs e)
		{
			// The radio button starts from the app's current setting.
			radioButton1.IsChecked = _app.EnabledRatingUpdate;
		}

		private void buttonBack_Click(object sender, RoutedEventArgs e)
		{
			Back();
		}

		private void buttonNext_Click(object sender, RoutedEventArgs e)
		{
			// With NextPage false the chain ends here instead of opening WizardPanel2.
			if(NextPage)
				Next(new radika.WizardPanel2(_settings, _app));
			else
				Next();
		}

		protected override void OnNextReturn(bool result)
		{
			if(result)
			{
				// An indeterminate (null) IsChecked is saved as off.
				_app.EnabledRatingUpdate = radioButton1.IsChecked ?? false;
			}
		}

		/// <summary>
		/// _settings is only passed on to WizardPanel2.
		/// </summary>
		private MySettings _settings;
		private RadikaApp _app;
	}

}
