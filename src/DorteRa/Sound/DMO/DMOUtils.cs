using System;
using System.Text;
using System.Runtime.InteropServices;
using DorteRa.Sound.COM;
using DorteRa.Sound;

namespace DorteRa.Sound.DMO
{
    /// <summary>
    /// DMOライブラリ
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/ja-jp/library/cc234884.aspx
    /// </remarks>
    public sealed class DMOUtils
    {
        #region コンストラクタ

        /// <summary>
        /// クラスが拡張出来ないように新しいコンストラクタを定義
        /// </summary>
        private DMOUtils()
            : base()
        { }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 指定したカテゴリ内のDMOのクラスIDを返します。
        /// </summary>
        /// <param name="DMOCategory"></param>
        /// <param name="dwFlags"></param>
        /// <param name="cInTypes"></param>
        /// <param name="pInTypes"></param>
        /// <param name="cOutTypes"></param>
        /// <param name="pOutTypes"></param>
        /// <param name="ppEnum"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult DMOEnum(
            [MarshalAs(UnmanagedType.LPStruct)] Guid DMOCategory,
            DMOEnumerator dwFlags,
            int cInTypes,
            [In] DMOPartialMediatype[] pInTypes,
            int cOutTypes,
            [In] DMOPartialMediatype[] pOutTypes,
            out IEnumDMO ppEnum);

        /// <summary>
        /// AM_MEDIA_TYPE構造体を初期化
        /// </summary>
        /// <param name="pmt"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult MoInitMediaType(
            [Out]AMMediaType pmt,
            int i);

        /// <summary>
        /// AM_MEDIA_TYPE構造体をコピー
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult MoCopyMediaType(
            [Out][MarshalAs(UnmanagedType.LPStruct)] AMMediaType dst,
            [In][MarshalAs(UnmanagedType.LPStruct)] AMMediaType src);

        /// <summary>
        /// DMOを登録
        /// </summary>
        /// <param name="szName"></param>
        /// <param name="clsidDMO"></param>
        /// <param name="DMOCategory"></param>
        /// <param name="dwFlags"></param>
        /// <param name="cInTypes"></param>
        /// <param name="pInTypes"></param>
        /// <param name="cOutTypes"></param>
        /// <param name="pOutTypes"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult DMORegister(
            [MarshalAs(UnmanagedType.LPWStr)] string szName,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid clsidDMO,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid DMOCategory,
            DMORegisterFlags dwFlags,
            int cInTypes,
            [In] DMOPartialMediatype[] pInTypes,
            int cOutTypes,
            [In] DMOPartialMediatype[] pOutTypes);

        /// <summary>
        /// DMOをアンインストール
        /// </summary>
        /// <param name="clsidDMO"></param>
        /// <param name="guidCategory"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult DMOUnregister(
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid clsidDMO,
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid guidCategory);

        /// <summary>
        /// DMOの名前を取得
        /// </summary>
        /// <param name="clsidDMO"></param>
        /// <param name="szName"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult DMOGetName(
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid clsidDMO,
            [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder szName);

        /// <summary>
        /// 入出力タイプを取得
        /// </summary>
        /// <param name="clsidDMO"></param>
        /// <param name="ulInputTypesRequested"></param>
        /// <param name="pulInputTypesSupplied"></param>
        /// <param name="pInTypes"></param>
        /// <param name="ulOutputTypesRequested"></param>
        /// <param name="pulOutputTypesSupplied"></param>
        /// <param name="pOutTypes"></param>
        /// <returns></returns>
        [DllImport("msdmo.dll")]
        public static extern HResult DMOGetTypes(
            [In][MarshalAs(UnmanagedType.LPStruct)] Guid clsidDMO,
            int ulInputTypesRequested,
            out int pulInputTypesSupplied,
            [Out] DMOPartialMediatype[] pInTypes,
            int ulOutputTypesRequested,
            out int pulOutputTypesSupplied,
            [Out] DMOPartialMediatype[] pOutTypes);

        #endregion
    }
}
