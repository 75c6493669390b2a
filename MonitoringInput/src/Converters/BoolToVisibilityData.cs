/*
 * Holds one pair of a boolean state and the Visibility to use for it.
 */
using System.Windows;

namespace MonitoringInput.Converters
{
    public class BoolToVisibilityData
    {
        public bool BoolState { get; set; }
        public Visibility VisibilityState { get; set; }
    }
}
