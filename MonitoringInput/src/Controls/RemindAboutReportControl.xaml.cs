/*
 * Implements a reminder panel that shows an icon, a message and an optional check box, and reports
 * changes to the check box through CheckedChanged. Each property wrapper stores its dependency
 * property and then writes the value straight into the matching named element, so only assignments
 * made through the wrappers update the display. Checking or unchecking the box raises
 * CheckedChanged with the current state, and CheckState reads the box directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Contracts;

namespace MonitoringInput.Controls
{
    /// <summary>
    /// Interaction logic for RemindAboutReportControl.xaml
    /// </summary>
    public partial class RemindAboutReportControl : UserControl, ICheckableContent
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(MessageBoxImage), typeof(RemindAboutReportControl), new PropertyMetadata(MessageBoxImage.None));
        /// <summary>
        /// None maps to null, so choosing it clears the image. Hand and Stop share Error's value,
        /// Exclamation shares Warning's, and Asterisk shares Information's, so every
        /// MessageBoxImage value finds a key here.
        /// </summary>
        Dictionary<MessageBoxImage, BitmapImage> _icons = new Dictionary<MessageBoxImage, BitmapImage>()
        {
            {MessageBoxImage.None, null},
            {MessageBoxImage.Error, new BitmapImage(new Uri("/MonitoringInput;component/Images/Error48.png", UriKind.RelativeOrAbsolute))},
            {MessageBoxImage.Warning, new BitmapImage(new Uri("/MonitoringInput;component/Images/Warning48.png", UriKind.RelativeOrAbsolute))},
            {MessageBoxImage.Information, new BitmapImage(new Uri("/MonitoringInput;component/Images/Information48.png", UriKind.RelativeOrAbsolute))},
            {MessageBoxImage.Question, new BitmapImage(new Uri("/MonitoringInput;component/Images/Question48.png", UriKind.RelativeOrAbsolute))}
        };

        public MessageBoxImage Image
        {
            get { return (MessageBoxImage)GetValue(ImageProperty); }
            set
            {
                SetValue(ImageProperty, value);
                // The getter is read back after SetValue, so the icon reflects the value that was
                // actually stored.
                img.Source = _icons[Image];
            }
        }

        public static readonly DependencyProperty MainTextProperty = DependencyProperty.Register("MainText", typeof(string), typeof(RemindAboutReportControl));

        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set
            {
                SetValue(MainTextProperty, value);
                tbMain.Text = MainText;
            }
        }

        /// <summary>
        /// The dependency property defaults to false, but the check box's actual visibility only
        /// changes when this setter runs.
        /// </summary>
        public static readonly DependencyProperty IsCheckBoxVisisbleProperty = DependencyProperty.Register("IsCheckBoxVisisble", typeof(bool), typeof(RemindAboutReportControl), new PropertyMetadata(false));

        public bool IsCheckBoxVisisble
        {
            get { return (bool)GetValue(IsCheckBoxVisisbleProperty); }
            set
            {
                SetValue(IsCheckBoxVisisbleProperty, value);
                chbRemindAgain.Visibility = IsCheckBoxVisisble ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty CheckBoxTextProperty = DependencyProperty.Register("CheckBoxText", typeof(string), typeof(RemindAboutReportControl));
        public string CheckBoxText
        {
            get { return (string)GetValue(CheckBoxTextProperty); }
            set
            {
                SetValue(CheckBoxTextProperty, value);
                chbRemindAgain.Content = CheckBoxText;
            }
        }
        public RemindAboutReportControl()
        {
            InitializeComponent();
            // Both handlers report the same CheckState, so subscribers get one event for each
            // change in either direction.
            chbRemindAgain.Checked += new RoutedEventHandler(chbRemindAgain_Checked);
            chbRemindAgain.Unchecked += new RoutedEventHandler(chbRemindAgain_Unchecked);
        }



        private void raiseCheckedChanged(bool state)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, new BoolEventArgs(state));
        }

        void chbRemindAgain_Unchecked(object sender, RoutedEventArgs e)
        {
            raiseCheckedChanged(CheckState);
        }

        void chbRemindAgain_Checked(object sender, RoutedEventArgs e)
        {
            raiseCheckedChanged(CheckState);
        }

        #region ICheckableContent Members

        public string Key { get; set; }

        public event EventHandler<BoolEventArgs> CheckedChanged;
        public void RaiseCheckedChanged(bool state)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, new BoolEventArgs(chbRemindAgain.IsChecked));
        }
        public bool CheckState
        {
            // An indeterminate (null) IsChecked counts as unchecked.
            get { return chbRemindAgain.IsChecked == true; }
        }
        #endregion
    }
}
