/*
 * Window for the tree change description dialog. ViewModel exposes DataContext cast to the
 * dialog's view model, and the getter returns null for any other DataContext.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace MonitoringInput.Distribute
{
    /// <summary>
    /// Interaction logic for TreeChangeDescriptionWindow.xaml
    /// </summary>
    public partial class TreeChangeDescriptionWindow : Window
    {
        #region Свойства

        public TreeChangeDescriptionViewModel ViewModel
        {
            get { return DataContext as TreeChangeDescriptionViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Конструктор

        public TreeChangeDescriptionWindow()
        {
            InitializeComponent();
        }
        #endregion

    }
}
