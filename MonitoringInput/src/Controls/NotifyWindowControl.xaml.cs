/*
 * Provides a notification panel whose title, content and user-close flag are pushed into a view
 * model kept in the control's resources. The view model's close command asks the control to raise
 * CloseRequested. The view model learns its owning control only once the control has loaded, so
 * the close command depends on Loaded having run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Contracts;
using Shared.Base;
using Shared.Command;

namespace MonitoringInput.Controls
{
    /// <summary>
    /// Interaction logic for NotifyWindowControl.xaml
    /// </summary>
    public partial class NotifyWindowControl : UserControl, INotifyWindow
    {
        public NotifyWindowViewModel ViewModel
        {
            get
            {
                // The view model is looked up in resources on each access rather than stored in a
                // field.
                return FindResource("viewModel") as NotifyWindowViewModel;
            }
        }

        public NotifyWindowControl()
        {
            InitializeComponent();
            Loaded += NotifyWindowControl_Loaded;
        }

        void NotifyWindowControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Owner = this;
            // Unsubscribing means the owner is assigned only once, even if the control is loaded
            // again.
            Loaded -= NotifyWindowControl_Loaded;
        }

        public bool CanUserClose
        {
            get { return (bool)GetValue(CanUserCloseProperty); }
            // Only assignments made through this wrapper forward the value to the view model. A
            // direct SetValue on the dependency property, as a binding does, skips this
            // forwarding. Title and Content follow the same rule.
            set
            {
                SetValue(CanUserCloseProperty, value);
                if (ViewModel != null)
                    ViewModel.CanUserClose = CanUserClose;
            }
        }

        /// <summary>
        /// The dependency property defaults to true.
        /// </summary>
        public static readonly DependencyProperty CanUserCloseProperty = DependencyProperty.Register("CanUserClose", typeof(bool), typeof(NotifyWindowControl), new PropertyMetadata(true));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
                if (ViewModel != null)
                    ViewModel.Title = Title;
            }
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(NotifyWindowControl));

        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set
            {
                SetValue(ContentProperty, value);
                if (ViewModel != null)
                    ViewModel.Content = Content;
            }
        }

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(NotifyWindowControl));

        #region INotifyWindow Members

        public event EventHandler CloseRequested;

        /// <summary>
        /// The event is raised with null event args. When nothing is subscribed, the call does
        /// nothing.
        /// </summary>
        public void RaiseCloseRequested(object sender)
        {
            if (CloseRequested != null)
                CloseRequested(sender, null);
        }
        #endregion

    }
    /// <summary>
    /// Holds the bindable state for the panel. Each setter raises PropertyChanged, even when the
    /// new value equals the old one.
    /// </summary>
    public class NotifyWindowViewModel : BasePropertyChanged
    {
        public NotifyWindowViewModel()
        {
            CloseCommand = new DelegateCommand(onCloseCommand);
        }

        public NotifyWindowControl Owner { get; set; }

        private bool _canUserClose;
        public bool CanUserClose
        {
            get
            {
                return _canUserClose;
            }
            set
            {
                _canUserClose = value;
                RaisePropertyChanged("CanUserClose");
            }
        }

        public string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private object _content;
        public object Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                RaisePropertyChanged("Content");
            }
        }
        
        public DelegateCommand CloseCommand { get; set; }

        public void onCloseCommand(object data)
        {
            // The owning control is passed as the sender, so handlers of CloseRequested receive
            // the control itself.
            Owner.RaiseCloseRequested(Owner);
        }
    }
}
