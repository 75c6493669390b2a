namespace MonitoringInput.Distribute
{
    /// <summary>
    /// A node's code split into the prefix taken from its parent and its own part.
    /// </summary>
    public class MemberCodePrefixInfo
    {
        public string CodePrefix { get; set; }
        public string Code { get; set; }
    }
}
