/*
 * Code-behind for the last wizard page, only loading XAML; Next reads "Готово" here and closes the
 * wizard with the selected template.
 */
using MonitoringInput.ExternalData;
using MonitoringInput.Wrappers;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Wizard.NewReportWizard.Forms
{
    /// <summary>
    /// Логика взаимодействия для TemplateSelectorControl.xaml
    /// </summary>
    public partial class TemplateSelectorControl : UserControl
    {
        public TemplateSelectorControl()
        {
            InitializeComponent();
        }
    }
}
