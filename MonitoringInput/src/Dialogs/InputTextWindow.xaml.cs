/*
 * Modal text-input dialog. The static InputText builds the window and its view model, shows it
 * over the given owner and returns the entered text. It returns null when the dialog is cancelled
 * or closed without OK. The view model is the window's DataContext.
 */
namespace MonitoringInput.Dialogs {
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Converter;
    using System.Windows.Controls.Primitives;

    #endregion

    /// <summary>
    /// Interaction logic for InputTextWindow.xaml
    /// </summary>
    public partial class InputTextWindow : Window {

        #region Dependency Properties

        public InputTextViewModel ViewModel {
            get { return this.DataContext as InputTextViewModel; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from InputText.
        /// </summary>
        private InputTextWindow() {
            this.InitializeComponent();
        }

        #endregion

        #region Protected

        protected override void OnClosed(EventArgs e) {
            // Closing from the title bar bypasses both commands, so this returns null as Cancel
            // does.
            if (!ViewModel.IsOk)
                ViewModel.Text = null;
        }

        #endregion

        #region Public
        
        public static string InputText(Window owner, string title) {
            // The public overload holds __locker while calling the private one, which takes it
            // again; C# locks are re-entrant on one thread, so this does not deadlock.
            lock (__locker) {
                // Создание окна и ViewModel
                InputTextWindow win = new InputTextWindow();
                InputTextViewModel viewModel = new InputTextViewModel(win) { Title = title };
                return InputText(owner, win, viewModel);
            }
        }

        #endregion

        #region Private

        static object __locker = new object();

        private static string InputText(Window owner, InputTextWindow win, InputTextViewModel viewModel) {
            lock (__locker) {
                // Конфигурация окна
                win.Owner = owner;
                win.ViewModel = viewModel;

                // Запуск окна
                win.ShowDialog();

                // ShowDialog blocks until the window closes, so Text already reflects OK, Cancel
                // or OnClosed.
                return viewModel.Text;
            }
        }

        #endregion
    }
}
