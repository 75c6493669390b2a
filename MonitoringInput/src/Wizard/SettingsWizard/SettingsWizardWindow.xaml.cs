using System.Windows;

namespace MonitoringInput.Wizard.SettingsWizard
{
    /// <summary>
    /// Логика взаимодействия для SettingsWizardWindow.xaml
    /// </summary>
    public partial class SettingsWizardWindow : Window
    {
        /// <summary>
        /// The view model is the DataContext.
        /// </summary>
        public SettingsWizardViewModel ViewModel
        {
            get
            {
                return this.DataContext as SettingsWizardViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public SettingsWizardWindow()
        {
            InitializeComponent();
        }
    }
}
