namespace MonitoringInput.DataClasses
{
    /// <summary>
    /// Name and code of a subordinate organisation that has sent no report.
    /// </summary>
    public class MemberArg
    {
        public string Name { get; set; }
        public string Code { get; set; }

        public MemberArg Clone()
        {
            return (MemberArg)MemberwiseClone();
        }
    }
}
