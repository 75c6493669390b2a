/*
 * Code-behind for the period edit window: it builds its components and exposes DataContext typed
 * as the period edit view model.
 */
#region Usings

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

#endregion

namespace MonitoringInput.TemplateEdit
{
    /// <summary>
    /// Interaction logic for TemplateEditPeriodWindow.xaml
    /// </summary>
    public partial class TemplateEditPeriodWindow : Window
    {
        #region Свойства
        public TemplateEditPeriodViewModel ViewModel
        {
            // Returns null when DataContext holds anything other than that view model.
            get { return DataContext as TemplateEditPeriodViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Конструктор

        public TemplateEditPeriodWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
