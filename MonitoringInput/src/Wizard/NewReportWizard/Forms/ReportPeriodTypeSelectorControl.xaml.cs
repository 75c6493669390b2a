/*
 * Code-behind for the first wizard page, only loading XAML; the view model skips this page when
 * exactly one report period type exists.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Wizard.NewReportWizard.Forms
{
    /// <summary>
    /// Логика взаимодействия для ReportPeriodTypeSelectorControl.xaml
    /// </summary>
    public partial class ReportPeriodTypeSelectorControl : UserControl
    {
        public ReportPeriodTypeSelectorControl()
        {
            InitializeComponent();
        }
    }
}
