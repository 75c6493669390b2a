/*
 * Wizard window whose ViewModel property is a typed view of DataContext, returning null when
 * DataContext holds any other type; the view model closes it on finish, cancel or when no
 * templates exist.
 */
using System.Windows;

namespace MonitoringInput.Wizard.NewReportWizard
{
    /// <summary>
    /// Логика взаимодействия для NewReportWizardWindow.xaml
    /// </summary>
    public partial class NewReportWizardWindow : Window
    {
        public NewReportWizardViewModel ViewModel
        {
            get { return DataContext as NewReportWizardViewModel; }
            set { DataContext = value; }
        }

        public NewReportWizardWindow()
        {
            InitializeComponent();
        }
    }
}
