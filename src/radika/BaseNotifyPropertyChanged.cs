using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace radika
{
    /// <summary>
    /// プロパティの変更を名前をラムダ式で指定して通知する基底クラスです。
    /// </summary>
    public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティの変更を通知します。OnPropertyChanged(this, x => x.Name) で "Name" が通知されます。
        /// </summary>
        protected void OnPropertyChanged<TObj, TProp>(TObj self, Expression<Func<TObj, TProp>> e)
            where TObj : BaseNotifyPropertyChanged
        {
            // A local copy, so that an unsubscribe on another thread between the check and the
            // call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                // The sender is always this; self only supplies the type for the name lookup.
                handler(this, new PropertyChangedEventArgs(self.GetPropName(e)));
            }
        }
    }
}
