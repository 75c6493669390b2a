using System.Windows.Controls;

namespace MonitoringInput.Wizard.SettingsWizard.Forms
{
    /// <summary>
    /// Логика взаимодействия для ResponsibleUC.xaml
    /// </summary>
    public partial class ResponsibleUC : UserControl
    {
        /// <summary>
        /// Second page: the responsible person and the contacts.
        /// </summary>
        public ResponsibleUC()
        {
            InitializeComponent();
        }
    }
}
