/*
 * The second wizard page, which turns the user's radio-button choices into a summary page and
 * applies them only if that page confirms. Next builds a WizardPanel3 with rows describing the
 * completion action, the resume margin and the auto-set modes, hooks its WizardReturn and
 * navigates to it. The hooked handler writes the matching values into the RadikaApp and MySettings
 * passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace radika
{
    /// <summary>
    /// WizardPanel2.xaml の相互作用ロジック
    /// </summary>
    public partial class WizardPanel2 : WizardPage
    {
        MySettings _settings;
        RadikaApp _app;

        /// <summary>
        /// Both arguments are required because the Next handler later writes into them; a null
        /// throws before the XAML is loaded.
        /// </summary>
        public WizardPanel2(MySettings settings, RadikaApp app)
        {
            if (settings == null) { throw new ArgumentNullException("settings"); }
            if (app == null) { throw new ArgumentNullException("app"); }

            this._settings = settings;
            this._app = app;

            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Nothing is written to the settings or the app on this path.
        /// </summary>
        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            this.Back();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            // The resume margin in seconds is 60 by default and 300 when radioButton4 or
            // radioButton5 is checked; for example, radioButton5 gives 300, shown as "300秒" on the
            // summary.
            uint margin = 60;
            // IsChecked is a nullable bool, hence the == true comparison, so null counts as
            // unchecked.
            if (this.radioButton4.IsChecked == true || this.radioButton5.IsChecked == true)
            {
                margin = 300;
            }

            // radioButton1 selects the branch where the scheduled completion action is none and
            // the auto-set rules do the work; any other choice sets a fixed standby or hibernation
            // action instead.
            if (this.radioButton1.IsChecked == true)
            {
                // Each row describes one value that the WizardReturn handler below writes, so the
                // rows and the handler must be changed together.
                var panel = new WizardPanel3(new[]
                {
                    new WizardPanel3.NameValue
                    {
                        Name="スケジュール完了動作",
                        Value="何もしない",
                        Category="基本動作",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="スケジュール完了動作の保存",
                        Value="保存しない",
                        Category="基本動作",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="サスペンド復帰マージン",
                        Value=margin.ToString()+"秒",
                        Category="基本動作",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="サスペンド要求時",
                        Value=this.radioButton5.IsChecked==true?
                        "｢休止状態｣をセット":"｢スタンバイ｣をセット",
                        Category="スケジュール完了動作の自動設定",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="シャットダウン要求時",
                        Value="｢シャットダウン｣をセット",
                        Category="スケジュール完了動作の自動設定",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="Radikaによるサスペンド復帰時",
                        Value=this.radioButton5.IsChecked==true?
                        "｢休止状態｣をセット":"｢スタンバイ｣をセット",
                        Category="スケジュール完了動作の自動設定",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="Radika以外によるサスペンド復帰時",
                        Value="｢何もしない｣をセット",
                        Category="スケジュール完了動作の自動設定",
                    },
                }, this._settings, this._app);
                // Runs when the summary page returns, and nothing is applied unless its Result is
                // true. radioButton5 is read again at that time, while margin keeps the value
                // computed on the click.
                panel.WizardReturn += new ReturnEventHandler<WizardPageResult>((sender_, e_) =>
                {
                    if (e_.Result.Result)
                    {
                        this._app.ScheduleCompleteAction = CompleteAction.Non;
                        this._app.SuspendMarginSecond = margin;

                        this._settings.SaveCompleteAction = false;
                        // radioButton5 picks Hibernation, otherwise Standby, for both the
                        // suspend-request rule and the self-resume rule; resumes by other software
                        // get Reset.
                        this._settings.SuspendAutoSet = this.radioButton5.IsChecked == true ? CompleteActionSetMode.Hibernation : CompleteActionSetMode.Standby;
                        this._settings.ShutdownAutoSet = CompleteActionSetMode.Shutdown;
                        this._settings.SelfResumeSuspendAutoSet = this.radioButton5.IsChecked == true ? CompleteActionSetMode.Hibernation : CompleteActionSetMode.Standby;
                        this._settings.AnotherResumeSuspendAutoSet = CompleteActionSetMode.Reset;
                    }
                });
                this.Next(panel);
            }
            else
            {
                // Rows for the fixed-action branch: the action is stored and saved, and every
                // auto-set rule is shown as not set.
                var panel = new WizardPanel3(new[]
                {
                    new WizardPanel3.NameValue
                    {
                        Name="スケジュール完了動作",
                        Value=this.radioButton5.IsChecked==true? "休止状態":"スタンバイ",
                        Category="基本動作",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="スケジュール完了動作の保存",
                        Value="保存する",
                        Category="基本動作",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="サスペンド復帰マージン",
                        Value=margin.ToString()+"秒",
                        Category="基本動作",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="サスペンド要求時",
                        Value="設定しない",
                        Category="スケジュール完了動作の自動設定",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="シャットダウン要求時",
                        Value="設定しない",
                        Category="スケジュール完了動作の自動設定",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="Radikaによるサスペンド復帰時",
                        Value="設定しない",
                        Category="スケジュール完了動作の自動設定",
                    },
                    new WizardPanel3.NameValue
                    {
                        Name="Radika以外によるサスペンド復帰時",
                        Value="設定しない",
                        Category="スケジュール完了動作の自動設定",
                    },
                }, this._settings, this._app);
                panel.WizardReturn += new ReturnEventHandler<WizardPageResult>((sender_, e_) =>
                {
                    if (e_.Result.Result)
                    {
                        // Worked case: radioButton5 checked gives Hibernation with a 300-second
                        // margin, radioButton4 gives Standby with 300, and neither gives Standby
                        // with 60.
                        this._app.ScheduleCompleteAction = this.radioButton5.IsChecked == true ? CompleteAction.Hibernation : CompleteAction.Standby;
                        this._app.SuspendMarginSecond = margin;

                        this._settings.SaveCompleteAction = true;
                        // All four auto-set rules are cleared to Non, matching the rows shown as
                        // not set.
                        this._settings.SuspendAutoSet = CompleteActionSetMode.Non;
                        this._settings.ShutdownAutoSet = CompleteActionSetMode.Non;
                        this._settings.SelfResumeSuspendAutoSet = CompleteActionSetMode.Non;
                        this._settings.AnotherResumeSuspendAutoSet = CompleteActionSetMode.Non;
                    }
                });
                this.Next(panel);
            }
        }
    }
}
