using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Dialogs
{
    /// <summary>
    /// The program's message box. Without a file it is the system MessageBox; with the path of a
    /// file that the user must send on, its own window also offers to open the file's folder with
    /// the file selected.
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        private static readonly Dictionary<MessageBoxResult, string> __captions = new Dictionary<MessageBoxResult, string>
        {
            { MessageBoxResult.OK, "OK" }, { MessageBoxResult.Cancel, "Отмена" },
            { MessageBoxResult.Yes, "Да" }, { MessageBoxResult.No, "Нет" }
        };

        private string _fileName;
        private MessageBoxResult _result;

        private MessageBoxWindow()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image,
            MessageBoxResult defaultResult = MessageBoxResult.None, string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
                return owner != null ? MessageBox.Show(owner, text, caption, button, image, defaultResult)
                    : MessageBox.Show(text, caption, button, image, defaultResult);

            MessageBoxWindow win = new MessageBoxWindow { Owner = owner, Title = caption, _fileName = fileName };
            win.tbText.Text = text;
            MessageBoxResult[] results = button == MessageBoxButton.OK ? new[] { MessageBoxResult.OK }
                : button == MessageBoxButton.OKCancel ? new[] { MessageBoxResult.OK, MessageBoxResult.Cancel }
                : button == MessageBoxButton.YesNo ? new[] { MessageBoxResult.Yes, MessageBoxResult.No }
                : new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
            // Closed by its title bar, the window answers OK when that is the only button, else Cancel.
            win._result = button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            foreach (MessageBoxResult result in results)
            {
                Button b = new Button
                {
                    Content = __captions[result], Tag = result, Width = 80, Margin = new Thickness(5, 0, 0, 0),
                    IsDefault = result == defaultResult || (defaultResult == MessageBoxResult.None && result == results[0]),
                    IsCancel = result == MessageBoxResult.Cancel
                };
                b.Click += win.button_Click;
                win.spButtons.Children.Add(b);
            }
            win.ShowDialog();
            return win._result;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            _result = (MessageBoxResult)((Button)sender).Tag;
            Close();
        }

        /// <summary>
        /// Explorer opens the file's folder with the file selected, ready to be attached to a mail.
        /// </summary>
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", string.Format("/select,\"{0}\"", _fileName));
        }
    }
}
