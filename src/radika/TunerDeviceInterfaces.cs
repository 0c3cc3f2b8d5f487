using System;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// チューナープラグイン。AssemblyPluginLoader&lt;ITunerDevicePlugin&gt;がクラスの[Guid]で見つけ、
    /// Settingのテキストで設定を復元する。RadikaApp.TunerDevicesの並び順に使われる。
    /// </summary>
    public interface ITunerDevicePlugin
    {
        /// <summary>
        /// プラグインのGuid(クラスの[Guid]属性)
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// 設定テキスト。RadikaSetting.xmlに保存される
        /// </summary>
        string Setting { get; set; }

        string Title { get; }

        string Description { get; }

        /// <summary>
        /// 同じプラグインを複数登録できるならtrue
        /// </summary>
        bool IsDuplicatable { get; }

        /// <summary>
        /// 局名に対応するチューナーデバイスを作る。扱えない局ならTunerDeviceException
        /// </summary>
        ITunerDevice CreateTunerDevice(string stationName);

        /// <summary>
        /// 設定ダイアログ。stationNamesは登録されている局名
        /// </summary>
        DialogResult ShowDialog(IWin32Window window, string[] stationNames);

        /// <summary>
        /// 接続数が上限のときにどちらの接続を優先するか
        /// </summary>
        PriorityMode PriorityMode { get; set; }
    }

    /// <summary>
    /// 1局分のチューナー。CreateでAMFパケットのリーダーと、そのパケットを書き出すライタープラグインを作る。
    /// </summary>
    public interface ITunerDevice : IDisposable
    {
        string Title { get; }

        TunerState State { get; }

        /// <summary>
        /// 接続を試みた回数
        /// </summary>
        int ConnectingCount { get; }

        /// <summary>
        /// リーダーとライタープラグインを作る。pcmStreamがnullなら録音用(設定された出力プラグイン)、
        /// nullでなければ再生用(pcmStreamへデコードしたPCMを書き出す)。
        /// </summary>
        void Create(int priority, BasePCMStream pcmStream, out IAMFReader reader, out IAMFWriterPlugin writer);

        /// <summary>
        /// 再接続用にリーダーだけを作る
        /// </summary>
        IAMFReader CreateReader(int priority);
    }

    /// <summary>
    /// チューナーの状態
    /// </summary>
    public enum TunerState
    {
        /// <summary>
        /// 接続できる
        /// </summary>
        Active,
        /// <summary>
        /// 接続数の上限などで待機中
        /// </summary>
        Wait,
        /// <summary>
        /// これ以上接続できない
        /// </summary>
        Inactive,
    }

    /// <summary>
    /// ラジオチューナーの受信モード
    /// </summary>
    [Flags]
    public enum TunerModeType
    {
        Non = 0,
        AM = 1,
        FM = 2,
        SW = 4,
        /// <summary>
        /// 機器独自のモード
        /// </summary>
        ORIGINAL = 8,
    }

    /// <summary>
    /// 接続数が上限に達したときに優先する接続
    /// </summary>
    [Flags]
    public enum PriorityMode
    {
        /// <summary>
        /// 後から来た接続を優先する(同じ優先度なら先の接続を切る)
        /// </summary>
        SubsequentPriority = 1,
        /// <summary>
        /// 先にある接続を優先する(優先度が高い場合だけ切る)
        /// </summary>
        LeadingPriority = 2,
    }
}
