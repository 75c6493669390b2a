using System.Windows.Controls;

namespace MonitoringInput.Wizard.SettingsWizard.Forms
{
    /// <summary>
    /// Логика взаимодействия для UpLevelUC.xaml
    /// </summary>
    public partial class UpLevelUC : UserControl
    {
        /// <summary>
        /// Last page: the superior organisation; Next saves.
        /// </summary>
        public UpLevelUC()
        {
            InitializeComponent();
        }
    }
}
