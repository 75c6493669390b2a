/*
 * Page of the template wizard that, whenever its visibility changes, asks the WizardViewModel in
 * its DataContext to propose a default file name as long as the template has no DownloadFileName
 * yet.
 */
using System.Windows.Controls;

namespace MonitoringInput.Wizard.DistributeTemplate.Forms
{
    /// <summary>
    /// Логика взаимодействия для DownloadFileUC.xaml
    /// </summary>
    public partial class DownloadFileUC : UserControl
    {
        public DownloadFileUC()
        {
            InitializeComponent();

            this.IsVisibleChanged += DownloadFileUC_IsVisibleChanged;
        }

        private void DownloadFileUC_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as WizardViewModel;
            var t = vm.MTemplate;

            if (string.IsNullOrEmpty(t.DownloadFileName)) vm.CreateTemplateFileName();
        }
    }
}
