using System.ComponentModel;

namespace Shared.Base
{
    /// <summary>
    /// Base class of the objects that notify their views of changed properties.
    /// </summary>
    public abstract class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for every given name, in order.
        /// </summary>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler == null || propertyNames == null)
                return;

            foreach (var name in propertyNames)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
