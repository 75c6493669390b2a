/*
 * Declares a keyed contract that raises check state changes with event arguments carrying a
 * nullable value.
 */
using System;

namespace Contracts
{
    public class BoolEventArgs : EventArgs
    {
        /// <summary>
        /// Stays null when built with the parameterless constructor.
        /// </summary>
        public bool? IsChecked { get; set; }

        public BoolEventArgs()
        {

        }

        public BoolEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }
    }

    public interface ICheckableContent
    {
        string Key { get; set; }
        bool CheckState { get; }
        event System.EventHandler<BoolEventArgs> CheckedChanged;
    }
}
