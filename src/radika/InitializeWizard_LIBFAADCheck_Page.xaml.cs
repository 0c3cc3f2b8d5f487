using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace radika
{
    /// <summary>
    /// InitializeWizard_LIBFAADCheck_Page.xaml の相互作用ロジック
    /// </summary>
    public partial class InitializeWizard_LIBFAADCheck_Page : WizardPage
    {
        /// <summary>
        /// 設定
        /// </summary>
        private MySettings _settings;

        /// <summary>
        /// アプリケーション
        /// </summary>
        private RadikaApp _app;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="settings">MySettins</param>
        /// <param name="app">RadikaApp</param>
        public InitializeWizard_LIBFAADCheck_Page(MySettings settings, RadikaApp app)
        {
            // Both arguments are checked up front because they are handed on unchanged to the next
            // page when Next is clicked.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (app == null)
            {
                throw new ArgumentNullException("app");
            }

            this._settings = settings;
            this._app = app;
            InitializeComponent();
        }
        
        /// <summary>
        /// ロードされたときの処理
        /// </summary>
        /// <param name="sender">Page</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
        
        /// <summary>
        /// ページ初期化
        /// </summary>
        /// <param name="sender">WizardPage</param>
        /// <param name="e">EventArgs</param>
        private void WizardPage_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 戻るボタンのクリック
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            this.Back();
        }

        /// <summary>
        /// 次ページのボタンのクリック
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new save directory page that shares the same settings and
            // application objects.
            this.Next(new InitializeWizard_SaveDirectory_Page(this._settings, this._app));
        }

        /// <summary>
        /// libfaad2.dllダウンロードページを新しいウェンドウフォームで開く
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void button_libfaad2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the page, such as no program being registered for web
                // addresses, is ignored so the wizard stays usable.
                System.Diagnostics.Process.Start("http://www.rarewares.org/aac-decoders.php");
            }
            catch
            {

            }
        }
    }
}
