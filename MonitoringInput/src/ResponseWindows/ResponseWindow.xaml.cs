/*
 * Code-behind for the phone response window: ViewModel reads and writes DataContext as a
 * ResponseViewModel. The row, column and value text boxes select all their text on focus, so
 * typing replaces the old entry.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.ResponseWindows
{
    /// <summary>
    /// Логика взаимодействия для ResponseWindow.xaml
    /// </summary>
    public partial class ResponseWindow : Window
    {
        public ResponseWindow()
        {
            InitializeComponent();
        }

        public ResponseViewModel ViewModel
        {
            get { return DataContext as ResponseViewModel; }
            set { DataContext = value; }
        }

        private void tbRow_GotFocus(object sender, RoutedEventArgs e)
        {
            selectText(tbRow);
        }

        private void tbCol_GotFocus(object sender, RoutedEventArgs e)
        {
            selectText(tbCol);
        }

        private void selectText(TextBox tb)
        {
            // A selection from 0 to the text length covers the whole content; an empty box gives a
            // zero-length selection.
            tb.SelectionStart = 0;
            tb.SelectionLength = tb.Text.Length;
        }

        private void tbValue_GotFocus(object sender, RoutedEventArgs e)
        {
            selectText(tbValue);
        }
    }
}
