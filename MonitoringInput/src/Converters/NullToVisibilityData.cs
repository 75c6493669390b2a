/*
 * Holds one pair of a null/non-null flag and the Visibility to use for it.
 */
using System.Windows;

namespace MonitoringInput.Converters
{
    public class NullToVisibilityData
    {
        public Visibility VisibilityState { get; set; }
        public bool IsNullState { get; set; }
    }
}
