/*
 * Static events that let any part of the program announce a selected or unselected tree member by
 * Guid, an exception, or a text message, without holding a reference to the listeners. Each Raise
 * method wraps its value in Event.TEventArgs and calls the matching event with the given sender.
 * If nothing is subscribed, the call does nothing. Because the events are static, a subscriber
 * stays referenced until it unsubscribes.
 */
using System;

namespace Shared
{
    /// <summary>
    /// Help class for event management.
    /// </summary>
    public class AlertManager
    {
        #region Extrenal events

        public static event EventHandler<Event.TEventArgs<Guid>> TreeItemMemberSelected;

        public static void RaiseTreeItemMemberSelected(object sender, Guid id)
        {
            if (TreeItemMemberSelected != null)
                TreeItemMemberSelected(sender, new Event.TEventArgs<Guid>(id));
        }

        public static event EventHandler<Event.TEventArgs<Guid>> TreeItemMemberUnSelected;

        public static void RaiseTreeItemMemberUnSelected(object sender, Guid id)
        {
            if (TreeItemMemberUnSelected != null)
                TreeItemMemberUnSelected(sender, new Event.TEventArgs<Guid>(id));
        }

        /// <summary>
        /// Exception event.
        /// </summary>
        public static event EventHandler<Event.TEventArgs<Exception>> ExternalException;
        
        /// <summary>
        /// Trigger event if specified.
        /// </summary>
        /// <param name="sender">Owner of event.</param>
        /// <param name="ex">An exception</param>
        public static void RaiseExternalException(object sender, Exception ex)
        {
            // The exception is only handed to subscribers and is never thrown here, so with no
            // handler attached it is dropped.
            if (ExternalException != null)
                ExternalException(sender, new Event.TEventArgs<Exception>(ex));
        }

        public static event EventHandler<Event.TEventArgs<string>> ExternalMessage;

        public static void RaiseExternalMessage(object sender, string message)
        {
            if (ExternalMessage != null)
                ExternalMessage(sender, new Event.TEventArgs<string>(message));
        }

        #endregion
    }
}
