using System;
using System.Collections.Generic;

namespace Monitoring.Common.Controls.ListViewColumn
{
    /// <summary>
    /// Argument of GridViewColumnHeaderFiltered.FilterAccepted: the column's property path and
    /// every value of the column with its tick.
    /// </summary>
    public class ColFilterArg : EventArgs
    {
        public string PathFilter { get; set; }
        public IEnumerable<FilterColItem> FilterColItems { get; set; }
    }
}
