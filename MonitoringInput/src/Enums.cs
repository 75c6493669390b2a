/*
 * Declares a start-window contract exposing a panel, and a formula-operation enum.
 */
namespace MonitoringInput
{
    public interface IStartWindow
    {
        System.Windows.Controls.Panel Panel { get; }
    }

    public enum FormulaOperation
    {
        Concatenate,
        Paste
    }
}
