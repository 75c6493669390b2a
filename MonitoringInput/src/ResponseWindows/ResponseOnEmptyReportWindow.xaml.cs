/*
 * Window whose DataContext is the view model; the ViewModel property wraps DataContext, so it
 * returns null until one is assigned.
 */
using Converter.Data;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringInput.ResponseWindows
{
  /// <summary>
  /// ResponseOnEmptyReportWindow.xaml
  /// </summary>
  public partial class ResponseOnEmptyReportWindow : System.Windows.Window
  {
    public ResponseOnEmptyReportViewModel ViewModel
    {
      get { return this.DataContext as ResponseOnEmptyReportViewModel; }
      set { this.DataContext = value; }
    }

    public ResponseOnEmptyReportWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Selects the text box's entire text.
    /// </summary>
    private void selectText(TextBox tb)
    {
      tb.SelectionStart = 0;
      tb.SelectionLength = tb.Text.Length;
    }
  }
}
