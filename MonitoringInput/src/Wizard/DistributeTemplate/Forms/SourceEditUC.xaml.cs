using System.Windows.Controls;

namespace MonitoringInput.Wizard.DistributeTemplate.Forms
{
    /// <summary>
    /// Логика взаимодействия для SourceEditUC.xaml
    /// </summary>
    public partial class SourceEditUC : UserControl
    {
        /// <summary>
        /// Shown only when the template has sources. It edits SelectedSource.
        /// </summary>
        public SourceEditUC()
        {
            InitializeComponent();
        }
    }
}
