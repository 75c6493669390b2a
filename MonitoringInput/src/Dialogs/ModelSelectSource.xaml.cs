/*
 * Dialog for choosing a .mrpt template, an interval and a sheet from it, two flags and row and
 * column offsets. The caller reads the choices from the public fields after the window closes.
 * Select loads the template into Model and fills the combo boxes; OK copies the choices into the
 * fields; Cancel resets Model and the flags.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ReportData;
using Utils;
using MonitoringInput.Wrappers;
using MonitoringInput.ExternalData;

namespace MonitoringInput.Dialogs {
    /// <summary>
    /// Логика взаимодействия для ModelSelectSource.xaml
    /// </summary>
    public partial class ModelSelectSource : Window {

        #region Members
        public ModelObj Model;
        public Interval Interval;
        public string SheetName;
        public bool Excess;
        public bool Increment;
        public int Delta_Row;
        public int Delta_Col;

        #endregion

        #region Constructors

        public ModelSelectSource() {
            this.InitializeComponent();
        }
        #endregion

        #region Private

        private void Button_Select_Click(object sender, RoutedEventArgs e) {
            // Searches every subfolder of the template folder for .mrpt files.
            OpenFileData data = OpenFileWindow.Show(this.Owner, ConfigHelper.TemplateFolder, new string[] { ".mrpt" },
            SearchOption.AllDirectories, "Выбор шаблона", OpenFileViewTypeEnum.Template, false);

            if (data != null) {
                this.Model = new ModelObj(data.Wrapper.FullFileName);
                TB_Name.Text = this.Model.Models_Name;
                CB_Intervals.ItemsSource = this.Model.Intervals;
                // The first item is pre-selected so that OK has a selection whenever the list is
                // non-empty.
                if(this.Model.Intervals.Count > 0) CB_Intervals.SelectedIndex = 0;
                CB_Sheet.ItemsSource = this.Model.Models;
                if (this.Model.Models.Count > 0) CB_Sheet.SelectedIndex = 0;
            }
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e) {
            // With RB checked, OK does nothing until a sheet is selected and the window stays
            // open; with it unchecked, Model is cleared so no template is returned.
            if (RB.IsChecked == true) {
                if (CB_Sheet.SelectedItem == null) return;
                this.Interval = (Interval)CB_Intervals.SelectedItem;
                this.SheetName = ((Model)CB_Sheet.SelectedItem).SheetName;
            }
            else this.Model = null;

            this.Excess = CB_Excess.IsChecked == true;
            this.Increment = CB_Increment.IsChecked == true;
            this.Delta_Row = TB_Row.Text.ToInt();
            this.Delta_Col = TB_Col.Text.ToInt();
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) {
            // Cancel resets only Model and the two flags; Interval, SheetName and the offsets keep
            // their earlier values.
            this.Excess = false;
            this.Increment = false;
            this.Model = null;
            Close();
        }


        #endregion
    }
}
