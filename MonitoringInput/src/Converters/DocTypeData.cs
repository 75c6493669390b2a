/*
 * Holds one pair of a DocTypeEnum value and the image source shown for it.
 */
using System.Windows.Media;
using Converter;

namespace MonitoringInput.Converters
{
    public class DocTypeData
    {
        public DocTypeEnum DocType { get; set; }

        public ImageSource Source { get; set; }
    }
}
