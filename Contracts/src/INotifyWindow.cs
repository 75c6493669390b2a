/*
 * Declares a contract with one event that an implementer raises to request closing.
 */
using System;

namespace Contracts
{
    public interface INotifyWindow
    {
        event EventHandler CloseRequested;
    }
}
