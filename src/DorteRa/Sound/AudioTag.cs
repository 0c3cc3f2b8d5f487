/*
 * Holds the metadata of one song and turns it into bytes, either as a RIFF LIST/INFO chunk with
 * Shift_JIS text or as an ID3v2.3 or ID3v2.4 tag with text, comment and picture frames.
 * LISTTag_Create first asks LISTTag_GetTotalChunkSize for the payload size, so the two methods
 * must test and encode the fields the same way. ID3Tag_Create writes frames into a scratch stream
 * through the frame writers. Each writer emits its header through ID3Tag_WriteFrameHeader, with a
 * size taken from the matching size method. ID3Tag_Create may then unsynchronise the frames, adds
 * the 10-byte tag header and pads the tag with zeros to a multiple of 512. ID3EncodingToEncoding
 * maps the chosen ID3Encoding to the .NET encoding used for every string.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DorteRa.Sound
{
    /// <summary>
    /// Text properties may be null or empty, and every writer below treats both the same way: as
    /// absent, emitting no field for them.
    /// </summary>
    public class AudioTag : ICloneable
    {
        /// <summary>
        /// 曲名を取得または設定します。
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// アーティストを取得または設定します。
        /// </summary>
        public string Artist { get; set; }
        /// <summary>
        /// アルバムを取得または設定します。
        /// </summary>
        public string Album { get; set; }
        /// <summary>
        /// ジャンルを取得または設定します。
        /// </summary>
        public string Genre { get; set; }
        /// <summary>
        /// コメントを取得または設定します。
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// 年を取得または設定します。
        /// </summary>
        public string Year { get; set; }
        /// <summary>
        /// リリース日時を取得または設定します。
        /// </summary>
        public DateTime? ReleaseDate { get; set; }
        /// <summary>
        /// トラック番号を取得または設定します。
        /// </summary>
        public int? Track { get; set; }
        /// <summary>
        /// トラック番号をテキストで取得します。
        /// </summary>
        public string TrackText
        {
            get
            {
                // A null result marks the track as absent, so IsEmpty skips it and the TRCK frame
                // writer emits nothing; otherwise the number is written in decimal, e.g. Track 7
                // gives "7".
                if (Track is not { } track)
                {
                    return null;
                }
                return track.ToString();
            }
        }
        /// <summary>
        /// 表紙のイメージを取得または設定します。
        /// </summary>
        public Image Image { get; set; }
        /// <summary>
        /// 複数の表紙イメージを区切り文字付きの文字列として取得または設定します。
        /// </summary>
        public string ImageFile
        {
            get
            {
                // Joins the paths with CRLF, so an empty array gives "" and ["a.jpg","b.png"]
                // gives "a.jpg\r\nb.png".
                return string.Join("\r\n", ImageFiles);
            }
            set
            {
                // A null value is treated as "" so that Split yields an empty array instead of
                // throwing.
                if (value == null)
                {
                    value = "";
                }
                // Splitting on CR and LF separately with RemoveEmptyEntries drops blank lines, so
                // "a\r\n\r\nb" becomes ["a","b"] whatever line endings were used.
                ImageFiles = value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        /// <summary>
        /// Starts empty and the setter turns null into an empty array, so callers such as IsEmpty
        /// and ID3Tag_Create can read Length without a null check.
        /// </summary>
        private string[] _imageFiles = [];
        /// <summary>
        /// 複数の表紙イメージを配列として取得または設定します。
        /// </summary>
        public string[] ImageFiles
        {
            get
            {
                return _imageFiles;
            }
            set
            {
                if (value == null)
                {
                    // Keeps the field non-null.
                    value = [];
                }
                _imageFiles = value;
            }
        }
        /// <summary>
        /// AudioTagオブジェクトが保持している情報が空かどうかを取得します。
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Any single set field makes the tag non-empty; null and "" both count as unset
                // for text.
                if (!string.IsNullOrEmpty(Title))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(Artist))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(Album))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(Genre))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(Comment))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(Year))
                {
                    return false;
                }
                // Because the constructor sets Year and ReleaseDate, a freshly constructed tag is
                // not empty until both are cleared.
                if (ReleaseDate != null)
                {
                    return false;
                }
                // Goes through TrackText, so any Track value, including 0, counts as set.
                if (!string.IsNullOrEmpty(TrackText))
                {
                    return false;
                }
                if (ImageFiles.Length > 0)
                {
                    return false;
                }
                if (Image != null)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// AudioTagクラスの新規インスタンスを作成します。
        /// </summary>
        public AudioTag()
        {
            // Defaults to the current year and moment; object-initializer values assigned after
            // construction, as in Clone, overwrite these, including with null.
            Year = DateTime.Now.ToString("yyyy");
            ReleaseDate = DateTime.Now;
        }
        /// <summary>
        /// このインスタンスのコピーを作成します。
        /// </summary>
        public object Clone()
        {
            // Shallow copy: Image and the ImageFiles array are shared by reference with the
            // original, so mutating that array's elements affects both tags.
            return new AudioTag()
            {
                Title = this.Title,
                Track = this.Track,
                Year = this.Year,
                ReleaseDate = this.ReleaseDate,
                Genre = this.Genre,
                Comment = this.Comment,
                Artist = this.Artist,
                Album = this.Album,
                Image = this.Image,
                ImageFiles = this.ImageFiles
            };
        }
        /// <summary>
        /// LIST形式でタグをセットしたバイナリを作成します。
        /// </summary>
        /// <param name="enableReleaseDate">ReleaseDateをICRDタグに使う場合はtrueを、Yearを使う場合はfalseを指定します。</param>
        /// <returns>作成したLIST形式の情報。</returns>
        public byte[] LISTTag_Create(bool enableReleaseDate)
        {
            // Every text field of the LIST chunk is written in Shift_JIS, the same encoding the
            // size pass uses.
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            // The 12 bytes are the "LIST" ID, its 4-byte size and the "INFO" form type.
            int totalSize = 12;
            // The size pass runs before writing because the LIST size field comes before the
            // subchunks; its branches must mirror the ones below.
            int chunkTotalSize = LISTTag_GetTotalChunkSize(enableReleaseDate);
            totalSize += chunkTotalSize;
            MemoryStream stream = new(totalSize);
            stream.Write(enc.GetBytes("LIST"), 0, 4);
            // The little-endian size counts "INFO" plus all subchunks but not the 8 bytes of
            // "LIST" and this field; e.g. a single 12-byte INAM subchunk gives 16.
            stream.Write(BitConverter.GetBytes((uint)(chunkTotalSize + 4)), 0, 4);
            stream.Write(enc.GetBytes("INFO"), 0, 4);
            // Each subchunk is a 4-character ID, a little-endian size that includes the NUL
            // terminator, the text, the NUL, and one pad byte when that size is odd, because RIFF
            // chunks start on even offsets.
            if (!string.IsNullOrEmpty(Title))
            {
                stream.Write(enc.GetBytes("INAM"), 0, 4);
                byte[] data = enc.GetBytes(Title);
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                // E.g. "Ab" gives size 3, so a pad byte follows and the subchunk takes 12 bytes;
                // "Abc" gives size 4 and no pad.
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            if (!string.IsNullOrEmpty(Artist))
            {
                stream.Write(enc.GetBytes("IART"), 0, 4);
                byte[] data = enc.GetBytes(Artist);
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            if (!string.IsNullOrEmpty(Album))
            {
                stream.Write(enc.GetBytes("IPRD"), 0, 4);
                byte[] data = enc.GetBytes(Album);
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            // ICRD holds the release date as yyyy-MM-dd when enableReleaseDate is true and a date
            // is set; otherwise it falls back to Year, and it is omitted when neither applies.
            if (enableReleaseDate && ReleaseDate != null)
            {
                stream.Write(enc.GetBytes("ICRD"), 0, 4);
                byte[] data = enc.GetBytes(ReleaseDate.Value.ToString("yyyy-MM-dd"));
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            else if (!string.IsNullOrEmpty(Year))
            {
                stream.Write(enc.GetBytes("ICRD"), 0, 4);
                byte[] data = enc.GetBytes(Year);
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            // Track and the images have no subchunk in the LIST form.
            if (!string.IsNullOrEmpty(Genre))
            {
                stream.Write(enc.GetBytes("IGNR"), 0, 4);
                byte[] data = enc.GetBytes(Genre);
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            if (!string.IsNullOrEmpty(Comment))
            {
                stream.Write(enc.GetBytes("ICMT"), 0, 4);
                byte[] data = enc.GetBytes(Comment);
                stream.Write(BitConverter.GetBytes((uint)data.Length + 1), 0, 4);
                stream.Write(data, 0, data.Length);
                stream.WriteByte(0x00);
                if (((data.Length + 1) % 2) > 0)
                {
                    stream.WriteByte(0x00);
                }
            }
            // The result length equals the 12 + payload computed at the top, provided the size
            // pass matched every branch.
            return stream.ToArray();
        }
        /// <summary>
        /// すべてのチャンクを含めたLIST形式のタグの合計サイズを計算します。
        /// </summary>
        private int LISTTag_GetTotalChunkSize(bool enableReleaseDate)
        {
            // Counts the same subchunks, in the same order and with the same conditions, as
            // LISTTag_Create.
            int totalSize = 0;
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            if (!string.IsNullOrEmpty(Title))
            {
                // 4 ID + 4 size + 1 NUL + encoded text; e.g. Title "Ab" gives 11, rounded to 12 on
                // the next line.
                totalSize += 4 + 4 + 1 + enc.GetBytes(Title).Length;
                // Rounding the running total works like padding each subchunk, because the total
                // is already even before each addition.
                if (totalSize % 2 > 0) totalSize++;
            }
            if (!string.IsNullOrEmpty(Artist))
            {
                totalSize += 4 + 4 + 1 + enc.GetBytes(Artist).Length;
                if (totalSize % 2 > 0) totalSize++;
            }
            if (!string.IsNullOrEmpty(Album))
            {
                totalSize += 4 + 4 + 1 + enc.GetBytes(Album).Length;
                if (totalSize % 2 > 0) totalSize++;
            }
            if (enableReleaseDate && ReleaseDate != null)
            {
                // Counts characters rather than bytes; the ten characters of yyyy-MM-dd are ASCII,
                // so each takes one Shift_JIS byte and the count is 4+4+1+10=19, rounded to 20.
                totalSize += 4 + 4 + 1 + ReleaseDate.Value.ToString("yyyy-MM-dd").Length;
                if (totalSize % 2 > 0) totalSize++;
            }
            else if (!string.IsNullOrEmpty(Year))
            {
                totalSize += 4 + 4 + 1 + enc.GetBytes(Year).Length;
                if (totalSize % 2 > 0) totalSize++;
            }
            if (!string.IsNullOrEmpty(Genre))
            {
                totalSize += 4 + 4 + 1 + enc.GetBytes(Genre).Length;
                if (totalSize % 2 > 0) totalSize++;
            }
            if (!string.IsNullOrEmpty(Comment))
            {
                totalSize += 4 + 4 + 1 + enc.GetBytes(Comment).Length;
                if (totalSize % 2 > 0) totalSize++;
            }
            return totalSize;
        }
        /// <summary>
        /// ID3V2形式のタグを作成します。
        /// </summary>
        /// <param name="enc">文字コード。</param>
        /// <param name="ver">ID3V2のバージョン。</param>
        /// <returns>完成したタグ。</returns>
        public byte[] ID3Tag_Create(ID3Encoding enc, ID3Version ver)
        {
            // Shorthand for a tag without unsynchronisation.
            return ID3Tag_Create(enc, ver, false);
        }
        /// <summary>
        /// ID3V2形式のタグを作成します。
        /// </summary>
        /// <param name="enc">文字コード。</param>
        /// <param name="ver">ID3V2のバージョン。</param>
        /// <param name="async">非同期フラグを立てるか。</param>
        /// <returns>完成したタグ。</returns>
        public byte[] ID3Tag_Create(ID3Encoding enc, ID3Version ver, bool async)
        {
            // Only ID3v2.3 is restricted: it accepts Default and UTF16LE, while ID3v2.4 accepts
            // all four encodings.
            if (ver == ID3Version.ID3V2_3)
            {
                if (enc == ID3Encoding.UTF16BE)
                {
                    throw new ArgumentException("ID3V2.3でUTF-16BEは使用できません。");
                }
                else if (enc == ID3Encoding.UTF8)
                {
                    throw new ArgumentException("ID3V2.3でUTF-8は使用できません。");
                }
            }
            // Frames are built here first because the tag header needs their total size.
            MemoryStream stream = new MemoryStream();
            // Each frame writer writes nothing for a null or empty value, so absent fields leave
            // no frame.
            ID3Tag_WriteTextFrame(stream, "TIT2", Title, enc, ver);
            ID3Tag_WriteTextFrame(stream, "TPE1", Artist, enc, ver);
            ID3Tag_WriteTextFrame(stream, "TALB", Album, enc, ver);
            // Both versions take the date frame from Year; ReleaseDate is not used in the ID3
            // output.
            if (ID3Version.ID3V2_4 == ver)
            {
                ID3Tag_WriteTextFrame(stream, "TDRC", Year, enc, ver);
            }
            else
            {
                ID3Tag_WriteTextFrame(stream, "TYER", Year, enc, ver);
            }
            ID3Tag_WriteTextFrame(stream, "TCON", Genre, enc, ver);
            ID3Tag_WriteTextFrame(stream, "TRCK", TrackText, enc, ver);
            ID3Tag_WriteLanguageTextFrame(stream, "COMM", Comment, enc, ver);
            // An Image object takes precedence; otherwise the first listed file that opens and
            // decodes supplies the picture, and at most one APIC frame is written.
            if (Image != null)
            {
                ID3Tag_WriteImageFrame(stream, "APIC", Image, ID3Encoding.Default, ver);
            }
            else if (ImageFiles.Length > 0)
            {
                foreach (string ImageFile in ImageFiles)
                {
                    if (!string.IsNullOrEmpty(ImageFile))
                    {
                        try
                        {
                            // FileNotFoundException and the other I/O failures derive from
                            // IOException, and Image.FromStream throws ArgumentException for data
                            // it cannot decode; both are caught below so the loop tries the next
                            // path.
                            using (FileStream fileStream = new FileStream(ImageFile, FileMode.Open, FileAccess.Read))
                            {
                                Image img = Image.FromStream(fileStream);
                                ID3Tag_WriteImageFrame(stream, "APIC", img, ID3Encoding.Default, ver);
                                break;
                            }
                        }
                        catch (IOException)
                        {

                        }
                        catch (ArgumentException)
                        {

                        }
                    }
                }
            }
            if (async)
            {
                // Unsynchronisation applies to the frame bytes only, never to the 10-byte tag
                // header written below.
                stream = EncodeAsync(stream.ToArray());
            }
            int size = 10;
            // Position equals the length here because the writers and EncodeAsync leave the stream
            // at its end.
            int frameSize = (int)stream.Position;
            size += frameSize;
            int sizeGap = 512;
            // Rounds the header plus frames up to the next multiple of 512; e.g. 1000 frame bytes
            // give 1010, then +14 gives 1024. An exact multiple still gains a full 512 bytes,
            // because 512 - 0 is added.
            size += sizeGap - (size % sizeGap);
            MemoryStream ms = new MemoryStream(size);
            // "ID3" is ASCII, so the Shift_JIS encoder yields exactly these 3 bytes.
            ms.Write(ID3EncodingToEncoding(ID3Encoding.Default).GetBytes("ID3"), 0, 3);
            if (ver == ID3Version.ID3V2_3)
            {
                // The major version byte is 3 or 4; this differs from the ID3Version enum values,
                // which are 0 and 1.
                ms.WriteByte(0x03);
            }
            else
            {
                ms.WriteByte(0x04);
            }
            // Revision byte.
            ms.WriteByte(0x00);
            byte flag = 0x00;
            if (async)
            {
                // Bit 7 of the header flags marks the tag as unsynchronised.
                flag |= 0x80;
            }
            ms.WriteByte(flag);
            // The tag size excludes the 10-byte header but includes the zero padding, and is
            // stored synchsafe.
            ms.Write(BitConverter.GetBytes(ID3Tag_FrameSizeToWrite(size - 10)), 0, 4);
            stream.WriteTo(ms);
            // Fills the remainder with zeros as padding, up to the rounded size.
            while (size > ms.Position)
            {
                ms.WriteByte(0x00);
            }
            return ms.ToArray();
        }
        private static int ID3Tag_FrameSizeToWrite(int size)
        {
            // Reverses the bytes into big-endian order, assuming BitConverter is little-endian as
            // on common platforms: tmp[0] is the most significant byte.
            var tmp = BitConverter.GetBytes(size);
            var tmp2 = tmp[0];
            tmp[0] = tmp[3];
            tmp[3] = tmp2;
            tmp2 = tmp[1];
            tmp[1] = tmp[2];
            tmp[2] = tmp2;
            // Spreads the low 28 bits over four bytes of 7 bits each, most significant first. E.g.
            // 1000 (0x3E8) gives 00 00 07 68, since 7*128+104=1000. Bits above 28 are dropped.
            byte[] synchsafe = {
                (byte)(((tmp[1] & 224) >> 5) | ((tmp[0] & 15) << 3)),
                (byte)(((tmp[2] & 192) >> 6) | ((tmp[1] & 31) << 2)),
                (byte)((tmp[3] >> 7) | ((tmp[2] & 63) << 1)),
                (byte)((tmp[3] & 127) >> 0)
            };
            // Packs the four bytes into an int so that BitConverter.GetBytes on a little-endian
            // machine returns them in this same order.
            return BitConverter.ToInt32(synchsafe, 0);
        }
        /// <summary>
        /// ID3タグのフレームのヘッダ部を作成します。
        /// </summary>
        /// <param name="stream">宛先。</param>
        /// <param name="tag">タグ名。</param>
        /// <param name="valueSize">宛先に書き込むフレームの大きさ。</param>
        private static void ID3Tag_WriteFrameHeader(Stream stream, string tag, int valueSize, ID3Version ver)
        {
            // The tag must be exactly four characters because exactly four encoded bytes of it are
            // written as the frame ID.
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            else if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }
            else if (tag.Length != 4)
            {
                throw new ArgumentException("不正なタグ名です。");
            }
            // Writes the frame ID as four single-byte characters, then the size most significant
            // byte first, then two zero flag bytes. The Reverse relies on little-endian
            // BitConverter, and valueSize excludes this 10-byte header. v2.4 frame sizes are
            // synchsafe like the tag size; v2.3 ones are plain.
            stream.Write(ID3EncodingToEncoding(ID3Encoding.Default).GetBytes(tag), 0, 4);
            byte[] fsize = BitConverter.GetBytes((uint)valueSize);
            Array.Reverse(fsize);
            if (ver == ID3Version.ID3V2_4)
            {
                fsize = BitConverter.GetBytes(ID3Tag_FrameSizeToWrite(valueSize));
            }
            stream.Write(fsize, 0, 4);
            stream.WriteByte(0x00);
            stream.WriteByte(0x00);
        }
        /// <summary>
        /// ID3タグのAPIC形式の画像フレームをストリームに出力します。
        /// </summary>
        /// <param name="stream">宛先のストリーム。</param>
        /// <param name="tag">対象のタグ名。</param>
        /// <param name="image">設定する画像。</param>
        /// <param name="enc">タグ名に使用する文字コード。</param>
        private static void ID3Tag_WriteImageFrame(Stream stream, string tag, Image image, ID3Encoding enc, ID3Version ver)
        {
            // Same argument rules as the header writer. A null image is not an error: nothing is
            // written.
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            else if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }
            else if (tag.Length != 4)
            {
                throw new ArgumentException("不正なタグ名です。");
            }
            if (image == null)
            {
                return;
            }
            System.Drawing.Imaging.ImageFormat format = image.RawFormat;
            MemoryStream ms = new MemoryStream();
            // JPEG, PNG and GIF images are stored as they are; any other format, such as BMP, is
            // re-encoded as JPEG.
            if (image.RawFormat.Guid != System.Drawing.Imaging.ImageFormat.Jpeg.Guid
                && image.RawFormat.Guid != System.Drawing.Imaging.ImageFormat.Png.Guid
                && image.RawFormat.Guid != System.Drawing.Imaging.ImageFormat.Gif.Guid)
            {
                format = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            // Saving through a Bitmap copy re-encodes the pixels. If GDI+ fails to encode, the
            // frame is dropped before any byte reaches the output stream.
            using (Bitmap image_b = new Bitmap(image))
            {
                try
                {
                    image_b.Save(ms, format);
                }
                catch (ExternalException)
                {
                    return;
                }
            }
            ms.Position = 0;
            string imgType = null;
            // Finds the decoder for the chosen format and lowercases its description to build the
            // MIME subtype, e.g. a description of "JPEG" gives "image/jpeg".
            foreach (System.Drawing.Imaging.ImageCodecInfo decorder in System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders())
            {
                if (decorder.FormatID == format.Guid)
                {
                    imgType = decorder.FormatDescription.ToLower();
                }
            }
            // Without a matching decoder, no MIME type can be formed and the frame is skipped.
            if (string.IsNullOrEmpty(imgType))
            {
                return;
            }
            string sType = "image/" + imgType;
            byte[] sMime = ID3EncodingToEncoding(enc).GetBytes(sType);
            // ID3Tag_GetTextFrameSize covers 10 header + encoding byte + MIME + terminator. The +2
            // adds the picture-type byte and the empty description terminator, and -10 leaves the
            // body size. With Default: 1 + MIME + 1 + 1 + 1 + image bytes.
            ID3Tag_WriteFrameHeader(stream,
                tag,
                ID3Tag_GetTextFrameSize(enc, sType) + 2 + ((int)ms.Length) - 10, ver);
            // ID3Tag_Create always passes Default here, so the MIME string is single-byte and ends
            // in one NUL.
            switch (enc)
            {
                case ID3Encoding.Default://Shift-JIS
                    stream.WriteByte(0x00);
                    stream.Write(sMime, 0, sMime.Length);
                    stream.WriteByte(0x00);
                    break;
                case ID3Encoding.UTF16LE:
                    stream.WriteByte(0x01);
                    stream.WriteByte(0xFF);
                    stream.WriteByte(0xFE);
                    stream.Write(sMime, 0, sMime.Length);
                    stream.WriteByte(0x00);
                    stream.WriteByte(0x00);
                    break;
                case ID3Encoding.UTF16BE:
                    stream.WriteByte(0x02);
                    stream.Write(sMime, 0, sMime.Length);
                    stream.WriteByte(0x00);
                    stream.WriteByte(0x00);
                    break;
                case ID3Encoding.UTF8:
                    stream.WriteByte(0x03);
                    stream.Write(sMime, 0, sMime.Length);
                    stream.WriteByte(0x00);
                    break;
            }
            // Picture type 3 marks a front cover, and the 0x00 that follows ends an empty
            // description.
            stream.WriteByte(0x03);
            stream.WriteByte(0x00);
            // GetBuffer may be longer than the data, so only Length bytes are copied.
            stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
        }
        /// <summary>
        /// id3形式のテキスト要素をストリームに出力します。
        /// </summary>
        /// <param name="stream">出力先のストリーム。</param>
        /// <param name="tag">タグ名。</param>
        /// <param name="text">テキスト。</param>
        /// <param name="enc">文字コード。</param>
        private void ID3Tag_WriteTextFrame(Stream stream, string tag, string text, ID3Encoding enc, ID3Version ver)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            else if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }
            else if (tag.Length != 4 || tag[0] != 'T')
            {
                throw new ArgumentException("不正なタグ名です。");
            }
            if (!string.IsNullOrEmpty(text))
            {
                // Line breaks are removed so single-line fields stay on one line; a lone "\r"
                // survives. The size method strips the same way, so the header size matches the
                // bytes written.
                text = text.Replace("\r\n", "");
                text = text.Replace("\n", "");
                byte[] value = ID3EncodingToEncoding(enc).GetBytes(text);
                // The size helper returns the full frame size, header included, so 10 is
                // subtracted; e.g. "Abc" in Default gives 15 - 10 = 5 body bytes: 0x00, 'A', 'b',
                // 'c', 0x00.
                ID3Tag_WriteFrameHeader(stream, tag, ID3Tag_GetTextFrameSize(enc, text) - 10, ver);
                // Each case writes the encoding byte, the text, then a terminator of one byte for
                // single-byte encodings or two for UTF-16. Only UTF16LE writes a BOM, because
                // Encoding.GetBytes never emits one.
                switch (enc)
                {
                    case ID3Encoding.Default: // shift-jis
                        stream.WriteByte(0x00); // 符号化識別子
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        break;
                    case ID3Encoding.UTF16LE: // little endian
                        stream.WriteByte(0x01); // 符号化識別子
                        stream.WriteByte(0xFF); // BOM
                        stream.WriteByte(0xFE); // BOM
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        stream.WriteByte(0x00);
                        break;
                    case ID3Encoding.UTF16BE: // big endian
                        stream.WriteByte(0x02); // 符号化識別子
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        stream.WriteByte(0x00);
                        break;
                    case ID3Encoding.UTF8:
                        stream.WriteByte(0x03); // 符号化識別子
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        break;
                }
            }
        }
        /// <summary>
        /// ID3タグのCOMM形式のテキスト要素をストリームに出力します。
        /// </summary>
        /// <param name="stream">出力先のストリーム。</param>
        /// <param name="tag">タグ名。</param>
        /// <param name="text">テキスト。</param>
        /// <param name="enc">文字コード。</param>
        private void ID3Tag_WriteLanguageTextFrame(Stream stream, string tag, string text, ID3Encoding enc, ID3Version ver)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            else if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }
            else if (tag.Length != 4 || tag[0] != 'C')
            {
                throw new ArgumentException("不正なタグ名です。");
            }
            if (!string.IsNullOrEmpty(text))
            {
                // Unlike text frames, a comment keeps its line breaks, normalised to "\n"; the
                // size method applies the same replacement.
                text = text.Replace("\r\n", "\n");

                byte[] value = ID3EncodingToEncoding(enc).GetBytes(text);
                ID3Tag_WriteFrameHeader(stream, tag, ID3Tag_GetLanguageTextFrameSize(enc, text) - 10, ver);
                switch (enc)
                {
                    // Each case writes: encoding byte, 3-byte "jpn" language code, an empty
                    // content descriptor ended by a terminator the width of the encoding, then the
                    // text and a second terminator. E.g. "Hi" in Default gives 1+3+1+2+1 = 8 body
                    // bytes.
                    case ID3Encoding.Default: // shift-jis
                        stream.WriteByte(0x00); // 符号化識別子
                        stream.Write(ID3EncodingToEncoding(ID3Encoding.Default).GetBytes("jpn"), 0, 3); // 言語識別子
                        stream.WriteByte(0x00);
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        break;
                    case ID3Encoding.UTF16LE: // little endian
                        stream.WriteByte(0x01); // 符号化識別子
                        // In UTF16LE the BOM comes only before the comment text; the empty
                        // descriptor is just its two-byte terminator.
                        stream.Write(ID3EncodingToEncoding(ID3Encoding.Default).GetBytes("jpn"), 0, 3); // 言語識別子
                        stream.WriteByte(0x00);
                        stream.WriteByte(0x00);
                        stream.WriteByte(0xFF); // BOM
                        stream.WriteByte(0xFE); // BOM
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        stream.WriteByte(0x00);
                        break;
                    case ID3Encoding.UTF16BE: // big endian
                        stream.WriteByte(0x02); // 符号化識別子
                        stream.Write(ID3EncodingToEncoding(ID3Encoding.Default).GetBytes("jpn"), 0, 3); // 言語識別子
                        stream.WriteByte(0x00);
                        stream.WriteByte(0x00);
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        stream.WriteByte(0x00);
                        break;
                    case ID3Encoding.UTF8:
                        stream.WriteByte(0x03); // 符号化識別子
                        stream.Write(ID3EncodingToEncoding(ID3Encoding.Default).GetBytes("jpn"), 0, 3); // 言語識別子
                        stream.WriteByte(0x00);
                        stream.Write(value, 0, value.Length);
                        stream.WriteByte(0x00);
                        break;
                }
            }
        }
        /// <summary>
        /// ID3タグの合計項目サイズを出力します。
        /// </summary>
        /// <param name="enc">ID3タグの文字コード。</param>
        private int ID3Tag_GetTotalFrameSize(AudioTag.ID3Encoding enc)
        {
            // Sums the full sizes, headers included, of the text and comment frames; empty fields
            // add 0. The picture frame and the 512-byte padding are not counted.
            int len = 0;
            len += ID3Tag_GetTextFrameSize(enc, Title);
            len += ID3Tag_GetTextFrameSize(enc, Artist);
            len += ID3Tag_GetTextFrameSize(enc, Album);
            len += ID3Tag_GetTextFrameSize(enc, Year);
            len += ID3Tag_GetTextFrameSize(enc, Genre);
            len += ID3Tag_GetTextFrameSize(enc, TrackText);
            len += ID3Tag_GetLanguageTextFrameSize(enc, Comment);
            return len;
        }

        /// <summary>
        /// ID3タグのフレームの大きさを計算します。
        /// </summary>
        /// <param name="enc">ID3タグの文字コード。</param>
        /// <param name="value">タグの値。</param>
        private static int ID3Tag_GetTextFrameSize(ID3Encoding enc, string value)
        {
            // Returns 0 for an absent value, matching the writer, which then emits no frame.
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            // Must strip line breaks exactly as ID3Tag_WriteTextFrame does, or the header size
            // would not match the body.
            value = value.Replace("\r\n", "");
            value = value.Replace("\n", "");
            Encoding encoding = ID3EncodingToEncoding(enc);

            int valueHeaderSize = 10;
            int valueEncodingSpec = 1;
            // valueLE counts the two BOM bytes written only for UTF16LE, and valueBOM holds the
            // terminator width: 2 for UTF-16, 1 otherwise. E.g. "Abc" in UTF16LE gives 10+1+2+6+2
            // = 21.
            int valueLE = enc == ID3Encoding.UTF16LE ? 2 : 0;
            int valueBOM = enc == ID3Encoding.UTF16LE || enc == ID3Encoding.UTF16BE ? 2 : 1;
            return valueHeaderSize + valueEncodingSpec + valueLE + encoding.GetBytes(value).Length + valueBOM;
        }

        /// <summary>
        /// ID3タグの言語付きフレームの大きさを計算します。
        /// </summary>
        /// <param name="enc">ID3タグの文字コード。</param>
        /// <param name="value">タグの値。</param>

        private int ID3Tag_GetLanguageTextFrameSize(ID3Encoding enc, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            value = value.Replace("\r\n", "\n");
            Encoding encoding = ID3EncodingToEncoding(enc);
            int valueHeaderSize = 10;
            int valueEncodingSpec = 1;
            int valueLE = enc == ID3Encoding.UTF16LE ? 2 : 0;
            int valueBOM = enc == ID3Encoding.UTF16LE || enc == ID3Encoding.UTF16BE ? 2 : 1;
            // 3 is the language code, the first valueBOM is the empty descriptor's terminator,
            // valueLE is the BOM before the text, and the last valueBOM ends the text. E.g. "Hi"
            // in UTF16BE gives 10+1+3+2+0+4+2 = 22.
            return valueHeaderSize + valueEncodingSpec + 3 + valueBOM + valueLE + encoding.GetBytes(value).Length + valueBOM;
        }

        /// <summary>
        /// ID3タグで使用する文字コードを分析し、Encodingオブジェクトを取得します。
        /// </summary>
        /// <param name="enc">ID3タグの文字コード。</param>
        private static Encoding ID3EncodingToEncoding(ID3Encoding enc)
        {
            // The enum values match the ID3 encoding byte written in each frame; "utf-16" is
            // little-endian and "unicodeFFFE" is big-endian UTF-16 in .NET.
            switch (enc)
            {
                case ID3Encoding.Default:
                    return Encoding.GetEncoding("Shift_JIS");
                case ID3Encoding.UTF16LE:
                    return Encoding.GetEncoding("utf-16");
                case ID3Encoding.UTF16BE:
                    return Encoding.GetEncoding("unicodeFFFE");
                case ID3Encoding.UTF8:
                    return Encoding.UTF8;
            }
            // Reached only for a value cast from a uint outside the four members.
            throw new ArgumentException("ありえない値");
        }

        /// <summary>
        /// 非同期フラグが設定されたMP3ファイル用にエンコードします。
        /// </summary>
        /// <param name="frame">非同期フラグが設定されていないエンコード済みのフレーム情報。</param>
        /// <returns>非同期フラグが設定されたエンコード済みのフレーム情報。</returns>
        private MemoryStream EncodeAsync(byte[] frame)
        {
            // Unsynchronisation: after each 0xFF byte, a 0x00 is inserted when the next byte is
            // 0x00 or has its top three bits set. E.g. FF FB becomes FF 00 FB, FF 00 becomes FF 00
            // 00, and FF 41 stays as it is.
            MemoryStream ms = new MemoryStream(frame.Length);
            bool valueForNextByte = false;
            for (int i = 0; i < frame.Length; i++)
            {
                if (valueForNextByte)
                {
                    // The check looks at the current byte with the flag left by the previous one,
                    // so the inserted 0x00 goes between the pair.
                    if ((frame[i] & 0xE0) == 0xE0 || frame[i] == 0)
                    {
                        ms.WriteByte(0x00);
                    }
                }
                valueForNextByte = (frame[i] & 0xFF) == 0xFF;
                ms.WriteByte(frame[i]);
            }
            // The stream is returned with its position at the end, which ID3Tag_Create reads as
            // the frame size.
            return ms;
        }
        /// <summary>
        /// ID3V2タグで使用できる文字コードの種類を表します。
        /// </summary>
        public enum ID3Encoding : uint
        {
            /// <summary>
            /// Shift jisで格納します。
            /// </summary>
            Default = 0,
            /// <summary>
            /// Unicode(Little Endian)で格納します。
            /// </summary>
            UTF16LE = 1,
            /// <summary>
            /// Unicode(Big Endian)で格納します。
            /// </summary>
            UTF16BE = 2,
            /// <summary>
            /// UTF-8で格納します。
            /// </summary>
            UTF8 = 3
        }
        /// <summary>
        /// 格納するID3タグのバージョンを表します。
        /// </summary>
        public enum ID3Version : uint
        {
            /// <summary>
            /// ID3V2.3形式で保存します。<br />
            /// 年フレーム(TYER)を格納します。
            /// </summary>
            ID3V2_3 = 0,
            /// <summary>
            /// ID3V2.4形式で保存します。
            /// 年月日付フレーム(TDRC)を格納します。
            /// </summary>
            ID3V2_4 = 1
        }
    }
}
