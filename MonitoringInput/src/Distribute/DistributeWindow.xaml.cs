/*
 * Window for the distribution dialog that exposes its DataContext as a typed ViewModel property.
 * The getter yields null when DataContext is unset or holds another type.
 */
#region

using System.Windows;
using System.Windows.Controls;
using MonitoringInput.Distribute;
#endregion

namespace MonitoringInput.Distribute
{
	/// <summary>
	/// Interaction logic for DistributeWindow.xaml
	/// </summary>
    public partial class DistributeWindow : Window
    {
        #region Свойства

        public DistributeViewModel ViewModel
        {
            get { return DataContext as DistributeViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Конструктор

        public DistributeWindow()
        {
            InitializeComponent();
        }

        #endregion

    }
}
