/*
 * Shows every saved response that matches one report cell and opens the selected one in a separate
 * window. The constructor stores the report, the cell and a header flag, fills the row, column and
 * value boxes, and binds the list to GetSourse. GetSourse chooses which reports to search: the
 * window's own report for a header user, otherwise every loaded child's report. AddResponce then
 * looks up the same sheet and cell in each report and scans the sent responses in Storage for
 * entries that match it. VisibilityConverter turns a bool into a Visibility, with a parameter that
 * can invert it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using ReportData;
using LocalStorage;

namespace MonitoringInput.ChildResponce
{
    /// <summary>
    /// Interaction logic for ChildResponceViewer.xaml
    /// </summary>
    public partial class ChildResponceViewer : Window
    {
        private ReportObj ReportObj;
        private Cell Cell;
        private bool IsHeaderUser;

        public ChildResponceViewer(ReportObj _reportObj, Cell _cell, bool _isHeaderUser)
        {
            ReportObj = _reportObj;
            Cell = _cell;
            IsHeaderUser = _isHeaderUser;
            // InitializeComponent must run before the TB_ and LV_ controls are touched, because
            // those named controls only exist after it.
            InitializeComponent();
            TB_Row.Text = Cell.Row.ToString();
            TB_Column.Text = Cell.Column.ToString();
            TB_Value.Text = Cell.Value;
            LV_Responce.ItemsSource = GetSourse();
        }
        private System.Collections.IEnumerable GetSourse()
        {
            // The list stays empty when no report matches, so the view then shows no rows and no
            // error.
            List<Converter.Data.PwdResponse> Responce = new List<Converter.Data.PwdResponse>();
            if (IsHeaderUser)
                AddResponce(Responce, ReportObj);
            else
                foreach (Child child in ReportObj.Children.Where(o => o.IsLoad))
                    AddResponce(Responce, child.ReportObj);
            
            return Responce;
        }

        /// <summary>
        /// Matches go by position, not by object: the cell's owner is cast to Model, and its sheet
        /// name and the cell's row and column are used to find the same cell in the given report.
        /// If either lookup fails, nothing is added.
        /// </summary>
        private void AddResponce(List<Converter.Data.PwdResponse> _responce, ReportObj _reportObj)
        {
            Model model = _reportObj.Models.FirstOrDefault(o => o.SheetName == ((Model)Cell.owner).SheetName);
            if (model != null)
            {
                Cell cell = model.Cells.FirstOrDefault(o => o.Row == Cell.Row && o.Column == Cell.Column);
                if (cell != null)
                {
                    foreach (Converter.Data.PwdResponse savedPwd in Storage.Instance.PwdResponses.Send)
                    {
                        // Every test must pass. The ids are crossed: the report's sender must be
                        // the response's IdTo and its receiver the IdFrom. Year and cell value are
                        // compared as strings, and a saved value of null never matches.
                        if (_reportObj.Models_GUID_Template.Equals(savedPwd.IdTemplate))
                            if (_reportObj.SendingData_Sender_Id.Equals(savedPwd.IdTo))
                                if (_reportObj.SendingData_Receiver_Id.Equals(savedPwd.IdFrom))
                                    if (_reportObj.Properties_Year == savedPwd.Year.ToString())
                                        if (savedPwd.Cell.Row == cell.Row)
                                            if (savedPwd.Cell.Col == cell.Column)
                                                if (savedPwd.Cell.Value != null && savedPwd.Cell.Value.ToString() == cell.Value)
                                                {
                                                    Interval repInterval = _reportObj.Interval;
                                                    Converter.ExcelConvert.Interval savedInterval = savedPwd.Interval;
                                                    // Start.First and End.First are compared with Day,
                                                    // and Second with Month. For example, an interval
                                                    // starting on 1 March only matches when First is 1
                                                    // and Second is 3.
                                                    if (
                                                        repInterval.Key.ToString() == savedInterval.Key
                                                        && repInterval.PrevKey.ToString() == savedInterval.PrevKey
                                                        && repInterval.Name == savedInterval.Name
                                                        && repInterval.Start.First == savedInterval.Start.Day
                                                        && repInterval.Start.Second == savedInterval.Start.Month
                                                        && repInterval.End.First == savedInterval.End.Day
                                                        && repInterval.End.Second == savedInterval.End.Month
                                                       )
                                                        _responce.Add(savedPwd);
                                                }
                    }
                }
            }
        }

        private void LV_Responce_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selected item is cast straight to PwdResponse, because the list is only ever
            // bound to PwdResponse objects.
            Converter.Data.PwdResponse pwdResponse = (Converter.Data.PwdResponse)((ListView)sender).SelectedItem;
            var wn = new Incoming.ResponseViewWindow();
            wn.ViewModel = new Incoming.ResponseViewViewModel(wn, pwdResponse, false, true);
            // Setting Owner before ShowDialog keeps the modal response window tied to this viewer.
            wn.Owner = this;
            wn.ShowDialog();
        }
    }
    public sealed class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Anything that is not a bool gives Collapsed. A parameter of "1" inverts the result: true
        /// with "1" gives Collapsed, and true with no parameter gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                if (parameter != null && parameter.ToString() == "1")
                {
                    if ((bool)value)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
                else
                {
                    if ((bool)value)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
