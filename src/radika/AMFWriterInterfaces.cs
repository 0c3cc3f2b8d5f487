using System;
using System.Windows.Forms;
using DorteRa.Sound;

namespace radika
{
    /// <summary>
    /// AMFパケットを書き出すライター。Disposeで出力を閉じる
    /// </summary>
    public interface IAMFWriter : IDisposable
    {
        /// <summary>
        /// 最初の書き込みで出力形式が決まっていればtrue(ReCreateできる)
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Called for every received packet. A writer may ignore packets it cannot use; the M4A
        /// writer, for example, takes only AAC audio.
        /// </summary>
        void Write(AMFPacket packet);
    }

    /// <summary>
    /// 録音の出力プラグイン。AssemblyPluginLoaderがクラスの[Guid]で見つける
    /// </summary>
    public interface IAMFWriterPlugin
    {
        Guid Guid { get; }

        /// <summary>
        /// 設定テキスト
        /// </summary>
        string Setting { get; set; }

        string Title { get; }

        string Description { get; }

        /// <summary>
        /// 出力ファイルの拡張子("."から始まる)
        /// </summary>
        string Extension { get; }

        DialogResult ShowDialog(IWin32Window window);

        /// <summary>
        /// outputFileName(拡張子なし)にファイルを作り、ライターを返す。outputFileNameは作ったファイル名になる
        /// </summary>
        IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag);

        /// <summary>
        /// writerの出力を新しいファイルに切り替える(分割)。できなければfalse
        /// </summary>
        bool ReCreate(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag);
    }

    /// <summary>
    /// AACのAMFパケットを書き出せる出力プラグイン
    /// </summary>
    public interface IAMFAACPacketWriterPlugin : IAMFWriterPlugin
    {
    }

    /// <summary>
    /// MP3のAMFパケットを書き出せる出力プラグイン
    /// </summary>
    public interface IAMFMP3PacketWriterPlugin : IAMFWriterPlugin
    {
    }

    /// <summary>
    /// PCM(WAVE)のAMFパケットを書き出せる出力プラグイン
    /// </summary>
    public interface IAMFPCMPacketWriterPlugin : IAMFWriterPlugin
    {
    }

    /// <summary>
    /// WMAのAMFパケットを書き出せる出力プラグイン
    /// </summary>
    public interface IAMFWMAPacketWriterPlugin : IAMFWriterPlugin
    {
    }
}
