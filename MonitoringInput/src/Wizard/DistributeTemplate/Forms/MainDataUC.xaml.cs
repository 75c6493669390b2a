using System.Windows.Controls;


namespace MonitoringInput.Wizard.DistributeTemplate.Forms
{
    /// <summary>
    /// Логика взаимодействия для MainDataUC.xaml
    /// </summary>
    public partial class MainDataUC : UserControl
    {
        /// <summary>
        /// First wizard page. The view model copies Code into the template when leaving it.
        /// </summary>
        public MainDataUC()
        {
            InitializeComponent();
        }
    }
}
