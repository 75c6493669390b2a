using System;

namespace MonitoringInput
{
    /// <summary>
    /// Level of an organisation in the reporting tree: Down (primary), Middle (intermediate), Top
    /// (federal). The name is written into the
    /// user file, tree change scripts (Organization.AppLevel) and Help.config (AppLevelCode), so
    /// each value keeps one spelling.
    /// </summary>
    [Serializable]
    public enum AppLevelEnum
    {
        Down,
        Middle,
        Top
    }
}
