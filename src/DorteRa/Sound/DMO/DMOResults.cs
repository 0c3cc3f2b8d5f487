using DorteRa.Sound.COM;

namespace DorteRa.Sound.DMO
{
    /// <summary>
    /// DMO処理終了値の結果
    /// </summary>
    public sealed class DMOResults
    {
        #region コンストラクタ

        /// <summary>
        /// クラスが拡張出来ないように新しいコンストラクタを定義
        /// </summary>
        private DMOResults()
            : base()
        { }

        #endregion

        #region フィールド

        /// <summary>
        /// 無効なストリーム インデックスです。
        /// </summary>
        public const int E_InvalidStreamIndex = unchecked((int)0x80040201);

        /// <summary>
        /// 無効なメディア種別です。
        /// </summary>
        public const int E_InvalidType = unchecked((int)0x80040202);

        /// <summary>
        /// ストリームにメディア種別が設定されていません。
        /// </summary>
        public const int E_TypeNotSet = unchecked((int)0x80040203);

        /// <summary>
        /// DMO はデータを受け入れていません。
        /// </summary>
        public const int E_NotAccepting = unchecked((int)0x80040204);

        /// <summary>
        /// メディア種別が受け入れられませんでした。
        /// </summary>
        public const int E_TypeNotAccepted = unchecked((int)0x80040205);

        /// <summary>
        /// 入出力データ バッファがアイテムを持っていません。
        /// </summary>
        public const int E_NoMoreItems = unchecked((int)0x80040206);

        #endregion
    }
}
