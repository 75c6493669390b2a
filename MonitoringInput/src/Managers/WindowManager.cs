/*
 * Keeps one shared manager over a single WPF Panel and hosts user controls as the panel's
 * children. CreateInstance builds the manager once under a lock and must be called before Instance
 * returns anything but null. Later calls return the first manager and ignore their panel argument.
 * Controls that implement INotifyWindow are taken off the panel when they raise CloseRequested.
 */
using Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MonitoringInput.Managers
{
    public class WindowManager
    {
        private static object __locker = new object();
        private static WindowManager __instance;
        private Panel _panel;

        public static WindowManager Instance
        {
            get { return WindowManager.__instance; }
        }

        public static WindowManager CreateInstance(Panel panel)
        {
            lock (WindowManager.__locker)
            {
                if (WindowManager.__instance == null)
                    WindowManager.__instance = new WindowManager(panel);

                return WindowManager.__instance;
            }
        }


        public IEnumerable<UserControl> Items
        {
            get
            {
                List<UserControl> list = new List<UserControl>();
                // The result is a snapshot list, so callers can iterate over it while controls are
                // added or removed. The cast in this loop requires every panel child to be a
                // UserControl and throws InvalidCastException otherwise.
                foreach (UserControl item in _panel.Children)
                    list.Add(item);
                return list;
            }
        }


        private WindowManager(Panel panel)
        {
            _panel = panel;

        }

        public void Add(UserControl control)
        {
            _panel.Children.Add(control);
            INotifyWindow notify = control as INotifyWindow;
            if (notify != null)
                notify.CloseRequested += new EventHandler(WindowManager_CloseRequested);
        }

        public void Remove(UserControl control)
        {
            if (_panel.Children.Contains(control))
                _panel.Children.Remove(control);
        }

        private void WindowManager_CloseRequested(object sender, EventArgs e)
        {
            // The handler is detached first, so a control that is added again later is not
            // subscribed twice. Removing with a new delegate works because delegates compare equal
            // by target and method.
            INotifyWindow notify = sender as INotifyWindow;
            if (notify != null)
                notify.CloseRequested -= new EventHandler(WindowManager_CloseRequested);
            UserControl uc = sender as UserControl;
            if (uc != null)
            {
                if (_panel.Children.Contains(uc))
                    _panel.Children.Remove(uc);
            }
        }
    }
}
