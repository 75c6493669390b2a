/*
 * Holds a value of T and raises PropertyChanged for "Data" on every assignment, including the one
 * in the constructor, even when the value does not change.
 */
using Shared.Base;

namespace Shared.Base
{
    public abstract class BaseWrapper<T> : BasePropertyChanged
    {
        private T _data;
        public T Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        protected BaseWrapper(T data)
        {
            Data = data;
        }
    }
}
