/*
 * Holds what every output plugin shares: creating numbered output files, saving settings as XML,
 * and the ReCreate entry point that moves an active writer to a new file. Subclasses supply Title,
 * Extension, the dialog and Create, and may override SettingParams and ReCreateCore. Setting
 * converts between an XML string and whatever dictionary SettingParams exposes. Plugins are
 * identified by the Guid of their concrete runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DorteRa.Sound;
using System.IO;
using System.Xml;

namespace radika
{
    /// <summary>
    /// <see cref="IAMFWriterPlugin"/>の基底クラスです。
    /// </summary>
    public abstract class BaseAMFWriterPlugin : IAMFWriterPlugin
    {

        /// <summary>
        /// システムデフォルトのプラグインのGUIDを取得します。
        /// </summary>
        public static Guid DefaultPlugin
        {
            // Type.GUID returns the class's Guid attribute when one is present, so this id stays
            // the same as long as the attribute does.
            get { return typeof(AACAMF_To_M4AWriterPlugin).GUID; }
        }

        /// <summary>
        /// マイキャスや録画に使用されるプラグイン。
        /// </summary>
        public static Guid LoopbackDefaultPlugin
        {
            // Resolves to the Guid attribute declared on PCMAMF_To_LameEncodeWriterPlugin.
            get { return typeof(PCMAMF_To_LameEncodeWriterPlugin).GUID; }
        }

        /// <summary>
        /// このプラグインの設定値を保持した<see cref="Dictionary{string,string}"/>を設定/取得します。
        /// </summary>
        protected virtual Dictionary<string, string> SettingParams
        {
            // The base getter returns null, which makes Setting return null, and the setter
            // discards its input. A plugin without settings therefore ignores any stored XML.
            get
            {
                return null;
            }
            set
            {
            }
        }


        /// <summary>
        /// <see cref="BaseAMFWriterPlugin"/>クラスのインスタンスを初期化します。
        /// 
        /// 設定値の初期化も行います。
        /// </summary>
        public BaseAMFWriterPlugin()
        {
            // This calls a virtual setter before the subclass constructor body has run. Overrides
            // must accept an empty dictionary without relying on anything their own constructor
            // assigns.
            SettingParams = new Dictionary<string, string>();
        }


        /// <summary>
        /// 指定ファイル名でストリームを作成します。
        /// 
        /// 指定ファイルが存在している場合は、<paramref name="outputFileName"/>に"(xx)"をつけて新しいファイルを作ります。<paramref name="outputFileName"/>は更新されます。
        /// </summary>
        /// <param name="outputFileName">
        /// ストリームのファイル名を指定します。
        /// </param>
        /// <param name="numberDigits">
        /// ファイル番号をナンバリングする桁数を指定します。
        /// </param>
        /// <returns>
        /// ナンバリングを行って作成したファイル名のストリームを返却します。
        /// </returns>
        public Stream CreateStream(ref string outputFileName, int numberDigits)
        {
            // Empty names are also rejected with ArgumentNullException. Both checks sit outside
            // the try, so they reach the caller without being wrapped.
            if (string.IsNullOrEmpty(outputFileName))
            {
                throw new ArgumentNullException("outputFileName");
            }
            if (numberDigits < 1)
            {
                throw new ArgumentOutOfRangeException("numberDigits");
            }

            try
            {
                //重複回避
                int i = 0;
                // Tries the base name first, then base(1), base(2) and so on, until a name exists
                // neither as a file nor as a directory. Example: outputFileName "rec", Extension
                // ".mp3", numberDigits 3. If rec.mp3 exists, the next try is rec(001).mp3; a count
                // of 1000 keeps all its digits, giving rec(1000).mp3.
                while(true)
                {
                    string name = outputFileName + Extension;
                    if (i > 0)
                    {
                        // The format string is numberDigits zeros, for example "000", which pads i
                        // with leading zeros to that width.
                        name = outputFileName + "(" + i.ToString(new StringBuilder("").Append('0', numberDigits > 0 ? numberDigits : 1).ToString()) + ")" + Extension;
                    }
                    if (File.Exists(name) || Directory.Exists(name))
                    {
                        i++;
                        continue;
                    }
                    // outputFileName now holds the full chosen name including Extension, and this
                    // is what the caller gets back.
                    outputFileName = name;
                    break;
                }
                // Any failure from the existence checks or from opening the file is rethrown as
                // AMFWriterException.
                return new FileStream(outputFileName, FileMode.Create, FileAccess.Write);
            }
            catch (Exception ex)
            {
                throw new AMFWriterException(ex);
            }
        }

        /// <summary>
        /// オランダ人形プラグイン認証用のGUIDを取得します。
        /// </summary>
        public Guid Guid
        {
            get
            {
                // Read from the runtime type, so each subclass reports its own Guid attribute
                // rather than this base class's.
                return GetType().GUID;
            }
        }

        /// <summary>
        /// 変換設定のXML文字列を設定/取得します。
        /// </summary>
        public string Setting
        {
            get
            {
                // With no settings this returns null rather than an empty document.
                if (SettingParams == null || SettingParams.Count <= 0)
                {
                    return null;
                }

                // Produces an XML declaration and one root Setting element with a child per entry,
                // for example <Setting><Bitrate>32</Bitrate>…</Setting>. Keys must be valid XML
                // element names. Entries with an empty key or value are left out, so on reload the
                // plugin keeps its current value for them.
                using (var writer = new StringWriter())
                using (var xmlWriter = new XmlTextWriter(writer))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Setting");
                    foreach (var item in SettingParams)
                    {
                        if (string.IsNullOrEmpty(item.Key) || string.IsNullOrEmpty(item.Value))
                        {
                            continue;
                        }
                        xmlWriter.WriteElementString(item.Key, item.Value);
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    return writer.ToString();
                }
            }
            set
            {
                //ValueをSettingParamsに変換
                var setdic = new Dictionary<string, string>();
                // Leaf elements are collected into a new dictionary, which is handed to
                // SettingParams in finally. Malformed XML still applies every element read before
                // the error, and null or empty input hands over an empty dictionary.
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        using (var xmlReader = new XmlTextReader(new StringReader(value)))
                        {
                            if (xmlReader.Read())
                            {
                                string Element;
                                do
                                {
                                    // Element is taken before IsStartElement moves the reader to
                                    // content. On the XML declaration or on the root Setting
                                    // element, ReadElementString therefore meets a name or content
                                    // it doesn't expect; that XmlException is swallowed and the
                                    // loop moves on with Read.
                                    Element = xmlReader.Name;
                                    string text = null;
                                    if (xmlReader.IsStartElement())
                                    {
                                        try
                                        {
                                            // For an element with only text content,
                                            // ReadElementString returns the text and leaves the
                                            // reader after the end tag. Empty elements give an
                                            // empty string and are not stored.
                                            text = xmlReader.ReadElementString(Element);
                                            if (!string.IsNullOrEmpty(text))
                                            {
                                                // A repeated element name overwrites the earlier
                                                // value.
                                                setdic[Element] = text;
                                            }
                                        }
                                        catch (XmlException)
                                        {
                                        }
                                    }
                                    // A successful read has already moved the reader to the next
                                    // node, so another Read here would skip a sibling element.
                                    if (text != null)
                                    {
                                        continue;
                                    }
                                    if (xmlReader.Read())
                                    {
                                        continue;
                                    }
                                    break;
                                } while (true);
                            }
                        }
                    }
                }
                catch (XmlException)
                {
                }
                finally
                {
                    SettingParams = setdic;
                }
            }
        }


        /// <summary>
        /// 別の出力ファイルに変更します。
        /// </summary>
        /// <param name="writer">
        /// 参照変更する<see cref="IAMFWriter"/>の参照を指定します。
        /// </param>
        /// <param name="outputFileName">
        /// ストリームのファイル名を指定します。
        /// </param>
        /// <param name="numberDigits">
        /// ファイル番号をナンバリングする桁数を指定します。
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/>が<see langword="null"/>です。
        /// </exception>
        /// <returns>
        /// <see cref="IAMFWriter"/>が再作成できた場合は<see langword="true"/>。それ以外は<see langword="false"/>を返します。
        /// </returns>
        public bool ReCreate(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // ReCreateCore in subclasses only ever receives writers that report Initialized; any
            // other writer gets false and keeps its current file.
            if (!writer.Initialized)
            {
                return false;
            }
            return ReCreateCore(ref writer, ref outputFileName, numberDigits, idTag);
        }

        /// <summary>
        /// ReCreateの本処理。<see cref="CreateStream"/>を使い、サポートされたwriterは再作成を行います。
        /// </summary>
        /// <param name="writer">
        /// 参照変更する<see cref="IAMFWriter"/>の参照を指定します。
        /// </param>
        /// <param name="outputFileName">
        /// ストリームのファイル名を指定します。
        /// </param>
        /// <param name="numberDigits">
        /// ファイル番号をナンバリングする桁数を指定します。
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="writer"/>が<see langword="null"/>です。
        /// </exception>
        /// <returns>
        /// <see cref="IAMFWriter"/>が再作成できた場合は<see langword="true"/>。それ以外は<see langword="false"/>を返します。
        /// </returns>
        protected virtual bool ReCreateCore(ref IAMFWriter writer, ref string outputFileName, int numberDigits, AudioTag idTag)
        {
            // Plugins that don't override this never switch files, and ReCreate returns false for
            // them.
            return false;
        }
        

        /// <summary>
        /// このプラグインが提供する変換機能の簡易タイトルを取得します。
        /// </summary>
        public abstract string Title
        {
            get;
        }
        /// <summary>
        /// このプラグインが提供する変換機能の簡易説明を取得します。
        /// </summary>
        public abstract string Description
        {
            get;
        }
        /// <summary>
        /// このプラグインが変換した結果得られる拡張子名を取得します。
        /// 
        /// .から始まる必要があります。
        /// </summary>
        public abstract string Extension
        {
            get;
        }
        /// <summary>
        /// このプラグインの出力設定項目を表示します。
        /// </summary>
        /// <param name="window">
        /// このダイアログボックスを所有しているウィンドウを表す System.Windows.Forms.IWin32Window を指定します。
        /// </param>
        /// <returns>
        /// ダイアログボックスに押された関係を表す System.Windows.Forms.DialogResult の値。
        /// </returns>
        public abstract DialogResult ShowDialog(IWin32Window window);

        /// <summary>
        /// <see cref="IAMFWriterPlugin"/>インスタンスを作成します。
        /// </summary>
        /// <param name="outputFileName">
        /// 保存するファイル名。指定したストリームにファイルと同名のファイルが存在した場合は、(?)を挿入して一意な名前になるよう変換します。
        /// </param>
        /// <param name="numberDigits">
        /// (?)の値のナンバリングする桁数を決定します。
        /// 
        /// 例えば、桁数を4桁にした場合、(1234)のようなナンバリングになります。
        /// </param>
        /// <param name="idTag">出力するストリームに付加するタグ情報を指定します。</param>
        /// <returns>
        /// 作成した<see cref="IAMFWriterPlugin"/>のインスタンスを返します。
        /// </returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="outputFileName"/>が<see langword="null"/>または空文字列です。
        /// <para>または</para>
        /// <paramref name="numberDigits"/>が0以下です。
        /// </exception>
        /// <exception cref="AMFWriterException">
        /// ファイル作成時に失敗しました。
        /// </exception>
        public abstract IAMFWriter Create(ref string outputFileName, int numberDigits, AudioTag idTag);

    }
}
