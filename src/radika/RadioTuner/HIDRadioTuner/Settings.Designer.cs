namespace radika.RadioTuner.HIDRadioTuner {
    /// <summary>
    ///   厳密に型指定された設定クラスです。
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        #region メンバ

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        #endregion

        #region 属性

        /// <summary>
        ///   既定の Settings のインスタンスを取得します。
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
     #endregion
    }
}
