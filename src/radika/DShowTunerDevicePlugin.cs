/*
 * A plugin entry for DirectShow capture that hands out DShowTunerDevice instances and returns
 * fixed title and description strings. It keeps its PriorityMode in one static shared client
 * instead of per instance.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace radika
{
    /// <summary>
    /// DirectShowラジオチューナプラグインです。
    /// </summary>
    [Guid("B8DD4B6C-6CDA-4749-ACA4-23DD87F1FA43")]
    public class DShowTunerDevicePlugin : BaseTunerDevicePlugin
    {
        /// <summary>
        /// Static and readonly, so every plugin instance reads and writes the same PriorityMode
        /// through this one object.
        /// </summary>
        public readonly static AMFAudioSharedClient _share = new AMFAudioSharedClient();

        public override bool IsDuplicatable
        {
            get
            {
                // Always true, so the plugin reports that it may be duplicated.
                return true;
            }
        }
        public override string Title
        {
            get
            {
                return "DirectShowキャプチャ";
            }
        }
        public override string Description
        {
            get
            {
                return "DirectShowによる音声の録音再生をサポートします。";
            }
        }
        public DShowTunerDevicePlugin()
        {
        }
        /// <summary>
        /// 指定した放送局IDのチューナデバイスを生成します。
        /// 放送局IDが不要の場合は、stationNameには空文字を指定します。
        /// </summary>
        /// <param name="stationName"></param>
        /// <returns></returns>
        public override ITunerDevice CreateTunerDevice(string stationName)
        {
            // stationName is ignored, and each call yields a new device with no station bound to
            // it.
            return new DShowTunerDevice();
        }
        /// <summary>
        /// プラグイン固有設定UIを表示します。
        /// </summary>
        /// <param name="window">テューナコアの設定ダイアログ</param>
        /// <returns></returns>
        public override DialogResult ShowDialog(IWin32Window window, string[] stationNames)
        {
            // Shows no UI and always returns OK, so nothing from stationNames is stored.
            return System.Windows.Forms.DialogResult.OK;
        }
        public override PriorityMode PriorityMode
        {
            get
            {
                return _share.PriorityMode;
            }
            set
            {
                _share.PriorityMode = value;
            }
        }
    }
}
