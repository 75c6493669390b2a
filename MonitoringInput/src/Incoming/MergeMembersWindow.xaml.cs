/*
 * Code-behind for a window whose ViewModel property is a typed view over DataContext, which the
 * window itself never assigns.
 */
namespace MonitoringInput.Incoming
{
    using System.Windows;
    using Shared.Base;
    using System.Windows.Controls;
    using Shared;
    using Converter;
    using Shared.Command;


    public partial class MergeMembersWindow : Window
    {
        public MergeMembersViewModel ViewModel {
            // The as cast yields null when DataContext is unset or holds another type.
            get { return DataContext as MergeMembersViewModel; }
            set { DataContext = value; }
        }

        public MergeMembersWindow()
        {
            InitializeComponent();
        }
    }
}
