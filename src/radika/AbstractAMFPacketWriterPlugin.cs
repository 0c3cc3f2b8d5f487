/*
 * Converts recorded AMF audio to MP3 with LAME, for four input codecs. The abstract class holds
 * ten encoder settings. It turns them into and out of the string dictionary that the base class
 * stores as XML, and edits them through LameDialog. Each concrete plugin builds the same inner
 * LameEncodeStream over a numbered output file, then wraps it in a decode stream and writer that
 * match its packet interface. ReCreateCore keeps the existing writer and decoder and only swaps in
 * a new LameEncodeStream on a fresh file, so each new file uses the settings held at that moment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DorteRa.Sound;
using System.ComponentModel;

namespace radika
{
    /// <summary>
    /// [View]に表示されているストリームをLameEncodeで変換する<see cref="IAMFWriterPlugin"/>の基底クラスです。
    /// </summary>
    public abstract class AMF_To_LameEncodeWriterPlugin : BaseAMFWriterPlugin
    {

        /// <summary>
        /// Constant bitrate passed to LameEncodeStream; the constructor sets 32. Like every setting
        /// here, it is read only when Create or ReCreateCore builds a LameEncodeStream, so a change
        /// affects later files only.
        /// </summary>
        public int Bitrate
        {
            get;
            set;
        }

        public LameLib.MpegMode StereoMode
        {
            get;
            set;
        }

        /// <summary>
        /// Passed straight to LameEncodeStream. The constructor starts it at 0, and neither the
        /// setter nor SettingParams checks its range.
        /// </summary>
        public int Samplingrate
        {
            get;
            set;
        }

        /// <summary>
        /// Create in each subclass rejects ID3V2_3 combined with UTF16BE or UTF8, so this and
        /// ID3Encoding must be changed together.
        /// </summary>
        public AudioTag.ID3Version ID3Version
        {
            get;
            set;
        }

        public AudioTag.ID3Encoding ID3Encoding
        {
            get;
            set;
        }

        /// <summary>
        /// VBRMethod, MaxBitrate, AvgBitrate and VBRQuality are passed to LameEncodeStream whether
        /// this is true or false.
        /// </summary>
        public bool EnableVBR
        {
            get;
            set;
        }

        public LameLib.VBRMETHOD VBRMethod
        {
            get;
            set;
        }

        public int MaxBitrate
        {
            get;
            set;
        }

        public int AvgBitrate
        {
            get;
            set;
        }

        public int VBRQuality
        {
            get;
            set;
        }

        /// <summary>AMF_To_LameEncodeWriterPlugin 初期化子</summary>
        public AMF_To_LameEncodeWriterPlugin()
        {
            // These run after the base constructor, which has already pushed an empty dictionary
            // through SettingParams. With no keys that setter changes nothing, so these values are
            // what a new plugin has until Setting is assigned.
            Bitrate = 32;
            Samplingrate = 0;
            StereoMode = LameLib.MpegMode.JOINT_STEREO;
            ID3Version = AudioTag.ID3Version.ID3V2_3;
            ID3Encoding = AudioTag.ID3Encoding.Default;
            EnableVBR = false;
            VBRMethod = LameLib.VBRMETHOD.VBR_METHOD_DEFAULT;
            MaxBitrate = 128;
            AvgBitrate = 64;
            VBRQuality = 0;
        }

        /// <summary>
        /// 設定値をXML文字列←→文字列のDictionaryで相互変換が行われます。
        /// </summary>
        protected override Dictionary<string, string> SettingParams
        {
            // Writes every setting under its property name, enums by member name and the bool as
            // True or False. These are the forms the setter parses back, so Setting survives a
            // round trip. Example: the defaults give Bitrate=32, StereoMode=JOINT_STEREO,
            // EnableVBR=False.
            get
            {
                //GetterはDictionaryへの変換を行います。
                Dictionary<string, string> returndic = new Dictionary<string, string>();
                returndic["Bitrate"] = Bitrate.ToString();
                returndic["Samplingrate"] = Samplingrate.ToString();
                returndic["StereoMode"] = StereoMode.ToString();
                returndic["ID3Version"] = ID3Version.ToString();
                returndic["ID3Encoding"] = ID3Encoding.ToString();
                returndic["EnableVBR"] = EnableVBR.ToString();
                returndic["VBRMethod"] = VBRMethod.ToString();
                returndic["MaxBitrate"] = MaxBitrate.ToString();
                returndic["AvgBitrate"] = AvgBitrate.ToString();
                returndic["VBRQuality"] = VBRQuality.ToString();
                return returndic;
            }
            // Applies only keys that are present and parse. A missing key, a non-number or an
            // unknown enum name leaves that property as it was, so a partial dictionary keeps the
            // current values for everything else. Example: {Bitrate:"abc", MaxBitrate:"192"}
            // changes only MaxBitrate, to 192.
            set
            {
                //SetterはDictionaryからの変換を行います。
                if (value == null)
                {
                    // A null dictionary is treated as empty, which leaves every property
                    // unchanged.
                    value = new Dictionary<string, string>();
                }

                int intTmp;
                if (value.ContainsKey("Bitrate"))
                {
                    if (int.TryParse(value["Bitrate"], out intTmp))
                    {
                        Bitrate = intTmp;
                    }
                }

                if (value.ContainsKey("Samplingrate"))
                {
                    if (int.TryParse(value["Samplingrate"], out intTmp))
                    {
                        Samplingrate = intTmp;
                    }
                }

                if (value.ContainsKey("StereoMode"))
                {
                    try
                    {
                        // Enum.Parse throws on a name that isn't a member, and the empty catch
                        // drops just that value instead of failing the whole load. A numeric
                        // string is also accepted by Enum.Parse and stored without a range check.
                        StereoMode = (LameLib.MpegMode)Enum.Parse(typeof(LameLib.MpegMode), value["StereoMode"]);
                    }
                    catch
                    {
                    }
                }

                if (value.ContainsKey("ID3Version"))
                {
                    try
                    {
                        ID3Version = (AudioTag.ID3Version)Enum.Parse(typeof(AudioTag.ID3Version), value["ID3Version"]);
                    }
                    catch
                    {
                    }
                }

                if (value.ContainsKey("ID3Encoding"))
                {
                    try
                    {
                        ID3Encoding = (AudioTag.ID3Encoding)Enum.Parse(typeof(AudioTag.ID3Encoding), value["ID3Encoding"]);
                    }
                    catch
                    {
                    }
                }

                bool boolTmp;

                if (value.ContainsKey("EnableVBR"))
                {
                    // bool.TryParse accepts True or False in any letter case, matching what the
                    // getter writes.
                    if (bool.TryParse(value["EnableVBR"], out boolTmp))
                    {
                        EnableVBR = boolTmp;
                    }
                }

                if (value.ContainsKey("VBRMethod"))
                {
                    try
                    {
                        VBRMethod = (LameLib.VBRMETHOD)Enum.Parse(typeof(LameLib.VBRMETHOD), value["VBRMethod"]);
                    }
                    catch
                    {
                    }
                }

                if (value.ContainsKey("MaxBitrate"))
                {
                    if (int.TryParse(value["MaxBitrate"], out intTmp))
                    {
                        MaxBitrate = intTmp;
                    }
                }

                if (value.ContainsKey("AvgBitrate"))
                {
                    if (int.TryParse(value["AvgBitrate"], out intTmp))
                    {
                        AvgBitrate = intTmp;
                    }
                }

                if (value.ContainsKey("VBRQuality"))
                {
                    if (int.TryParse(value["VBRQuality"], out intTmp))
                    {
                        VBRQuality = intTmp;
                    }
                }
            }
        }

        public override string Title
        {
            get
            {
                return "MP3(LAME)";
            }
        }
        public override string Description
        {
            get
            {
                return "AMFパケットをデコードし、MP3ファイルとして出力します。";
            }
        }
        public override string Extension
        {
            get
            {
                // CreateStream appends this after the base name and after any (n) counter, giving
                // for example rec(01).mp3.
                return ".mp3";
            }
        }


        /// <summary>
        /// Copies every setting into a new LameDialog and copies them back only on OK. Any other
        /// result, including closing the dialog, returns Cancel and leaves the plugin unchanged.
        /// Values that come back from the dialog are not validated here.
        /// </summary>
        public override DialogResult ShowDialog(IWin32Window window)
        {
            LameDialog dlg = new LameDialog();

            dlg.Bitrate = Bitrate;
            dlg.StereoMode = StereoMode;
            dlg.Samplingrate = Samplingrate;
            dlg.ID3Version = ID3Version;
            dlg.ID3Encoding = ID3Encoding;
            dlg.EnableVBR = EnableVBR;
            dlg.VBRMethod = VBRMethod;
            dlg.MaxBitrate = MaxBitrate;
            dlg.AvgBitrate = AvgBitrate;
            dlg.VBRQuality = VBRQuality;

            if (dlg.ShowDialog(window) == DialogResult.OK)
            {
                Bitrate = dlg.Bitrate;
                StereoMode = dlg.StereoMode;
                Samplingrate = dlg.Samplingrate;
                ID3Version = dlg.ID3Version;
                ID3Encoding = dlg.ID3Encoding;
                EnableVBR = dlg.EnableVBR;
                VBRMethod = dlg.VBRMethod;
                MaxBitrate = dlg.MaxBitrate;
                AvgBitrate = dlg.AvgBitrate;
                VBRQuality = dlg.VBRQuality;
                return DialogResult.OK;
            }
            return DialogResult.Cancel;
        }

    }

    /// <summary>
    /// AMFパケットをWMAでデコードし、LameEncodeで変換する<see cref="IAMFWriterPlugin"/>を提供します。
    /// </summary>
    [Guid("94484F09-A757-47c2-940E-6223B0C688A3")]
    public class WMAAMF_To_LameEncodeWriterPlugin : AMF_To_LameEncodeWriterPlugin, IAMFWMAPacketWriterPlugin
    {
        /// <summary>
        /// <see cref="WMAAMF_To_LameEncodeWriterPlugin"/>インスタンスを作成します。
        /// </summary>
        /// <param name="outputFileName">
        /// 保存するファイル名。指定したストリームにファイルと同名のファイルが存在した場合は、(?)を挿入して一意な名前になるよう変換します。
        /// </param>
        /// <param name="idTag">出力するストリームに付加するタグ情報を指定します。</param>
        /// <returns>
        /// 作成した<see cref="IAMFWriterPlugin"/>のインスタンスを返します。
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="outputFileName"/>が<see langword="null"/>または空文字列です。
        /// </exception>
        /// <exception cref="AMFWriterException">
        /// LameEncodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAACDecodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAAMFWriterの作成に失敗しました。
        /// </exception>
        public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            // Checked before CreateStream, so a rejected combination leaves no file behind. ID3v2.3
            // has no UTF-16BE or UTF-8.
            if (ID3Version == AudioTag.ID3Version.ID3V2_3) //ID3v2.3
            {
                if (ID3Encoding == AudioTag.ID3Encoding.UTF16BE)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-16BEは使用できません。");
                }
                else if (ID3Encoding == AudioTag.ID3Encoding.UTF8)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-8は使用できません。");
                }
            }

            // Builds the chain from the file outward. CreateStream opens a numbered file and
            // updates outputFileName, LameEncodeStream encodes into it, WMAACMDecodeStream feeds
            // it decoded audio, and the writer receives the AMF packets. If a later constructor
            // throws, the file has already been created.
            return new WMAAMF_To_WMAWriter(new WMAACMDecodeStream(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality)), null, true);
        }

        /// <summary>
        /// Reached only through ReCreate, after the writer reports Initialized. It returns false
        /// for a writer of another type, or one whose Stream isn't a WMAACMDecodeStream, leaving
        /// the caller's writer untouched. Otherwise the same writer object is kept and only its
        /// encoder and file change, so writer is not reassigned.
        /// </summary>
        protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            var wmaAMFWriter = writer as WMAAMF_To_WMAWriter;
            if (wmaAMFWriter == null)
            {
                return false;
            }
            var decodeStream = wmaAMFWriter.Stream as WMAACMDecodeStream;
            if (decodeStream == null)
            {
                return false;
            }
            // The new numbered file is opened before ResetStream is called. If CreateStream throws
            // AMFWriterException, the decoder keeps writing to the old encoder.
            decodeStream.ResetStream(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality), true);
            return true;
        }
    }

    /// <summary>
    /// AMFパケットをAACでデコードし、LameEncodeで変換する<see cref="IAMFWriterPlugin"/>を提供します。
    /// </summary>
    [Guid("DAAD1289-D240-4ec9-ABBC-BE69E1E0DAD8")]
    public class AACAMF_To_LameEncodeWriterPlugin : AMF_To_LameEncodeWriterPlugin, IAMFAACPacketWriterPlugin
    {
        /// <summary>
        /// <see cref="AACAMF_To_LameEncodeWriterPlugin"/>インスタンスを作成します。
        /// </summary>
        /// <param name="outputFileName">
        /// 保存するファイル名。指定したストリームにファイルと同名のファイルが存在した場合は、(?)を挿入して一意な名前になるよう変換します。
        /// </param>
        /// <param name="idTag">出力するストリームに付加するタグ情報を指定します。</param>
        /// <returns>
        /// 作成した<see cref="IAMFWriterPlugin"/>のインスタンスを返します。
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="outputFileName"/>が<see langword="null"/>または空文字列です。
        /// </exception>
        /// <exception cref="AMFWriterException">
        /// LameEncodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAACDecodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAAMFWriterの作成に失敗しました。
        /// </exception>
        public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            // Same ID3v2.3 encoding check as the WMA plugin.
            if (ID3Version == AudioTag.ID3Version.ID3V2_3) //ID3v2.3
            {
                if (ID3Encoding == AudioTag.ID3Encoding.UTF16BE)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-16BEは使用できません。");
                }
                else if (ID3Encoding == AudioTag.ID3Encoding.UTF8)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-8は使用できません。");
                }
            }

            // DynamicCreate supplies the decoder that feeds the LAME stream. ReCreateCore later
            // finds it again through the writer's Stream property.
            return new AACAMF_To_ADTSAACWriter(BaseAACAudioDecodeStream.DynamicCreate(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality)));
        }

        protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            var aacAMFWriter = writer as AACAMF_To_ADTSAACWriter;
            if (aacAMFWriter == null)
            {
                return false;
            }
            // Cast to BaseAudioDecodeStream, which is all that ResetStream needs.
            var decodeStream = aacAMFWriter.Stream as BaseAudioDecodeStream;
            if (decodeStream == null)
            {
                return false;
            }
            decodeStream.ResetStream(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality), true);
            return true;
        }
    }

    /// <summary>
    /// AMFパケットをMP3でデコードし、LameEncodeで変換する<see cref="IAMFWriterPlugin"/>を提供します。
    /// </summary>
    [Guid("331D46FB-C712-4a70-B927-ADC357F4E6DF")]
    public class MP3AMF_To_LameEncodeWriterPlugin : AMF_To_LameEncodeWriterPlugin, IAMFMP3PacketWriterPlugin
    {
        /// <summary>
        /// <see cref="MP3AMF_To_LameEncodeWriterPlugin"/>インスタンスを作成します。
        /// </summary>
        /// <param name="outputFileName">
        /// 保存するファイル名。指定したストリームにファイルと同名のファイルが存在した場合は、(?)を挿入して一意な名前になるよう変換します。
        /// </param>
        /// <param name="idTag">出力するストリームに付加するタグ情報を指定します。</param>
        /// <returns>
        /// 作成した<see cref="IAMFWriterPlugin"/>のインスタンスを返します。
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="outputFileName"/>が<see langword="null"/>または空文字列です。
        /// </exception>
        /// <exception cref="AMFWriterException">
        /// LameEncodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAACDecodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAAMFWriterの作成に失敗しました。
        /// </exception>
        public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            // Same ID3v2.3 encoding check as the WMA plugin.
            if (ID3Version == AudioTag.ID3Version.ID3V2_3) //ID3v2.3
            {
                if (ID3Encoding == AudioTag.ID3Encoding.UTF16BE)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-16BEは使用できません。");
                }
                else if (ID3Encoding == AudioTag.ID3Encoding.UTF8)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-8は使用できません。");
                }
            }

            // MP3 input is decoded by MP3AudioDecodeStream and then re-encoded by LAME with this
            // plugin's settings, not copied through.
            return new MP3AMF_To_MP3Writer(new MP3AudioDecodeStream(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality)));
        }
        
        /// <summary>
        /// Same steps as the AAC plugin, but only an MP3AMF_To_MP3Writer is accepted.
        /// </summary>
        protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            var mp3AMFWriter = writer as MP3AMF_To_MP3Writer;
            if (mp3AMFWriter == null)
            {
                return false;
            }
            var decodeStream = mp3AMFWriter.Stream as BaseAudioDecodeStream;
            if (decodeStream == null)
            {
                return false;
            }
            decodeStream.ResetStream(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality), true);
            return true;
        }
    }

    /// <summary>
    /// AMFパケットをPCM(Wave)でデコードし、LameEncodeで変換する<see cref="IAMFWriterPlugin"/>を提供します。
    /// </summary>
    [Guid("9A9DD657-C689-41a1-835F-FA936EC1E362")]
    public class PCMAMF_To_LameEncodeWriterPlugin : AMF_To_LameEncodeWriterPlugin, IAMFPCMPacketWriterPlugin
    {
        /// <summary>
        /// <see cref="PCMAMF_To_LameEncodeWriterPlugin"/>インスタンスを作成します。
        /// </summary>
        /// <param name="outputFileName">
        /// 保存するファイル名。指定したストリームにファイルと同名のファイルが存在した場合は、(?)を挿入して一意な名前になるよう変換します。
        /// </param>
        /// <param name="idTag">出力するストリームに付加するタグ情報を指定します。</param>
        /// <returns>
        /// 作成した<see cref="IAMFWriterPlugin"/>のインスタンスを返します。
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="outputFileName"/>が<see langword="null"/>または空文字列です。
        /// </exception>
        /// <exception cref="AMFWriterException">
        /// LameEncodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAACDecodeStreamの作成に失敗しました。
        /// <para>または</para>
        /// WMAAMFWriterの作成に失敗しました。
        /// </exception>
        public override IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            // Same ID3v2.3 encoding check as the WMA plugin.
            if (ID3Version == AudioTag.ID3Version.ID3V2_3) //ID3v2.3
            {
                if (ID3Encoding == AudioTag.ID3Encoding.UTF16BE)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-16BEは使用できません。");
                }
                else if (ID3Encoding == AudioTag.ID3Encoding.UTF8)
                {
                    throw new AMFWriterException("ID3V2.3でUTF-8は使用できません。");
                }
            }

            // WaveFormatDecoder feeds the PCM samples into the LAME stream.
            return new PCMAMF_To_WaveWriter(new WaveFormatDecoder(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality)));
        }
        
        /// <summary>
        /// Same steps as the AAC plugin, but only a PCMAMF_To_WaveWriter is accepted.
        /// </summary>
        protected override bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            var pcmAMFWriter = writer as PCMAMF_To_WaveWriter;
            if (pcmAMFWriter == null)
            {
                return false;
            }
            var decodeStream = pcmAMFWriter.Stream as BaseAudioDecodeStream;
            if (decodeStream == null)
            {
                return false;
            }
            decodeStream.ResetStream(new LameEncodeStream(CreateStream(ref outputFileName, numberDigits), idTag, Bitrate, StereoMode, Samplingrate, ID3Version, ID3Encoding, EnableVBR, VBRMethod, MaxBitrate, AvgBitrate, VBRQuality), true);
            return true;
        }
    }
}
