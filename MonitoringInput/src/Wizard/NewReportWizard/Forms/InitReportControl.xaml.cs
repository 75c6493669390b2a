/*
 * Code-behind for the second wizard page; it only loads XAML, and Next here needs at least one
 * found template.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Wizard.NewReportWizard.Forms
{
    /// <summary>
    /// Логика взаимодействия для InitReportControl.xaml
    /// </summary>
    public partial class InitReportControl : UserControl
    {
        public InitReportControl()
        {
            InitializeComponent();
        }
    }
}
