/*
 * Window hosting the template wizard: its ViewModel property reads and writes DataContext as a
 * WizardViewModel, and closing the window disposes that view model to unhook it from its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.Wizard.DistributeTemplate
{
    /// <summary>
    /// Логика взаимодействия для WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : Window
    {
        public WizardViewModel ViewModel
        {
            get
            {
                return this.DataContext as WizardViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public WizardWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            ViewModel.Dispose();
        }
    }

}
