/*
 * Supplies the report window with its helper types. There are WPF value converters that turn a
 * bound report item or value into an image, a column width, a brush or digit-grouped text. There
 * is a holder for a cell's formula tooltip, a parser that splits CONCATENATE and PASTE formulas
 * into operands, and the set of routed UI commands. The converters keep no state: Convert inspects
 * the bound value and returns a new result or falls back to null or the input. Only ValueConverter
 * has a real ConvertBack; the others return the value unchanged.
 */
using System;
using System.Windows.Threading;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Office.Interop.Excel;
using ReportData;
using Shared;
using Utils;
using Wintellect.PowerCollections;
using LocalStorage;
using System.Xml.Linq;
using System.Reflection.Emit;
using System.Windows.Controls.Primitives;
using EAN13Lib;
using Microsoft.Office.Core;
using Contracts;

namespace MonitoringInput
{
    public partial class ReportWindow : System.Windows.Window
    {
    }

    #region public class Tool_Tip

    /// <summary>
    /// Pairs a cell position (i, j) with its formula text and the tooltip text to show for it; the
    /// constructor stores the four arguments as given.
    /// </summary>
    public class Tool_Tip
    {
        public int i, j;
        public string formula;
        public string tool_tip;

        public Tool_Tip(int _i, int _j, string _formula, string _toop_tip)
        {
            i = _i;
            j = _j;
            formula = _formula;
            tool_tip = _toop_tip;
        }
    }

    #endregion

    #region public class Bind

    /// <summary>
    /// Splits a cell formula of the form =CONCATENATE(...) or =PASTE(...) into an operation and a
    /// list of operand strings, kept together with the cell and model it belongs to.
    /// </summary>
    public class Bind
    {
        public ReportData.Cell Cell { get; set; }
        public List<string> Operand { get; set; }
        public FormulaOperation Operation { get; set; }
        public ReportData.Model Model { get; set; }


        /// <summary>
        /// If the formula starts with neither prefix, no property is set: Cell, Model and Operand
        /// stay null and Operation keeps its enum default. A null formula throws at StartsWith.
        /// </summary>
        public Bind(ReportData.Cell _cell, string _formula, ReportData.Model _model)
        {

            if (_formula.StartsWith("=CONCATENATE("))
            {
                Model = _model;

                Cell = _cell;
                Operation = FormulaOperation.Concatenate;
                // Replace removes every occurrence of the prefix, and TrimEnd strips all trailing
                // ')' characters, not just one. For example, "=CONCATENATE(A1,B2)" becomes
                // "A1,B2".
                string formula = _formula.Replace("=CONCATENATE(", "").TrimEnd(')');

                // The split happens at every comma, with no regard for quotes or nested
                // parentheses. Operands keep any spaces around them, so "A1, B2" yields "A1" and "
                // B2".
                string[] p = formula.Split(',');

                Operand = p.ToList();
            }
            else if (_formula.StartsWith("=PASTE("))
            {
                // The PASTE branch parses the same way as CONCATENATE; only the prefix and the
                // Operation value differ.
                Model = _model;

                Cell = _cell;
                Operation = FormulaOperation.Paste;
                string formula = _formula.Replace("=PASTE(", "").TrimEnd(')');

                string[] p = formula.Split(',');

                Operand = p.ToList();
            }
        }
    }

    #endregion

    #region public sealed class ValueConverter : IValueConverter

    public sealed class ValueConverter : IValueConverter
    {
        /// <summary>
        /// Groups a string of more than three characters into threes counted from the right by
        /// inserting a space. Any other value, or a shorter string, is returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                if (value.ToString().Length > 3)
                {
                    string str = "";
                    string str_v = value.ToString();

                    for (int i = 0; i < str_v.Length; i++)
                    {
                        // len_i is the number of characters from position i to the end, divided by
                        // 3. Rounding leaves it equal only when that count is a multiple of 3, and
                        // that is where a space goes. For "12345", only i=2 has 3/3=1, so the
                        // result is "12 345".
                        decimal len_i = ((decimal)str_v.Length - i) / 3;
                        decimal len_i2 = decimal.Round(len_i, 0);
                        // When the length itself is a multiple of 3, the test already holds at
                        // i=0, so the result starts with a space: "123456" becomes " 123 456".
                        // Every character is grouped, digits or not.
                        if(len_i == len_i2)
                            str += " ";
                        str += str_v[i];
                    }

                    return str;
                }
                else
                    return value;
            }
            else
                return value;
        }

        /// <summary>
        /// Reverses the grouping by removing every space character, so "12 345" comes back as
        /// "12345". Tabs and other whitespace stay, and non-string values pass through.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                string str = value.ToString();

                while (str.Contains(" "))
                    str = str.Replace(" ", "");

                return str;
            }
            else
                return value;
        }
    }

    #endregion

    #region public sealed class StatusConverter : IValueConverter

    public sealed class StatusConverter : IValueConverter
    {
        /// <summary>
        /// Chooses a status icon for a report tree item. A loaded child gets the AssertReport
        /// image. A child that is not loaded and has no ReportObj, or an empty Models_Name, gets
        /// the RejectReport image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ReportData.Child;
            if (item != null)
            {
                if (item.IsLoad)
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("images/AssertReport.png", UriKind.Relative));
                }
                else
                {

                    if (item.ReportObj == null || string.IsNullOrEmpty(item.ReportObj.Models_Name))
                    {
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri("images/RejectReport.png", UriKind.Relative));
                    }
                }
            }
            // Reached for non-Child values and for a not-loaded child whose report has a model
            // name; the binding then shows no image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region public sealed class InfoConverter : IValueConverter

    public sealed class InfoConverter : IValueConverter
    {
        /// <summary>
        /// Shows the help icon only for a child that is not loaded and whose PermissionOnEmptyCode
        /// passes the Utils.Extensions.IsNullOrEmpty check as non-empty. Every other case yields
        /// null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ReportData.Child item = value as ReportData.Child;
            if (item != null)
            {
                if (!item.IsLoad)
                {
                    if (!Utils.Extensions.IsNullOrEmpty(item.PermissionOnEmptyCode))
                    {
                        return new System.Windows.Media.Imaging.BitmapImage(new Uri("images/Help32.png", UriKind.Relative));
                    }
                }
            }
            return null;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region public sealed class WidthConverter : IValueConverter

    public sealed class WidthConverter : IValueConverter
    {
        /// <summary>
        /// Works together with StatusConverter. It returns width 0 for exactly the case where
        /// StatusConverter returns no image: a not-loaded child whose ReportObj has a non-empty
        /// Models_Name.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ReportData.Child;
            if (item != null)
            {
                if (!item.IsLoad)
                    if (item.ReportObj != null && !string.IsNullOrEmpty(item.ReportObj.Models_Name))
                    {
                        return 0;
                    }
            }
            // Every other case is 16, including loaded children, children without a model name and
            // values that are not a Child at all.
            return 16;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region public sealed class ColorConverter : IValueConverter

    public sealed class ColorConverter : IValueConverter
    {
        /// <summary>
        /// Maps the integers 1 to 8 to fixed brushes, building a new SolidColorBrush on each call.
        /// For example, 3 gives Gold.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                switch ((int)value)
                {

                    case 1: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    case 2: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink);
                    case 3: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gold);
                    case 4: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightSeaGreen);
                    case 5: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Plum);
                    case 6: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.IndianRed);
                    case 7: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.BurlyWood);
                    case 8: return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Coral);

                }
            }

            // Integers outside 1 to 8 fall out of the switch and reach this point. They are not a
            // Brush, so they end up as null, which leaves the target without a brush. A Brush that
            // is already bound is passed through as is.
            if (value is System.Windows.Media.Brush)
                return value;


            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Holds the window's routed commands as static properties. XAML and code refer to the same
    /// instances, and handlers are matched by instance.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Each setter is public, so code that assigns one of these properties replaces the
        /// instance that the bindings and handlers made from then on use.
        /// </summary>
        public static RoutedUICommand Save { get; set; }

        public static RoutedUICommand Send { get; set; }

        public static RoutedUICommand Exit { get; set; }

        public static RoutedUICommand SetEdit { get; set; }

        public static RoutedUICommand UnSetEdit { get; set; }

        public static RoutedUICommand PastePrevPeriod { get; set; }

        public static RoutedUICommand PasteFromXls { get; set; }

        public static RoutedUICommand UpLoadReport { get; set; }

        public static RoutedUICommand AssertReport { get; set; }

        public static RoutedUICommand RejectReport { get; set; }

        public static RoutedUICommand Print { get; set; }

        public static RoutedUICommand Sum { get; set; }

        public static RoutedUICommand Comment { get; set; }

        public static RoutedUICommand FindChildError { get; set; }

        public static RoutedUICommand PeriodComplete { get; set; }

        public static RoutedUICommand SetPrev { get; set; }

        public static RoutedUICommand UnSetPrev { get; set; }

        public static RoutedUICommand SetVerification { get; set; }

        public static RoutedUICommand UnSetVerification { get; set; }

        public static RoutedUICommand PrintError { get; set; }

        public static RoutedUICommand UpdateTemplate { get; set; }

        public static RoutedUICommand SendRequestOnEmptyReport { get; set; }

        /// <summary>
        /// Runs once, before the first access to any property, so every command exists before a
        /// binding reads it. For each command, the first argument is the display text, the second
        /// its name, and the owner type is Commands.
        /// </summary>
        static Commands()
        {
            Save = new RoutedUICommand("Сохранить", "Save", typeof(Commands));
            Send = new RoutedUICommand("Создать запрос", "Send", typeof(Commands));
            Exit = new RoutedUICommand("Выход", "Exit", typeof(Commands));
            SetEdit = new RoutedUICommand("Отметить выделенные поля, как поля для ввода информации", "SetEdit", typeof(Commands));
            UnSetEdit = new RoutedUICommand("Отменить выделение полей, как полей для ввода информации", "UnSetEdit", typeof(Commands));
            PastePrevPeriod = new RoutedUICommand("Копировать значения из предыдущего периода", "PastePrevPeriod", typeof(Commands));
            PasteFromXls = new RoutedUICommand("Загрузить значения из xls файла", "PasteFromXls", typeof(Commands));
            UpLoadReport = new RoutedUICommand("Отправить", "UpLoadReport", typeof(Commands));
            // The registered name "AcceptReport" differs from the property name AssertReport, so
            // anything that looks the command up by its Name must use "AcceptReport".
            AssertReport = new RoutedUICommand("Утвердить отчет", "AcceptReport", typeof(Commands));
            RejectReport = new RoutedUICommand("Отклонить отчет", "RejectReport", typeof(Commands));
            Print = new RoutedUICommand("Печать", "Print", typeof(Commands));
            Sum = new RoutedUICommand("Консолидация", "Sum", typeof(Commands));
            Comment = new RoutedUICommand("Пояснение", "Comment", typeof(Commands));
            FindChildError = new RoutedUICommand("Просмотр разрешений", "FindChildError", typeof(Commands));
            PeriodComplete = new RoutedUICommand("Квитанции о закрытии", "PeriodComplete", typeof(Commands));
            SetPrev = new RoutedUICommand("Отметить выделенные поля, как поля с информацией из другого отчета", "SetPrev", typeof(Commands));
            UnSetPrev = new RoutedUICommand("Отменить выделение полей, как полей с информацией из другого отчета", "UnSetPrev", typeof(Commands));
            SetVerification = new RoutedUICommand("Добавить контроль данных", "SetVerification", typeof(Commands));
            UnSetVerification = new RoutedUICommand("Отменить контроль данных", "UnSetVerification", typeof(Commands));
            // PrintError has the same display text as Print, so the two can be told apart only by
            // their instance or their Name.
            PrintError = new RoutedUICommand("Печать", "PrintError", typeof(Commands));
            UpdateTemplate = new RoutedUICommand("Обновить шаблон", "UpdateTemplate", typeof(Commands));
            // Each command is created with no input gestures, so none has a built-in keyboard
            // shortcut.
            SendRequestOnEmptyReport = new RoutedUICommand("Отправить запрос на разрешение об отсутствии отчета", "SendRequestOnEmptyReport", typeof(Commands));
        }
    }


    #endregion
}
