namespace Monitoring.Common.Controls.ListViewColumn
{
    /// <summary>
    /// How the values of a filtered column are chosen: Simple lets any number be ticked,
    /// RadioButton exactly one.
    /// </summary>
    public enum FilterType
    {
        Simple,
        RadioButton
    }
}
