using System;

namespace Shared.Event
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    public class TEventArgs<T> : EventArgs
    {
        public T Data { get; private set; }

        public TEventArgs(T data)
        {
            Data = data;
        }
    }
}
