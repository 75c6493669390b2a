/*
 * Holds one pair of a TicketTypeEnum value and the brush shown for it.
 */
using System.Windows.Media;
using Converter;

namespace MonitoringInput.Converters
{
    public class TicketTypeData
    {
        public TicketTypeEnum TicketType { get; set; }
        public Brush Brush { get; set; }
    }
}
