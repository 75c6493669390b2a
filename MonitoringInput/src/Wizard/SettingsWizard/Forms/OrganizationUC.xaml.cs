using System.Windows.Controls;

namespace MonitoringInput.Wizard.SettingsWizard.Forms
{
    /// <summary>
    /// Логика взаимодействия для OrganizationUC.xaml
    /// </summary>
    public partial class OrganizationUC : UserControl
    {
        /// <summary>
        /// First page: the own organisation, its level and flags.
        /// </summary>
        public OrganizationUC()
        {
            InitializeComponent();
        }
    }
}
