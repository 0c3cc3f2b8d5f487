/*
 * Plugin that creates MP3AMF_To_MP3Writer instances and holds the ID3 version and text encoding
 * used for their tags. Create opens the output stream and builds a writer. ReCreateCore moves an
 * existing writer onto a new stream. ShowDialog edits the two settings through LameDialog.
 * SettingParams saves and restores them as enum names, with ID3V2_3 and Default set by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace radika
{
    /// <summary>
    /// MP3のAMFパケットをMP3ファイルに出力するクラス
    /// </summary>
    [Guid("0E5FDF5D-5C55-450c-BE31-B332ABFF30BB")]
    public class MP3AMF_To_MP3WriterPlugin : BaseAMFWriterPlugin, IAMFMP3PacketWriterPlugin
    {
        public override string Title
        {
            get { return "MP3(MP3パケット用)"; }
        }

        public override string Description
        {
            get { return "MP3のAMFパケットをMP3ファイルとして出力します。"; }
        }

        public override string Extension
        {
            get { return ".mp3"; }
        }

        /// <summary>
        /// ID3Versionを取得、設定します。
        /// </summary>
        public DorteRa.Sound.AudioTag.ID3Version ID3Version { get; set; }

        /// <summary>
        /// IDエンコードをはEncodingを取得、設定します。
        /// </summary>
        public DorteRa.Sound.AudioTag.ID3Encoding ID3Encoding { get; set; }

        public override IAMFWriter Create(ref string outputFileName, int numberDigits, DorteRa.Sound.AudioTag idTag)
        {
            // outputFileName is passed by ref and handed back to the caller. The ID3 settings in
            // effect at this moment are fixed into the writer.
            var stream = CreateStream(ref outputFileName, numberDigits);
            return new MP3AMF_To_MP3Writer(stream, idTag, ID3Version, ID3Encoding);
        }
        /// <summary>
        /// A null writer throws. A writer of any other type is left untouched and the method
        /// returns false.
        /// </summary>
        protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, DorteRa.Sound.AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            var mp3Writer = writer as MP3AMF_To_MP3Writer;
            if (mp3Writer == null)
            {
                return false;
            }

            var stream = CreateStream(ref outputFileName, numberDigits);
            // The clone takes the old writer's tag and ID3 settings, not the plugin's current
            // ones, and writes the tag to the new stream. The old writer, and with it its stream,
            // is disposed only after that.
            writer = mp3Writer.Clone(stream);
            mp3Writer.Dispose();
            return true;

        }

        /// <summary>
        /// ダイアログを表示します
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public override DialogResult ShowDialog(IWin32Window window)
        {
            // UseEncodeParameter is turned off. Only the ID3 version and encoding are passed in
            // and read back.
            LameDialog ld = new LameDialog();
            ld.UseEncodeParameter = false;
            ld.ID3Version = this.ID3Version;
            ld.ID3Encoding = this.ID3Encoding;
            // Any result other than OK leaves both settings unchanged and is reported as Cancel.
            if (ld.ShowDialog(window) == DialogResult.OK)
            {
                this.ID3Version = ld.ID3Version;
                this.ID3Encoding = ld.ID3Encoding;
                return DialogResult.OK;
            }
            return DialogResult.Cancel;
        }

        public MP3AMF_To_MP3WriterPlugin()
        {
            ID3Version = DorteRa.Sound.AudioTag.ID3Version.ID3V2_3;
            ID3Encoding = DorteRa.Sound.AudioTag.ID3Encoding.Default;
        }

        protected override Dictionary<string, string> SettingParams
        {
            get
            {
                // Stores enum names, so with the defaults ID3Version is saved as ID3V2_3.
                Dictionary<string, string> ret = new Dictionary<string, string>();
                ret["ID3Version"] = ID3Version.ToString();
                ret["ID3Encoding"] = ID3Encoding.ToString();
                return ret;
            }
            set
            {
                // Null is treated as an empty dictionary, which leaves both settings as they are.
                if (value == null)
                {
                    value = new Dictionary<string, string>();
                }

                if (value.ContainsKey("ID3Version"))
                {
                    // An unknown name makes Enum.Parse throw. The exception is swallowed and the
                    // current value is kept, just as when the key is missing.
                    try
                    {
                        ID3Version = (DorteRa.Sound.AudioTag.ID3Version)Enum.Parse(typeof(DorteRa.Sound.AudioTag.ID3Version), value["ID3Version"]);
                    }
                    catch { }
                }
                if (value.ContainsKey("ID3Encoding"))
                {
                    try
                    {
                        ID3Encoding = (DorteRa.Sound.AudioTag.ID3Encoding)Enum.Parse(typeof(DorteRa.Sound.AudioTag.ID3Encoding), value["ID3Encoding"]);
                    }
                    catch { }
                }
            }
        }
    }
}
