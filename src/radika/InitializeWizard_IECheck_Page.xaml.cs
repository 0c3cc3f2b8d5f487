/*
 * Shows the radiko player page for one station in the embedded webBroeser control while the page
 * is loaded, and blanks it again on unload. The back button returns to the previous wizard step.
 * The next button advances to the LIBFAAD check page, passing on the same settings and app
 * objects.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace radika {
    /// <summary>
    /// InitializeWizard_IECheck_Page.xaml の相互作用ロジック
    /// </summary>
    public partial class InitializeWizard_IECheck_Page : WizardPage {
        private MySettings _settings;
        private RadikaApp _app;
        private string _id;

        /// <summary>
        /// Settings and app are required because they are handed to the next page; id may be null
        /// and is only used to build the player address.
        /// </summary>
        public InitializeWizard_IECheck_Page(MySettings settings, RadikaApp app, string id) {
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }
            if (app == null) {
                throw new ArgumentNullException("app");
            }
            _settings = settings;
            _app = app;
            _id = id;
            InitializeComponent();
            // The unload handler is attached in code, so the browser's source is reset whenever
            // the page leaves the visual tree.
            this.Unloaded += this.InitializeWizard_IECheck_Page_Unloaded;
        }

        private void InitializeWizard_IECheck_Page_Unloaded(object sender, RoutedEventArgs e) {
            this.webBroeser.Source = null;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // The station id goes in the URL fragment: an id of "X" gives RadikoPlayerURL followed
            // by "#X".
            this.webBroeser.Source = new Uri(RadikoStation.RadikoPlayerURL + "#" + _id);
        }

        private void WizardPage_Initialized(object sender, EventArgs e) {

        }

        private void buttonBack_Click(object sender, RoutedEventArgs e) {
            this.Back();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e) {
            // The id is not forwarded; the next page gets only settings and app.
            this.Next(new InitializeWizard_LIBFAADCheck_Page(_settings, _app));
        }
    }
}
