using System.Linq.Expressions;

namespace radika
{
    public static class BaseNotifyPropertyChangedEx
    {
        /// <summary>
        /// ラムダ式を使い、来ているプロパティの名前を取得します。
        /// </summary>
        /// <example>
        /// string s = this.GetPropName((RadikaApp app) => app.Volume);
        /// Hoge(s) 結果：Volume
        /// </example>
        /// <typeparam name="TObj"></typeparam>
        /// <typeparam name="TProp"></typeparam>
        /// <param name="self"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string GetPropName<TObj, TProp>(this TObj self, Expression<System.Func<TObj, TProp>> e)
            where TObj : BaseNotifyPropertyChanged
        {
            // Only a direct member access works here: app => app.Volume gives "Volume". Any other
            // lambda body throws InvalidCastException.
            return ((MemberExpression)e.Body).Member.Name;
        }
    }
}
