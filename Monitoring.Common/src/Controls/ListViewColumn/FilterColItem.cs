namespace Monitoring.Common.Controls.ListViewColumn
{
    /// <summary>
    /// One value of a filtered column. Rows whose value has the same text as a ticked item pass.
    /// </summary>
    public class FilterColItem
    {
        public object Data { get; set; }
        public bool IsChecked { get; set; }
    }
}
