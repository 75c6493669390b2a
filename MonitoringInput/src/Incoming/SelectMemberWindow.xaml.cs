/*
 * Window for picking a member; its view model lives in DataContext. When the lbMembers list box
 * gains focus with at least one item, its first item becomes the selected member, which enables
 * OK.
 */
using System.Windows;
using System.Windows.Controls;
using MonitoringInput.Distribute;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// Interaction logic for SelectMemberWindow.xaml
    /// </summary>
    public partial class SelectMemberWindow : Window
    {
        public SelectMemberWindow()
        {
            InitializeComponent();
            
        }

        public SelectMemberViewModel ViewModel
        {
            get { return this.DataContext as SelectMemberViewModel; }
            set { this.DataContext = value; }
        }

        private void ListBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (lbMembers.Items.Count == 0)
                return;
            ViewModel.SelectedMember = lbMembers.Items[0] as Member;
            e.Handled = true;
        }
    }
}
