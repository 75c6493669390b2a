using System.Windows;

namespace Monitoring.Common.Dialogs
{
    /// <summary>
    /// The comment of a report cell. Value is the text confirmed with OK (empty removes the
    /// comment); closing any other way keeps the text the dialog was opened with.
    /// </summary>
    public partial class AddComment : Window
    {
        public string Value { get; private set; }

        public AddComment(string comment)
        {
            InitializeComponent();
            Value = comment;
            tbComment.Text = comment;
            tbComment.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Value = tbComment.Text.Trim();
            DialogResult = true;
        }
    }
}
