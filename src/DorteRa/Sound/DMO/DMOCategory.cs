using System;

namespace DorteRa.Sound.DMO
{
    /// <summary>
    /// カテゴリクラス
    /// </summary>
    /// <remarks>
    /// カテゴリガイドは以下を参照にしています。<br />
    /// http://msdn.microsoft.com/ja-jp/library/cc234895.aspx
    /// </remarks>
    public sealed class DMOCategory
    {
        #region コンストラクタ

        /// <summary>
        /// クラスが拡張出来ないように新しいコンストラクタを定義
        /// </summary>
        private DMOCategory()
            : base()
        { }

        #endregion

        #region フィールド

        /// <summary>
        /// DMO Audio Decoder Category
        /// </summary>
        public static readonly Guid AudioDecoder = new Guid("57F2DB8B-E6BB-4513-9D43-DCD2A6593125");

        /// <summary>
        /// DMO Audio Encoder Category
        /// </summary>
        public static readonly Guid AudioEncoder = new Guid("33D9A761-90C8-11D0-BD43-00A0C911CE86");

        /// <summary>
        /// DMO Video Decoder Category
        /// </summary>
        public static readonly Guid VideoDecoder = new Guid("4A69B442-28BE-4991-969C-B500ADF5D8A8");

        /// <summary>
        /// DMO Video Encoder Category
        /// </summary>
        public static readonly Guid VideoEncoder = new Guid("33D9A760-90C8-11D0-BD43-00A0C911CE86");

        /// <summary>
        /// DMO Audio Effect Category
        /// </summary>
        public static readonly Guid AudioEffect = new Guid("F3602B3F-0592-48DF-A4CD-674721E7EBEB");

        /// <summary>
        /// DMO Video Effect Category
        /// </summary>
        public static readonly Guid VideoEffect = new Guid("D990EE14-776C-4723-BE46-3DA2F56F10B9");

        /// <summary>
        /// DMO Audio Capture Effect Category
        /// </summary>
        public static readonly Guid AudioCaptureEffect = new Guid("F665AABA-3E09-4920-AA5F-219811148F09");

        #endregion
    }
}
