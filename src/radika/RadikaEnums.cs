using System;

namespace radika
{
    /// <summary>
    /// スケジュール完了後の動作。値はメニューとコンボボックスの項目の位置と同じ
    /// </summary>
    public enum CompleteAction
    {
        /// <summary>
        /// 何もしない
        /// </summary>
        Non = 0,
        /// <summary>
        /// スタンバイ
        /// </summary>
        Standby = 1,
        /// <summary>
        /// 休止状態
        /// </summary>
        Hibernation = 2,
        /// <summary>
        /// 再起動
        /// </summary>
        Reboot = 3,
        /// <summary>
        /// シャットダウン
        /// </summary>
        Shutdown = 4,
        /// <summary>
        /// ソフト終了
        /// </summary>
        Close = 5,
    }

    /// <summary>
    /// サスペンドや復帰のときにスケジュール完了後の動作をどう設定するか。
    /// Reset以降は(CompleteAction)へキャストして使うので、同じ名前のCompleteActionと同じ値
    /// </summary>
    public enum CompleteActionSetMode
    {
        /// <summary>
        /// 変更しない
        /// </summary>
        Non = -1,
        /// <summary>
        /// 「何もしない」に戻す(CompleteAction.Non)
        /// </summary>
        Reset = CompleteAction.Non,
        Standby = CompleteAction.Standby,
        Hibernation = CompleteAction.Hibernation,
        Reboot = CompleteAction.Reboot,
        Shutdown = CompleteAction.Shutdown,
        Close = CompleteAction.Close,
    }

    /// <summary>
    /// 起動時・サスペンド復帰時のプレビュー
    /// </summary>
    public enum PreviewResumeMode
    {
        /// <summary>
        /// 再生しない
        /// </summary>
        Non,
        /// <summary>
        /// 前回の再生状態に戻す
        /// </summary>
        Resume,
        /// <summary>
        /// 必ず再生する
        /// </summary>
        Preview,
    }

    /// <summary>
    /// 再生に使うAPI
    /// </summary>
    public enum SoundAPI
    {
        DSound,
        WaveOut,
    }

    /// <summary>
    /// Webインターフェイスの認証方式
    /// </summary>
    public enum AuthenticationMode
    {
        Non,
        Basic,
        Digest,
    }

    /// <summary>
    /// ステータスバーに流すラジコのフィード
    /// </summary>
    public enum RadikoFeedMode
    {
        /// <summary>
        /// すべての項目
        /// </summary>
        Normal,
        /// <summary>
        /// 曲の項目だけ
        /// </summary>
        Music,
        /// <summary>
        /// 取得しない
        /// </summary>
        Non,
    }

    /// <summary>
    /// フィードの項目の種類。名前はフィードのtype属性の値
    /// </summary>
    public enum RadikoFeedType
    {
        Unknown,
        music,
        text,
    }

    public delegate void RadikaEventHandler(object sender, RadikaEventArgs e);

    public delegate void RadikaErrorEventHandler(object sender, RadikaErrorEventArgs e);

    public delegate void CompleteActionExecutingEventHandler(object sender, CompleteActionExecutingEventArgs e);
}
