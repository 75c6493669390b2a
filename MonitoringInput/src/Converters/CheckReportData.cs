/*
 * Holds one pair of a MonitorStatusEnum value and the brush that CheckReportConverter returns for
 * it.
 */
using System.Windows.Media;
using Converter;

namespace MonitoringInput.Converters
{
    public class CheckReportData
    {
        public MonitorStatusEnum MonitorStatus { get; set; }
        public Brush Brush { get; set; }
    }
}
